namespace KSoInfarBD.Tests
{
    using Xunit;

    public class KSoInfarTests : IClassFixture<Server>
    {
        private readonly Server server;

        public KSoInfarTests(Server server)
        {
            this.server = server;
        }

        [Fact]
        public void ProgramLoginReturnsTheUserOrTheReason()
        {
            var kso = new KSoInfar();
            kso.Set_Appserver(this.server.Address, "KSoInfarWCF");
            object data;
            string error;
            Assert.Equal(0, kso.ProgramLogin(new object[] { "ana", "secreto" }, out data, out error));
            Assert.Equal(new object[] { "ana" }, data);
            Assert.Equal(1, kso.ProgramLogin(new object[] { "ana", "" }, out data, out error));
            Assert.Equal("Usuario y clave son obligatorios", error);
            kso.Dispose();
        }
    }
}
