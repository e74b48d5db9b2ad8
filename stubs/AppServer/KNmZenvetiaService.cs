// Stand-in for the application server: the operations of the contract for one session. SQL is
// handed to SQLite; a provider is a table. Nothing is fixed or seeded: every answer is computed
// from what the call received.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using KNmZenvetiaBD.ServiceReference;

namespace AppServer
{
    public class KNmZenvetiaService : IKNmZenvetiaWCF
    {
        readonly Listener server;
        bool loggedIn;

        public KNmZenvetiaService(Listener server)
        {
            this.server = server;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            loggedIn = pDataIN != null && pDataIN.Length >= 2
                && Equals(pDataIN[0], server.User) && Equals(pDataIN[1], server.Password);
            pDataOUT = loggedIn ? new object[] { server.User } : new object[0];
            pStError = loggedIn ? "" : "Usuario o clave no válidos";
            return loggedIn ? 0 : 1;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            try
            {
                pDataOUT = Query((string)pDataIN[0], pDataIN.Skip(1).ToArray(), -1);
                pStError = "";
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return 1;
            }
        }

        public object AS_GetProviderNames() =>
            FirstColumn("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name");

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object[] rows = Query(string.IsNullOrEmpty(CommandText) ? $"SELECT * FROM {Quote(ProviderName)}" : CommandText, Params, Count);
            RecsOut = rows.Length;
            return rows;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            var errors = new List<object>();
            foreach (object[] row in (object[])Delta)
            {
                try
                {
                    string values = string.Join(", ", row.Select((_, i) => "$" + (i + 1)));
                    Query($"INSERT INTO {Quote(ProviderName)} VALUES ({values})", row, -1);
                }
                catch (SqliteException ex)
                {
                    errors.Add(ex.Message);
                }
            }
            ErrorCount = errors.Count;
            return errors.Count == 0 ? null : errors.ToArray();
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            string key = Quote((string)Columns(ProviderName)[0]);
            return Query($"SELECT * FROM {Quote(ProviderName)} WHERE {key} = $1", new[] { Row }, 1).FirstOrDefault();
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData) => Columns(ProviderName);

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            CheckLogin();
            return Data;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData) =>
            Query(CommandText, Params as object[] ?? new[] { Params }, 0);

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pDataIN;
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            CheckLogin();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg) => CheckLogin();

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pArrPrograma.Select(name => (object)Path.Combine(Directory.GetCurrentDirectory(), (string)name)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            CheckLogin();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN) => CheckLogin();

        void CheckLogin()
        {
            if (!loggedIn)
                throw new InvalidOperationException("Sesión no iniciada");
        }

        object[] Columns(string table) => FirstColumn("SELECT name FROM pragma_table_info($1)", table);

        object[] FirstColumn(string sql, params object[] values) =>
            Query(sql, values, -1).Select(row => ((object[])row)[0]).ToArray();

        static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

        /// <summary>
        /// Runs sql with values bound as $1, $2, ... and returns at most max rows (all for -1), each
        /// an object[] with NULL as null.
        /// </summary>
        object[] Query(string sql, object[] values, int max)
        {
            CheckLogin();
            lock (server.Db)
            {
                using SqliteCommand command = server.Db.CreateCommand();
                command.CommandText = sql;
                for (int i = 0; i < (values?.Length ?? 0); i++)
                    command.Parameters.AddWithValue("$" + (i + 1), values[i] ?? DBNull.Value);
                var rows = new List<object>();
                using SqliteDataReader reader = command.ExecuteReader();
                while ((max < 0 || rows.Count < max) && reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    for (int c = 0; c < row.Length; c++)
                        row[c] = reader.IsDBNull(c) ? null : reader.GetValue(c);
                    rows.Add(row);
                }
                return rows.ToArray();
            }
        }
    }
}
