// Does the desktop caller's part: Linux has no COM, so the class is created directly.
// Usage: dotnet run --project example -- <server> <service> <user> <password>
using System;
using System.Linq;
using KNmZenvetiaBD;

namespace Example
{
    /// <summary>
    /// Command-line walk through the component's calls, printing each answer. Exit code 2 means
    /// wrong arguments, 1 a refused login and 0 a finished run.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // All four arguments are required. As the tests pass it, the server is host:port and
            // the service is the endpoint name.
            if (args.Length != 4)
            {
                Console.Error.WriteLine("usage: Example <server> <service> <user> <password>");
                return 2;
            }

            var component = new KNmZenvetia();
            component.Set_Appserver(args[0], args[1]);
            int login = component.ProgramLogin(new object[] { args[2], args[3] }, out object loginOut, out string loginError);
            Print("ProgramLogin", login, loginOut, loginError);
            if (login != 0)
                return 1;

            // Through Midas.IAppServer, as a client dataset would.
            Midas.IAppServer provider = component;
            // OwnerData goes by ref through every provider call and starts as null.
            object ownerData = null;
            component.EjecutarSQL(new object[] { "CREATE TABLE clientes (id INTEGER PRIMARY KEY, nombre TEXT, saldo REAL)" }, out object created, out string createError);
            Print("EjecutarSQL CREATE TABLE", created, createError);
            // The delta is an array of rows, each an object[] of values in column order, so each
            // row here fills id, nombre and saldo.
            object delta = new object[] { new object[] { 1, "Ana", 10.5 }, new object[] { 2, "Luis", 20.0 } };
            Print("AS_ApplyUpdates", provider.AS_ApplyUpdates("clientes", delta, 0, out int errorCount, ref ownerData), "ErrorCount " + errorCount);
            Print("AS_GetProviderNames", provider.AS_GetProviderNames());
            object parameters = DBNull.Value;
            Print("AS_GetRecords", provider.AS_GetRecords("clientes", -1, out int recsOut, 0, "", ref parameters, ref ownerData), "RecsOut " + recsOut);
            Print("AS_RowRequest 2", provider.AS_RowRequest("clientes", 2, 0, ref ownerData));
            Print("AS_GetParams", provider.AS_GetParams("clientes", ref ownerData));
            Print("AS_DataRequest", provider.AS_DataRequest("clientes", new object[] { "consulta", 1 }));
            object updateParams = new object[] { 99.9 };
            // $1 binds the first element of updateParams, so row 1's saldo becomes 99.9, which the
            // second AS_GetRecords below shows.
            provider.AS_Execute("clientes", "UPDATE clientes SET saldo = $1 WHERE id = 1", ref updateParams, ref ownerData);
            Print("AS_Execute UPDATE", "done");
            // Reset because the first AS_GetRecords can replace Params through ref; the tests see
            // it come back as "".
            parameters = DBNull.Value;
            Print("AS_GetRecords", provider.AS_GetRecords("clientes", -1, out recsOut, 0, "", ref parameters, ref ownerData), "RecsOut " + recsOut);

            // The helper calls.
            Print("Generic", component.Generic(new object[] { "eco", 7 }, out object genericOut), genericOut);
            Print("BuscarFechaServidor", component.BuscarFechaServidor());
            component.ActualizarSalidas("PRG001");
            Print("ActualizarSalidas", "done");
            component.BuscarPathProgramaArreglo(new object[] { "nomina.exe", "reportes.exe" }, "", "A", args[2], out object paths);
            Print("BuscarPathProgramaArreglo", paths);
            Print("GenerarRMT", component.GenerarRMT(new object[] { "a", "b", "c" }));
            component.AsignaEmpresa(new object[] { "001" });
            Print("AsignaEmpresa", "done");
            int selected = component.EjecutarSQL(new object[] { "SELECT nombre, saldo FROM clientes WHERE saldo > $1", 15 }, out object rows, out string selectError);
            Print("EjecutarSQL SELECT", selected, rows, selectError);

            // After Dispose the component's calls throw COMException, as the tests check, so
            // nothing is called past here.
            component.Dispose();
            return 0;
        }

        /// <summary>
        /// Writes the call name, then each answer on its own indented line. Line breaks inside an
        /// answer are indented too, so a multi-row answer stays under its call.
        /// </summary>
        static void Print(string call, params object[] answers)
        {
            Console.WriteLine(call + ":");
            foreach (object answer in answers)
                Console.WriteLine("  " + Show(answer).Replace("\n", "\n  "));
        }

        // An object[] is shown element by element, rows one a line.
        static string Show(object value) => value switch
        {
            null => "null",
            DBNull => "DBNull",
            object[] items when items.Any(i => i is object[]) => string.Join("\n", items.Select(Show)),
            object[] items => "{" + string.Join(", ", items.Select(Show)) + "}",
            _ => value.ToString(),
        };
    }
}
