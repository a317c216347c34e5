// Stand-in for the application server behind KSoInfar. The real server runs a whole business
// application and can't be had. This one hosts IKSoInfarWCF on net.tcp and answers every
// operation from one SQLite database in memory, shared by all sessions; a provider is a table.
namespace AppServer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;
    using System.Threading;
    using KactusDiscovery;
    using KSoInfarBD.ServiceReference;
    using Mono.Data.Sqlite;

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KSoInfarWCF : IKSoInfarWCF
    {
        private static readonly SqliteConnection db = Open();

        /// <summary>The user this session logged in as, or null before ProgramLogin.</summary>
        private string user;

        public static void Main(string[] args)
        {
            var host = Start(args.Length > 0 ? args[0] : "localhost:8090", args.Length > 1 ? args[1] : "KSoInfarWCF");
            Console.WriteLine("Listening on " + host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Hosts the service on net.tcp://hostPort/service until the host is closed.</summary>
        public static ServiceHost Start(string hostPort, string service)
        {
            var host = new ServiceHost(typeof(KSoInfarWCF));
            var endpoint = host.AddServiceEndpoint(typeof(IKSoInfarWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://" + hostPort + "/" + service);
            KnownTypesBehavior.Apply(endpoint.Contract);
            host.Open();
            return host;
        }

        private static SqliteConnection Open()
        {
            var connection = new SqliteConnection("Data Source=:memory:");
            connection.Open();
            using (var command = new SqliteCommand("CREATE TABLE SALIDAS (CODPROG, USUARIO, FECHA); CREATE TABLE EMPRESAS (USUARIO PRIMARY KEY, EMPRESA); CREATE TABLE RMT (VALORES)", connection))
            {
                command.ExecuteNonQuery();
            }
            return connection;
        }

        /// <summary>Runs sql with values bound as @p1, @p2... and returns the rows read, an object[] each.</summary>
        private static object[] Run(string sql, params object[] values)
        {
            lock (db)
            {
                using (var command = new SqliteCommand(sql, db))
                {
                    for (int i = 0; i < values.Length; i++)
                    {
                        command.Parameters.AddWithValue("@p" + (i + 1), values[i]);
                    }
                    var rows = new List<object>();
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var row = new object[reader.FieldCount];
                            reader.GetValues(row);
                            // DBNull is no known type of the contract, so a SQL NULL goes back as null.
                            rows.Add(row.Select(value => value is DBNull ? null : value).ToArray());
                        }
                    }
                    return rows.ToArray();
                }
            }
        }

        /// <summary>"@p1, @p2, ..." for the values that Run binds.</summary>
        private static string Placeholders(object[] values)
        {
            return string.Join(", ", values.Select((value, i) => "@p" + (i + 1)));
        }

        private string User()
        {
            if (this.user == null)
            {
                throw new FaultException("La sesión no ha ingresado: llame primero a ProgramLogin");
            }
            return this.user;
        }

        private static object[] Columns(string provider)
        {
            return Run("PRAGMA table_info(" + provider + ")").Select(row => ((object[])row)[1]).ToArray();
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = "";
            if (pDataIN.Length < 2 || string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pStError = "Usuario y clave son obligatorios";
                return 1;
            }
            this.user = (string)pDataIN[0];
            pDataOUT = new object[] { this.user };
            return 0;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            this.User();
            pDataOUT = null;
            pStError = "";
            try
            {
                pDataOUT = Run((string)pDataIN[0], pDataIN.Skip(1).ToArray());
                return 0;
            }
            catch (SqliteException exception)
            {
                pStError = exception.Message;
                return 1;
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            this.User();
            var rows = Run(CommandText == "" ? "SELECT * FROM " + ProviderName : CommandText, Params);
            if (Count != -1)
            {
                rows = rows.Take(Count).ToArray();
            }
            RecsOut = rows.Length;
            return rows;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            this.User();
            var errors = new List<object>();
            foreach (object[] row in (object[])Delta)
            {
                try
                {
                    Run("INSERT OR REPLACE INTO " + ProviderName + " VALUES (" + Placeholders(row) + ")", row);
                }
                catch (SqliteException exception)
                {
                    errors.Add(exception.Message);
                }
            }
            ErrorCount = errors.Count;
            return errors.Count == 0 ? null : errors.ToArray();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            this.User();
            try
            {
                Run(CommandText, (object[])Params);
            }
            catch (SqliteException exception)
            {
                throw new FaultException(exception.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            this.User();
            return string.Join(",", Run("SELECT name FROM sqlite_master WHERE type = 'table'").Select(row => ((object[])row)[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            this.User();
            return Columns(ProviderName);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            this.User();
            var rows = Run("SELECT * FROM " + ProviderName + " WHERE " + Columns(ProviderName)[0] + " = @p1 LIMIT 1", ((object[])Row)[0]);
            return rows.FirstOrDefault();
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            this.User();
            if (Data.Length == 1 && "".Equals(Data[0]))
            {
                return Run("SELECT * FROM " + ProviderName);
            }
            return Run("SELECT * FROM " + ProviderName + " WHERE " + Columns(ProviderName)[0] + " IN (" + Placeholders(Data) + ")", Data);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            this.User();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            this.User();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Run("INSERT INTO SALIDAS VALUES (@p1, @p2, @p3)", pStCodProg, this.User(), DateTime.Now);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            this.User();
            pDataOUT = pArrPrograma.Select(program => (object)string.Join(" ", program, pStParams, pStTipUsua, pStCodUsua)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            this.User();
            Run("INSERT INTO RMT VALUES (@p1)", string.Join(";", pDataIN));
            return Convert.ToInt32(((object[])Run("SELECT COUNT(*) FROM RMT")[0])[0]);
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Run("INSERT OR REPLACE INTO EMPRESAS VALUES (@p1, @p2)", this.User(), pDataIN[0]);
        }
    }
}
