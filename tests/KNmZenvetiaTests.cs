/*
 * Drives the component through login, the provider calls and the helper calls, and checks what
 * comes back from an in-process Listener. xUnit builds a new instance for each test, so every test
 * gets its own listener on a free port, its own in-memory database and a logged-out session, and
 * Dispose stops that listener. Every test but the fault test logs in first, because the service
 * rejects work before login. The reconnect test builds a second instance with a one-second idle
 * limit and sleeps past it, to check which calls survive the server closing an idle session.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using AppServer;
using KNmZenvetiaBD;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Drives KNmZenvetia as the desktop caller does, against the stand-in application server
    /// started in this process on a free loopback port.
    /// </summary>
    public class KNmZenvetiaTests : IDisposable
    {
        readonly Listener server;
        readonly KNmZenvetia component = new KNmZenvetia();
        /// <summary>
        /// Ref OwnerData shared by the provider calls; it starts null.
        /// </summary>
        object ownerData;

        /// <summary>
        /// xUnit uses this public constructor; a ten-minute idle limit keeps the session open for a
        /// whole test.
        /// </summary>
        public KNmZenvetiaTests() : this(600) { }

        /// <summary>
        /// Port 0 lets the system choose a free loopback port, read back through server.Port before
        /// the component is pointed at it.
        /// </summary>
        KNmZenvetiaTests(int idleSeconds)
        {
            server = new Listener(0, "admin", "clave", idleSeconds);
            server.Start();
            component.Set_Appserver("127.0.0.1:" + server.Port, "KNmZenvetiaWCF");
        }

        public void Dispose() => server.Stop();

        /// <summary>
        /// Uses the credentials the listener was started with, so it returns 0.
        /// </summary>
        int Login() => component.ProgramLogin(new object[] { "admin", "clave" }, out _, out _);

        [Fact]
        public void LogIn()
        {
            // A wrong password gives 1, an empty out array and the server's error text.
            Assert.Equal(1, component.ProgramLogin(new object[] { "admin", "mala" }, out object dataOut, out string error));
            Assert.Empty((object[])dataOut);
            Assert.Equal("Usuario o clave no válidos", error);

            Assert.Equal(0, component.ProgramLogin(new object[] { "admin", "clave" }, out dataOut, out error));
            Assert.Equal(new object[] { "admin" }, (object[])dataOut);
            Assert.Equal("", error);

            // Starting and then stopping a listener gives a port that nothing listens on right
            // afterwards.
            var closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            int port = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            var unreachable = new KNmZenvetia();
            unreachable.Set_Appserver("127.0.0.1:" + port, "KNmZenvetiaWCF");
            // The test expects an unreachable server to still return 0, with out data 0 and the
            // connection failure only in the error text.
            Assert.Equal(0, unreachable.ProgramLogin(new object[] { "admin", "clave" }, out dataOut, out error));
            Assert.Equal(0, dataOut);
            Assert.Contains("Could not connect", error);
        }

        [Fact]
        public void ProviderData()
        {
            Assert.Equal(0, Login());
            Assert.Equal(0, component.EjecutarSQL(new object[] { "CREATE TABLE clientes (id INTEGER, nombre TEXT)" }, out _, out _));
            object delta = new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } };
            Assert.Equal(DBNull.Value, component.AS_ApplyUpdates("clientes", delta, 0, out int errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
            Assert.Contains("clientes", (object[])component.AS_GetProviderNames());

            object parameters = DBNull.Value;
            var rows = (object[])component.AS_GetRecords("clientes", -1, out int recsOut, 0, null, ref parameters, ref ownerData);
            Assert.Equal(new object[] { new object[] { 1L, "Ana" }, new object[] { 2L, "Luis" } }, rows);
            Assert.Equal(2, recsOut);
            // The test expects Params to come back through ref as an empty string.
            Assert.Equal("", parameters);

            // A lone value rather than an array is expected to bind as $1, so the query selects id
            // 2.
            parameters = 2;
            rows = (object[])component.AS_GetRecords("clientes", -1, out recsOut, 0, "SELECT nombre FROM clientes WHERE id = $1", ref parameters, ref ownerData);
            Assert.Equal(new object[] { new object[] { "Luis" } }, rows);
            Assert.Equal("", parameters);

            Assert.Equal(new object[] { 1L, "Ana" }, component.AS_RowRequest("clientes", 1, 0, ref ownerData));
            Assert.Equal(new object[] { "id", "nombre" }, component.AS_GetParams("clientes", ref ownerData));
            // A DBNull argument is expected to come back as an array holding one empty string;
            // Generic below does the same.
            Assert.Equal(new object[] { "" }, component.AS_DataRequest("clientes", DBNull.Value));

            object executeParams = new object[] { "Eva" };
            component.AS_Execute("clientes", "UPDATE clientes SET nombre = $1 WHERE id = 1", ref executeParams, ref ownerData);
            Assert.Equal(new object[] { 1L, "Eva" }, component.AS_RowRequest("clientes", 1, 0, ref ownerData));
        }

        [Fact]
        public void Helpers()
        {
            Assert.Equal(0, Login());
            Assert.Equal(0, component.Generic(DBNull.Value, out object genericOut));
            Assert.Equal(new object[] { "" }, genericOut);
            // The server answers with its local DateTime.Now, so a one-minute window either side
            // absorbs the round trip.
            Assert.InRange(component.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));

            // SQL errors don't throw: the test expects 1, an empty array and SQLite's message.
            Assert.Equal(1, component.EjecutarSQL(new object[] { "SELEC 1" }, out object sqlOut, out string sqlError));
            Assert.Empty((object[])sqlOut);
            Assert.Contains("syntax error", sqlError);

            component.BuscarPathProgramaArreglo(new object[] { "nomina.exe" }, "", "A", "admin", out object paths);
            Assert.EndsWith("nomina.exe", (string)((object[])paths)[0]);
            Assert.Equal(3, component.GenerarRMT(new object[] { "a", "b", "c" }));
            component.AsignaEmpresa(new object[] { "001" });
            component.ActualizarSalidas("PRG001");
        }

        [Fact]
        public void ReconnectsAfterTheServerEndsAnIdleSession()
        {
            // Inner fixture with a one-second idle limit; `using` stops its server at the end.
            // Each two-second sleep below outlasts that limit, so the server has closed the
            // session before the next call.
            using var idle = new KNmZenvetiaTests(1);
            Assert.Equal(0, idle.Login());
            object parameters = 5;

            Thread.Sleep(2000);
            // Each connection gets a new, logged-out service object, so on this server these rows
            // can only come back if a new session was opened and logged in. SELECT $1 with 5 reads
            // back as 5L.
            var rows = (object[])idle.component.AS_GetRecords("", -1, out _, 0, "SELECT $1", ref parameters, ref idle.ownerData);
            Assert.Equal(new object[] { new object[] { 5L } }, rows);
            Thread.Sleep(2000);
            Assert.Equal(0, idle.component.EjecutarSQL(new object[] { "SELECT 1" }, out object sqlOut, out _));
            Assert.Equal(new object[] { new object[] { 1L } }, sqlOut);

            Thread.Sleep(2000);
            // After the same lapse these two calls are expected to throw COMException instead of
            // answering.
            Assert.Throws<COMException>(() => idle.component.BuscarFechaServidor());
            Thread.Sleep(2000);
            object executeParams = DBNull.Value;
            Assert.Throws<COMException>(() => idle.component.AS_Execute("", "SELECT 1", ref executeParams, ref idle.ownerData));
        }

        [Fact]
        public void FaultBeforeLoginBecomesCOMException()
        {
            // The service's fault text is expected as the COMException message.
            var ex = Assert.Throws<COMException>(() => component.AS_GetProviderNames());
            Assert.Equal("Sesión no iniciada", ex.Message);
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            Assert.Equal(0, Login());
            component.Dispose();
            // Once disposed, calls are expected to throw COMException.
            Assert.Throws<COMException>(() => component.GenerarRMT(new object[] { 1 }));
        }
    }
}
