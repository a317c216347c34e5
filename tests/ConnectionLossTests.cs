namespace KSoInfarBD.Tests
{
    using System;
    using System.Runtime.InteropServices;
    using Xunit;

    /// <summary>Each test logs in, then the stand-in goes away, and in most tests starts again on the same address.</summary>
    public class ConnectionLossTests : IClassFixture<Server>, IDisposable
    {
        private readonly Server server;
        private readonly KSoInfar kso;
        private object owner;

        public ConnectionLossTests(Server server)
        {
            this.server = server;
            this.kso = server.Login();
        }

        public void Dispose()
        {
            this.kso.Dispose();
            this.server.Restart();
        }

        [Fact]
        public void ReadsReconnectLogInAgainAndRetry()
        {
            this.server.Restart();
            int count;
            object parameters = new object[] { 7 };
            Assert.Equal(new object[] { new object[] { 7L } }, this.kso.AS_GetRecords("", -1, out count, 0, "SELECT @p1", ref parameters, ref this.owner));
            this.server.Restart();
            object rows;
            string error;
            Assert.Equal(0, this.kso.EjecutarSQL(new object[] { "SELECT @p1", 8 }, out rows, out error));
            Assert.Equal(new object[] { new object[] { 8L } }, rows);
        }

        [Fact]
        public void GenericAndExecuteReportTheLossWithoutRetry()
        {
            this.server.Restart();
            object data;
            Assert.Contains("El tiempo de inactividad", Assert.Throws<COMException>(() => this.kso.Generic(new object[] { 1, 2 }, out data)).Message);
            object parameters = new object[0];
            Assert.Throws<COMException>(() => this.kso.AS_Execute("", "CREATE TABLE LOSS (ID)", ref parameters, ref this.owner));
            using (var other = this.server.Login())
            {
                Assert.DoesNotContain("LOSS", (string)other.AS_GetProviderNames());
            }
        }

        [Fact]
        public void ProgramLoginReturnsTheReasonAndDisposeAbortsTheFaultedChannel()
        {
            this.server.Stop();
            object data;
            string error;
            Assert.Equal(0, this.kso.ProgramLogin(new object[] { "ana", "secreto" }, out data, out error));
            Assert.Equal(0, data);
            Assert.NotEmpty(error);
            this.kso.Dispose();
        }
    }
}
