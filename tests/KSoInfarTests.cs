namespace KSoInfarBD.Tests
{
    using System;
    using System.Linq;
    using System.Runtime.InteropServices;
    using Xunit;

    public class KSoInfarTests : IClassFixture<Server>, IDisposable
    {
        private readonly Server server;
        private readonly KSoInfar kso;
        /// <summary>
        /// Starts null and is passed by ref to every AS_ call.
        /// </summary>
        private object owner;

        public KSoInfarTests(Server server)
        {
            this.server = server;
            this.kso = server.Login();
        }

        public void Dispose()
        {
            this.kso.Dispose();
            // Under Mono a listener now and then never accepts a login that follows a closed session.
            this.server.Restart();
        }

        /// <summary>
        /// Sends values as the Params object. The empty provider name is used because commandText
        /// drives the read.
        /// </summary>
        private object[] Read(string commandText, params object[] values)
        {
            int count;
            object parameters = values;
            return (object[])this.kso.AS_GetRecords("", -1, out count, 0, commandText, ref parameters, ref this.owner);
        }

        /// <summary>
        /// Builds a table with ID as primary key and adds rows 1 Ana, 2 Luis and 3 Eva. Untyped
        /// columns come back as longs, hence the 1L in the expectations.
        /// </summary>
        private void Table(string name)
        {
            object rows;
            string error;
            Assert.Equal(0, this.kso.EjecutarSQL(new object[] { "CREATE TABLE " + name + " (ID PRIMARY KEY, NOMBRE)" }, out rows, out error));
            int errors;
            this.kso.AS_ApplyUpdates(name, new object[] { new object[] { 1L, "Ana" }, new object[] { 2L, "Luis" }, new object[] { 3L, "Eva" } }, 0, out errors, ref this.owner);
        }

        [Fact]
        public void ProgramLoginReturnsTheUserOrTheReason()
        {
            object data;
            string error;
            Assert.Equal(0, this.kso.ProgramLogin(new object[] { "ana", "secreto" }, out data, out error));
            Assert.Equal(new object[] { "ana" }, data);
            Assert.Equal(1, this.kso.ProgramLogin(new object[] { "ana", "" }, out data, out error));
            Assert.Equal("Usuario y clave son obligatorios", error);
        }

        [Fact]
        public void EjecutarSQLBindsValuesAndReadsRows()
        {
            object rows;
            string error;
            this.kso.EjecutarSQL(new object[] { "CREATE TABLE SQL1 (ID, NOMBRE)" }, out rows, out error);
            // @p1 to @p4 bind the four values that follow the SQL, in order.
            this.kso.EjecutarSQL(new object[] { "INSERT INTO SQL1 VALUES (@p1, @p2), (@p3, @p4)", 1, "Ana", 2, "Luis" }, out rows, out error);
            Assert.Equal(0, this.kso.EjecutarSQL(new object[] { "SELECT * FROM SQL1 WHERE ID >= @p1", 1 }, out rows, out error));
            Assert.Equal(new object[] { new object[] { 1L, "Ana" }, new object[] { 2L, "Luis" } }, rows);
            // A missing table gives 1, and SQLite's message names the table.
            Assert.Equal(1, this.kso.EjecutarSQL(new object[] { "SELECT * FROM NADA" }, out rows, out error));
            Assert.Contains("NADA", error);
        }

        [Fact]
        public void ApplyUpdatesWritesRowsThatGetRecordsReadsUpToCount()
        {
            this.Table("RECS");
            int count;
            object parameters = DBNull.Value;
            // Count 2 of 3 rows yields the first two in insertion order. The test expects a null
            // CommandText to read the whole provider.
            var rows = (object[])this.kso.AS_GetRecords("RECS", 2, out count, 0, null, ref parameters, ref this.owner);
            Assert.Equal(2, count);
            Assert.Equal(new object[] { new object[] { 1L, "Ana" }, new object[] { 2L, "Luis" } }, rows);
        }

        [Fact]
        public void ExecuteRunsAStatementWithParams()
        {
            this.Table("EXEC1");
            object parameters = new object[] { 2 };
            this.kso.AS_Execute("EXEC1", "DELETE FROM EXEC1 WHERE ID = @p1", ref parameters, ref this.owner);
            // Deleting ID 2 leaves 1 and 3.
            Assert.Equal(new object[] { 1L, 3L }, this.Read("SELECT ID FROM EXEC1").Select(row => ((object[])row)[0]));
        }

        [Fact]
        public void ProviderNamesAndParamsDescribeTheTables()
        {
            this.Table("PROV");
            var names = ((string)this.kso.AS_GetProviderNames()).Split(',');
            Assert.Contains("PROV", names);
            Assert.Contains("SALIDAS", names);
            // AS_GetParams gives the column names in table order.
            Assert.Equal(new object[] { "ID", "NOMBRE" }, this.kso.AS_GetParams("PROV", ref this.owner));
        }

        [Fact]
        public void RowRequestAndDataRequestFindRowsByKey()
        {
            this.Table("KEYS");
            Assert.Equal(new object[] { 2L, "Luis" }, this.kso.AS_RowRequest("KEYS", new object[] { 2 }, 0, ref this.owner));
            // A key with no row gives null rather than an empty row.
            Assert.Null(this.kso.AS_RowRequest("KEYS", new object[] { 9 }, 0, ref this.owner));
            Assert.Equal(new object[] { new object[] { 1L, "Ana" }, new object[] { 3L, "Eva" } }, this.kso.AS_DataRequest("KEYS", new object[] { 1, 3 }));
            Assert.Equal(3, ((object[])this.kso.AS_DataRequest("KEYS", DBNull.Value)).Length);
        }

        [Fact]
        public void GenericReturnsTheValuesAndTheirCount()
        {
            object data;
            Assert.Equal(3, this.kso.Generic(new object[] { "a", 2, "c" }, out data));
            Assert.Equal(new object[] { "a", 2, "c" }, data);
            // DBNull.Value counts as one value, an empty string.
            Assert.Equal(1, this.kso.Generic(DBNull.Value, out data));
            Assert.Equal(new object[] { "" }, data);
        }

        [Fact]
        public void BuscarFechaServidorIsNow()
        {
            // One minute either way allows for the call's delay, since client and server share a
            // clock.
            Assert.InRange(this.kso.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidasRecordsEachProgram()
        {
            this.kso.ActualizarSalidas("PRG1");
            this.kso.ActualizarSalidas("PRG2");
            // Only ana's rows are read, because Login uses ana.
            var rows = this.Read("SELECT CODPROG FROM SALIDAS WHERE USUARIO = @p1", "ana");
            Assert.Equal(new object[] { "PRG1", "PRG2" }, rows.Select(row => ((object[])row)[0]));
        }

        [Fact]
        public void AsignaEmpresaReplacesTheUsersCompany()
        {
            this.kso.AsignaEmpresa(new object[] { "E1", "x" });
            // USUARIO is the primary key of EMPRESAS, so the second call replaces E1. The second
            // array element is not stored.
            this.kso.AsignaEmpresa(new object[] { "E2", "y" });
            Assert.Equal(new object[] { new object[] { "E2" } }, this.Read("SELECT EMPRESA FROM EMPRESAS WHERE USUARIO = @p1", "ana"));
        }

        [Fact]
        public void GenerarRMTCountsItsRows()
        {
            // RMT is shared across tests and GenerarRMT returns the total row count, so only the
            // increase of one is asserted.
            int first = this.kso.GenerarRMT(new object[] { "a", 1 });
            Assert.Equal(first + 1, this.kso.GenerarRMT(new object[] { "b", 2 }));
            // The values are stored joined with semicolons, so { "b", 2 } becomes "b;2".
            Assert.Contains(new object[] { "b;2" }, this.Read("SELECT VALORES FROM RMT"));
        }

        [Fact]
        public void BuscarPathProgramaArregloGivesOneEntryPerProgram()
        {
            object data;
            this.kso.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "-x", "A", "ana", out data);
            // Each program is joined by spaces with pStParams, pStTipUsua and pStCodUsua.
            Assert.Equal(new object[] { "P1 -x A ana", "P2 -x A ana" }, data);
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            // The class's Dispose disposes kso a second time after this test.
            this.kso.Dispose();
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => this.kso.BuscarFechaServidor()).Message);
        }

        [Fact]
        public void GetRecordsConvertsWhatItSends()
        {
            this.Table("CONV");
            int count;
            object parameters = DBNull.Value;
            // DBNull.Value is sent as one empty-string parameter, so SELECT @p1 yields "". Params
            // comes back as "".
            Assert.Equal(new object[] { new object[] { "" } }, this.kso.AS_GetRecords("CONV", -1, out count, 0, "SELECT @p1", ref parameters, ref this.owner));
            Assert.Equal("", parameters);
            parameters = 5;
            // A single value 5 binds as @p1, comes back as 5L, and again leaves Params set to "".
            Assert.Equal(new object[] { new object[] { 5L } }, this.kso.AS_GetRecords("CONV", -1, out count, 0, "SELECT @p1", ref parameters, ref this.owner));
            Assert.Equal("", parameters);
            int errors;
            Assert.Equal(DBNull.Value, this.kso.AS_ApplyUpdates("CONV", new object[] { new object[] { 4L, "Sol" } }, 0, out errors, ref this.owner));
            Assert.Equal(0, errors);
        }

        [Fact]
        public void ServerFaultsReachTheCallerAsCOMExceptions()
        {
            object parameters = new object[0];
            Assert.Contains("NADA", Assert.Throws<COMException>(() => this.kso.AS_Execute("NADA", "DELETE FROM NADA", ref parameters, ref this.owner)).Message);
            var anonymous = new KSoInfar();
            anonymous.Set_Appserver(this.server.Address, "KSoInfarWCF");
            Assert.Contains("ProgramLogin", Assert.Throws<COMException>(() => anonymous.BuscarFechaServidor()).Message);
            anonymous.Dispose();
        }

        [Fact]
        public void NonArraysAreReportedAsCOMExceptions()
        {
            object data;
            // A plain 5 where an array is expected is reported with the InvalidCastException name
            // in the message.
            Assert.Contains("InvalidCastException", Assert.Throws<COMException>(() => this.kso.BuscarPathProgramaArreglo(5, "", "", "", out data)).Message);
            Assert.Contains("InvalidCastException", Assert.Throws<COMException>(() => this.kso.AS_DataRequest("X", 5)).Message);
        }
    }
}
