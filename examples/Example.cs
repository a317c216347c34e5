// Does a COM caller's part: logs in, writes two rows and reads them back through KSoInfar.
// Usage: Example.exe host:port service user password
namespace Example
{
    using System;
    using KSoInfarBD;

    public static class Example
    {
        public static int Main(string[] args)
        {
            // Both args[0] (host:port) and args[1] (service name) are read here, so running with
            // fewer than four arguments ends in an IndexOutOfRangeException before the login.
            var kso = new KSoInfar();
            kso.Set_Appserver(args[0], args[1]);
            object login;
            string error;
            // A nonzero result means the login failed, and error then holds the reason; the calls
            // below depend on this session being logged in.
            if (kso.ProgramLogin(new object[] { args[2], args[3] }, out login, out error) != 0)
            {
                Console.WriteLine("Login failed: " + error);
                return 1;
            }
            object rows;
            // IF NOT EXISTS lets the example run again against the same server without failing.
            if (kso.EjecutarSQL(new object[] { "CREATE TABLE IF NOT EXISTS CLIENTES (ID PRIMARY KEY, NOMBRE)" }, out rows, out error) != 0)
            {
                Console.WriteLine("EjecutarSQL failed: " + error);
                return 1;
            }
            int errors, count;
            object owner = null, parameters = DBNull.Value;
            // Each inner array is one row, with its values in column order: ID, then NOMBRE.
            kso.AS_ApplyUpdates("CLIENTES", new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } }, 0, out errors, ref owner);
            // A Count of -1 asks for every row, and count receives how many rows came back.
            rows = kso.AS_GetRecords("CLIENTES", -1, out count, 0, null, ref parameters, ref owner);
            Console.WriteLine(count + " rows:");
            foreach (object[] row in (object[])rows)
            {
                Console.WriteLine("  " + string.Join(", ", row));
            }
            Console.WriteLine("Server date: " + kso.BuscarFechaServidor());
            kso.Dispose();
            return 0;
        }
    }
}
