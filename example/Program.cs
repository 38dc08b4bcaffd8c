// Plays the desktop client's part: creates KNmRcgra, logs in and calls each member once.
// mono KNmRcgraExample.exe HOST PORT USER PASSWORD [NAME...]
using System;
using System.Linq;
using System.Runtime.InteropServices;
using KNmRcgraBD;

namespace KNmRcgraExample
{
    public static class Program
    {
        /// <summary>
        /// Expects args as HOST, PORT, USER, PASSWORD and then any number of names. The catch below
        /// only handles COMException, so fewer than four arguments ends the program with an
        /// unhandled IndexOutOfRangeException.
        /// </summary>
        public static int Main(string[] args)
        {
            KNmRcgra bridge = new KNmRcgra();
            try
            {
                // ownerData starts as null and is passed by ref to every provider call after this.
                object dataOut, ownerData = null;
                string error;
                int count;
                bridge.Set_Appserver(args[0], args[1]);
                // A nonzero result means the login failed, and error holds the service's message.
                if (bridge.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error) != 0)
                {
                    Console.WriteLine("ProgramLogin: " + error);
                    return 1;
                }
                Console.WriteLine("ProgramLogin: " + Show(dataOut));
                // IF NOT EXISTS lets the program run again against a database that already has the
                // table. The two columns are declared without types.
                int result = bridge.EjecutarSQL(new object[] { "CREATE TABLE IF NOT EXISTS clientes(codigo, nombre)" }, out dataOut, out error);
                Console.WriteLine("EjecutarSQL: " + result + " " + Show(dataOut) + " " + error);
                string[] names = args.Skip(4).ToArray();
                // Each name becomes a row {i + 1, name}. For example, names "x" and "y" give the
                // delta {{1, "x"}, {2, "y"}}, so the codigo values start again at 1 on every run.
                object delta = names.Select((name, i) => (object)new object[] { i + 1, name }).ToArray();
                object failed = bridge.AS_ApplyUpdates("clientes", delta, -1, out count, ref ownerData);
                Console.WriteLine("AS_ApplyUpdates: " + Show(failed) + ", " + count + " errors");
                Console.WriteLine("AS_GetProviderNames: " + Show(bridge.AS_GetProviderNames()));
                // DBNull.Value together with a null command text asks for the whole table. With -1
                // as the count, every row comes back.
                object parameters = DBNull.Value;
                object rows = bridge.AS_GetRecords("clientes", -1, out count, 0, null, ref parameters, ref ownerData);
                Console.WriteLine("AS_GetRecords: " + count + " " + Show(rows));
                // A single value rather than an array binds to @p1. With no names, FirstOrDefault
                // gives null.
                parameters = names.FirstOrDefault();
                rows = bridge.AS_GetRecords("clientes", -1, out count, 0, "SELECT * FROM clientes WHERE nombre = @p1", ref parameters, ref ownerData);
                Console.WriteLine("AS_GetRecords WHERE nombre = " + names.FirstOrDefault() + ": " + count + " " + Show(rows));
                Console.WriteLine("AS_GetParams: " + Show(bridge.AS_GetParams("clientes", ref ownerData)));
                // The key {1} asks for the row whose first column is 1.
                Console.WriteLine("AS_RowRequest 1: " + Show(bridge.AS_RowRequest("clientes", new object[] { 1 }, 0, ref ownerData)));
                Console.WriteLine("AS_DataRequest: " + Show(bridge.AS_DataRequest("clientes", names.Cast<object>().ToArray())));
                // With n names, this deletes codigo 1 through n. That covers this run's inserts
                // and any earlier rows with the same codes.
                parameters = names.Length;
                bridge.AS_Execute("clientes", "DELETE FROM clientes WHERE codigo <= @p1", ref parameters, ref ownerData);
                Console.WriteLine("AS_Execute: DELETE FROM clientes WHERE codigo <= " + names.Length);
                result = bridge.EjecutarSQL(new object[] { "SELECT COUNT(*) FROM clientes" }, out dataOut, out error);
                Console.WriteLine("EjecutarSQL: " + result + " " + Show(dataOut) + " " + error);
                Console.WriteLine("BuscarFechaServidor: " + bridge.BuscarFechaServidor());
                result = bridge.Generic(names.Cast<object>().ToArray(), out dataOut);
                Console.WriteLine("Generic: " + result + " " + Show(dataOut));
                bridge.BuscarPathProgramaArreglo(names.Cast<object>().ToArray(), "", "", args[2], out dataOut);
                Console.WriteLine("BuscarPathProgramaArreglo: " + Show(dataOut));
                Console.WriteLine("GenerarRMT: " + bridge.GenerarRMT(names.Cast<object>().ToArray()));
                bridge.AsignaEmpresa(new object[] { args[2] });
                Console.WriteLine("AsignaEmpresa: " + args[2]);
                bridge.ActualizarSalidas("KNmRcgraExample");
                Console.WriteLine("ActualizarSalidas: KNmRcgraExample");
                // Dispose is reached only on the success path. The early return and the catch both
                // skip it.
                bridge.Dispose();
                return 0;
            }
            catch (COMException ex)
            {
                // Faults raised by the service reach the caller as COMException, which the tests
                // check.
                Console.WriteLine("COMException: " + ex.Message);
                return 1;
            }
        }

        /// <summary>
        /// Renders nested arrays recursively inside braces. For example, {{1, "x"}} prints as {{1,
        /// x}}, null prints as "null" and DBNull prints as "DBNull".
        /// </summary>
        private static string Show(object value)
        {
            object[] items = value as object[];
            if (items != null)
                return "{" + string.Join(", ", items.Select(Show)) + "}";
            return value == null ? "null" : value is DBNull ? "DBNull" : value.ToString();
        }
    }
}
