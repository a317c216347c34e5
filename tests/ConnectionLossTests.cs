namespace KSoInfarBD.Tests
{
    using System;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using Xunit;

    /// <summary>Each test logs in, then a call times out or the stand-in goes away, in most tests starting again on the same address.</summary>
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
            // Aborting the host kills kso's channel and loses the per-session login, so this read
            // passes only if KSoInfar reconnects, logs in again and retries.
            this.server.Restart();
            int count;
            object parameters = new object[] { 7 };
            // SQLite returns the integer 7 as a long. The empty provider name does not matter
            // because CommandText is given.
            Assert.Equal(new object[] { new object[] { 7L } }, this.kso.AS_GetRecords("", -1, out count, 0, "SELECT @p1", ref parameters, ref this.owner));
        }

        /// <summary>Each insert into SLOW outlasts a 100 ms timeout by far; a timed-out write is reported and not sent again, and the next call logs in again.</summary>
        [Fact]
        public void WritesThatTimeOutAreNotSentAgain()
        {
            object rows;
            string error;
            // N gets 400 rows, 1 to 400.
            this.kso.EjecutarSQL(new object[] { "CREATE TABLE N AS WITH RECURSIVE C(X) AS (SELECT 1 UNION ALL SELECT X + 1 FROM C WHERE X < 400) SELECT X FROM C" }, out rows, out error);
            // Each insert into SLOW fires a trigger that counts 400 × 400 × 400 = 64,000,000
            // combinations.
            this.kso.EjecutarSQL(new object[] { "CREATE TABLE SLOW (ID); CREATE TRIGGER SLOWLY AFTER INSERT ON SLOW BEGIN SELECT COUNT(*) FROM N A, N B, N C; END" }, out rows, out error);
            int errors;
            this.TimeOutAfter100ms();
            // The client gives up after 100 ms, but the server still finishes the insert of row 1,
            // as the final assertion expects.
            Assert.Contains("El tiempo de inactividad", Assert.Throws<COMException>(() => this.kso.AS_ApplyUpdates("SLOW", new object[] { new object[] { 1 } }, 0, out errors, ref this.owner)).Message);
            // The timeout is set again on whatever channel com now holds, since this next call
            // logs in again.
            this.TimeOutAfter100ms();
            Assert.Throws<COMException>(() => this.kso.EjecutarSQL(new object[] { "INSERT INTO SLOW VALUES (2)" }, out rows, out error));
            Assert.Equal(0, this.kso.EjecutarSQL(new object[] { "SELECT ID FROM SLOW" }, out rows, out error));
            // SLOW has no key, so a resent write would show up as a duplicate ID here.
            Assert.Equal(new object[] { new object[] { 1L }, new object[] { 2L } }, rows);
        }

        private void TimeOutAfter100ms()
        {
            // If the private field com is renamed, GetField returns null and this line throws a
            // NullReferenceException.
            var channel = (IContextChannel)typeof(KSoInfar).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this.kso);
            channel.OperationTimeout = TimeSpan.FromMilliseconds(100);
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
                // A separate session confirms that CREATE TABLE LOSS never ran, so neither failed
                // call was resent.
                Assert.DoesNotContain("LOSS", (string)other.AS_GetProviderNames());
            }
        }

        [Fact]
        public void ProgramLoginReturnsTheReasonAndDisposeAbortsTheFaultedChannel()
        {
            // Stop aborts the host without starting it again; the class's Dispose restarts it
            // afterwards.
            this.server.Stop();
            object data;
            string error;
            // With no server, ProgramLogin still returns 0. The failure shows only through data
            // becoming 0 and a nonempty error.
            Assert.Equal(0, this.kso.ProgramLogin(new object[] { "ana", "secreto" }, out data, out error));
            Assert.Equal(0, data);
            Assert.NotEmpty(error);
            this.kso.Dispose();
        }
    }
}
