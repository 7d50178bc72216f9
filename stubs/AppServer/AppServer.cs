// Stand-in for the remote application server, not the real one. It serves the contract in
// src/ServiceReference/IAppService.cs over net.tcp, answering from one in-memory SQLite database
// that every session of the process shares.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Gateway.Client.ServiceReference;
using KactusDiscovery;
using Mono.Data.Sqlite;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppService : IAppService
    {
        private static readonly SqliteConnection db = OpenDatabase();
        private string user;
        private string company;

        /// <summary>
        /// AppServer.exe host:port service listens until it is killed.
        /// </summary>
        public static void Main(string[] args)
        {
            Open(args[0], args[1]);
            Console.WriteLine("Listening on net.tcp://" + args[0] + "/" + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Open(string server, string service)
        {
            ServiceHost host = new ServiceHost(typeof(AppService));
            OperationKnownTypes.Apply(host.AddServiceEndpoint(typeof(IAppService), new NetTcpBinding(), "net.tcp://" + server + "/" + service).Contract);
            host.Open();
            return host;
        }

        private static SqliteConnection OpenDatabase()
        {
            SqliteConnection connection = new SqliteConnection("Data Source=:memory:");
            connection.Open();
            new SqliteCommand("CREATE TABLE SALIDAS (programa, usuario, fecha); CREATE TABLE PROGRAMAS (codigo, ruta)", connection).ExecuteNonQuery();
            return connection;
        }

        /// <summary>
        /// Runs sql with values bound to its ? markers; rows come back as object[] rows, NULL as null.
        /// </summary>
        private static object[] Run(string sql, object[] values)
        {
            lock (db)
            {
                SqliteCommand command = new SqliteCommand(sql, db);
                foreach (object value in values ?? new object[0])
                {
                    command.Parameters.Add(new SqliteParameter { Value = value });
                }
                List<object> rows = new List<object>();
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(Array.ConvertAll(row, value => value is DBNull ? null : value));
                    }
                }
                return rows.ToArray();
            }
        }

        private static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        private static object[] Columns(string table)
        {
            return Array.ConvertAll(Run("PRAGMA table_info(" + Quote(table) + ")", null), row => ((object[])row)[1]);
        }

        /// <summary>
        /// Returns the session's user, or faults when the session has not logged in.
        /// </summary>
        private string LoggedUser()
        {
            if (user == null)
            {
                throw new FaultException("La sesion no ha ingresado; llame primero a ProgramLogin");
            }
            return user;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (pDataIN == null || pDataIN.Length < 2 || string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pDataOUT = new object[0];
                pStError = "Usuario y clave son obligatorios";
                return 1;
            }
            user = (string)pDataIN[0];
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            LoggedUser();
            company = (string)pDataIN[0];
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            LoggedUser();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            LoggedUser();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Run("INSERT INTO SALIDAS VALUES (?, ?, ?)", new object[] { pStCodProg, LoggedUser(), DateTime.Now });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            LoggedUser();
            pDataOUT = Array.ConvertAll(pArrPrograma, code =>
            {
                object[] rows = Run("SELECT ruta FROM PROGRAMAS WHERE codigo = ?", new[] { code });
                return rows.Length == 0 ? "" : ((object[])rows[0])[0];
            });
        }

        public int GenerarRMT(object[] pDataIN)
        {
            LoggedUser();
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            LoggedUser();
            pStError = "";
            try
            {
                pDataOUT = Run((string)pDataIN[0], pDataIN.Skip(1).ToArray());
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = null;
                pStError = ex.Message;
                return 1;
            }
        }

        public object AS_GetProviderNames()
        {
            LoggedUser();
            return string.Join(",", Array.ConvertAll(Run("SELECT name FROM sqlite_master WHERE type = 'table'", null), row => ((object[])row)[0]));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            LoggedUser();
            object[] rows = Run(string.IsNullOrEmpty(CommandText) ? "SELECT * FROM " + Quote(ProviderName) : CommandText, Params);
            if (Count >= 0 && rows.Length > Count)
            {
                Array.Resize(ref rows, Count);
            }
            RecsOut = rows.Length;
            return rows;
        }

        /// <summary>
        /// Inserts each row of Delta into ProviderName; stops once more than MaxErrors rows failed
        /// (MaxErrors below 0: no limit) and returns null when every row went in, else the errors.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            LoggedUser();
            List<object> errors = new List<object>();
            foreach (object[] row in (object[])Delta)
            {
                try
                {
                    Run("INSERT INTO " + Quote(ProviderName) + " VALUES (" + string.Join(", ", row.Select(value => "?")) + ")", row);
                }
                catch (SqliteException ex)
                {
                    errors.Add(ex.Message);
                    if (MaxErrors >= 0 && errors.Count > MaxErrors)
                    {
                        break;
                    }
                }
            }
            ErrorCount = errors.Count;
            return errors.Count == 0 ? null : errors.ToArray();
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            LoggedUser();
            return Data;
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            LoggedUser();
            return Columns(ProviderName);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            LoggedUser();
            object[] rows = Run("SELECT * FROM " + Quote(ProviderName) + " WHERE " + Quote((string)Columns(ProviderName)[0]) + " = ?", new[] { Row });
            return rows.Length == 0 ? null : rows[0];
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            LoggedUser();
            Run(CommandText, Params as object[] ?? new[] { Params });
        }
    }
}
