// Stand-in for the application server's service: answers every operation of the contract from
// what arrives and from an SQLite database, one instance per session.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KNmRcgraBD.KactusDiscovery;
using KNmRcgraBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KNmRcgraServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmRcgraService : IKNmRcgraWCF
    {
        private static SqliteConnection database;
        private string user;

        /// <summary>
        /// Opens DATABASE (in memory when null) and hosts the service on net.tcp://localhost:port/.
        /// </summary>
        public static ServiceHost Start(int port, string databaseFile)
        {
            database = new SqliteConnection("Data Source=" + (databaseFile ?? ":memory:"));
            database.Open();
            ServiceHost host = new ServiceHost(typeof(KNmRcgraService));
            KnownTypesSerializer.Apply(host.AddServiceEndpoint(typeof(IKNmRcgraWCF),
                new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/"));
            host.Open();
            return host;
        }

        private void LoggedIn()
        {
            if (user == null)
                throw new FaultException("Login required");
        }

        /// <summary>
        /// Runs sql with values bound as @p1, @p2, ... (an empty string alone counts as none) and
        /// returns at most count rows, all when count is -1.
        /// </summary>
        private object[] Run(string sql, object[] values, int count)
        {
            LoggedIn();
            lock (database)
            using (SqliteCommand command = new SqliteCommand(sql, database))
            {
                if (!(values.Length == 1 && "".Equals(values[0])))
                    for (int i = 0; i < values.Length; i++)
                        command.Parameters.AddWithValue("@p" + (i + 1), values[i]);
                List<object> rows = new List<object>();
                using (SqliteDataReader reader = command.ExecuteReader())
                    while ((count == -1 || rows.Count < count) && reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        for (int i = 0; i < row.Length; i++)
                            row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                        rows.Add(row);
                    }
                return rows.ToArray();
            }
        }

        private static string Table(string providerName)
        {
            return "\"" + providerName.Replace("\"", "\"\"") + "\"";
        }

        private object[] Columns(string providerName)
        {
            return Run("PRAGMA table_info(" + Table(providerName) + ")", new object[0], -1)
                .Select(column => ((object[])column)[1]).ToArray();
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            List<object> failed = new List<object>();
            foreach (object[] row in (object[])Delta)
            {
                try
                {
                    Run("INSERT INTO " + Table(ProviderName) + " VALUES ("
                        + string.Join(",", row.Select((value, i) => "@p" + (i + 1))) + ")", row, 0);
                }
                catch (SqliteException)
                {
                    failed.Add(row);
                }
            }
            ErrorCount = failed.Count;
            return failed.Count == 0 ? null : failed.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object[] rows = Run(CommandText == "" ? "SELECT * FROM " + Table(ProviderName) : CommandText, Params, Count);
            RecsOut = rows.Length;
            return rows;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            LoggedIn();
            return Data;
        }

        public object AS_GetProviderNames()
        {
            return string.Join(",", Run("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", new object[0], -1)
                .Select(row => ((object[])row)[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Columns(ProviderName);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            object[] rows = Run("SELECT * FROM " + Table(ProviderName) + " WHERE " + Table((string)Columns(ProviderName)[0])
                + " = @p1 LIMIT 1", new object[] { ((object[])Row)[0] }, 1);
            return rows.Length == 0 ? null : rows[0];
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Run(CommandText, Params as object[] ?? new object[] { Params }, 0);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string name = Convert.ToString(pDataIN[0]);
            if (name == "")
            {
                pDataOUT = new object[0];
                pStError = "Usuario no valido";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            LoggedIn();
            pDataOUT = pDataIN;
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            LoggedIn();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            LoggedIn();
            Console.WriteLine("ActualizarSalidas " + pStCodProg + " by " + user);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            LoggedIn();
            pDataOUT = pArrPrograma.Select(code => (object)(code + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            LoggedIn();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            LoggedIn();
            Console.WriteLine("AsignaEmpresa " + string.Join(",", pDataIN) + " by " + user);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            try
            {
                pDataOUT = Run((string)pDataIN[0], pDataIN.Skip(1).ToArray(), -1);
                pStError = "";
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = null;
                pStError = ex.Message;
                return 1;
            }
        }
    }
}
