/*
 * Drives the client class against the stub service hosted in the same process on a loopback port.
 * The tests check that each member's arguments and answers pass through, that service faults
 * arrive as COMException, and how a dropped connection is handled. xUnit builds a new instance for
 * each test, so every test gets its own host, empty in-memory database and client. DropConnection
 * restarts the host on the same port to end the current session.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmRcgraBD;
using KNmRcgraServer;
using Xunit;

namespace KNmRcgraBD.Tests
{
    public class KNmRcgraTests : IDisposable
    {
        private readonly int port;
        private ServiceHost host;
        private readonly KNmRcgra bridge = new KNmRcgra();
        private object dataOut, ownerData;
        private string error;

        public KNmRcgraTests()
        {
            // Port 0 makes the system choose a free port. The listener is stopped at once so the
            // service can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            host = KNmRcgraService.Start(port, null);
            bridge.Set_Appserver("localhost", port.ToString());
        }

        public void Dispose()
        {
            // Abort closes the host without waiting for open sessions.
            host.Abort();
        }

        private int Login(string user)
        {
            return bridge.ProgramLogin(new object[] { user, "clave" }, out dataOut, out error);
        }

        private void DropConnection()
        {
            host.Abort();
            // The new host brings a new in-memory database, and its service instances have no
            // logged-in user.
            host = KNmRcgraService.Start(port, null);
        }

        [Fact]
        public void ProgramLoginReturnsTheServiceAnswer()
        {
            Assert.Equal(0, Login("ana"));
            Assert.Equal(new object[] { "ana" }, dataOut);
            // An empty user name is refused with a return code of 1, not an exception.
            Assert.Equal(1, Login(""));
            Assert.Equal("Usuario no valido", error);
            DropConnection();
            // The first login made right after the drop is expected to return the failure code.
            Assert.Equal(1, Login("ana"));
        }

        [Fact]
        public void ProviderDataGoesThroughTheBridge()
        {
            Login("ana");
            Assert.Equal(0, bridge.EjecutarSQL(new object[] { "CREATE TABLE clientes(codigo, nombre)" }, out dataOut, out error));
            int count;
            object delta = new object[] { new object[] { 1, "Pedro" }, new object[] { 2, "Maria" } };
            // The stub returns null when no row failed, and the client is expected to hand back
            // DBNull.Value instead.
            Assert.Equal(DBNull.Value, bridge.AS_ApplyUpdates("clientes", delta, -1, out count, ref ownerData));
            Assert.Equal(0, count);
            Assert.Equal("clientes", bridge.AS_GetProviderNames());

            object parameters = "Maria";
            object rows = bridge.AS_GetRecords("clientes", -1, out count, 0, "SELECT codigo FROM clientes WHERE nombre = @p1", ref parameters, ref ownerData);
            // SQLite returns integers as long, so 2 comes back as 2L.
            Assert.Equal(new object[] { new object[] { 2L } }, rows);
            Assert.Equal(1, count);
            // The ref parameters value is expected to come back as an empty string after the call.
            Assert.Equal("", parameters);
            parameters = DBNull.Value;
            // A null command with DBNull parameters reads the whole table. A count of 1 keeps only
            // the first row.
            rows = bridge.AS_GetRecords("clientes", 1, out count, 0, null, ref parameters, ref ownerData);
            Assert.Equal(new object[] { new object[] { 1L, "Pedro" } }, rows);

            Assert.Equal(new object[] { "codigo", "nombre" }, bridge.AS_GetParams("clientes", ref ownerData));
            Assert.Equal(new object[] { 2L, "Maria" }, bridge.AS_RowRequest("clientes", new object[] { 2 }, 0, ref ownerData));
            // DBNull data is expected to reach the service and come back as {""}.
            Assert.Equal(new object[] { "" }, bridge.AS_DataRequest("clientes", DBNull.Value));
            parameters = 1;
            bridge.AS_Execute("clientes", "DELETE FROM clientes WHERE codigo = @p1", ref parameters, ref ownerData);
            Assert.Null(bridge.AS_RowRequest("clientes", new object[] { 1 }, 0, ref ownerData));
        }

        [Fact]
        public void EjecutarSQLReturnsRowsOrTheSQLError()
        {
            Login("ana");
            // Values after the SQL text bind to @p1 and @p2 in order: 2 + 3 gives 5L.
            Assert.Equal(0, bridge.EjecutarSQL(new object[] { "SELECT @p1 + @p2", 2, 3 }, out dataOut, out error));
            Assert.Equal(new object[] { new object[] { 5L } }, dataOut);
            Assert.Equal(1, bridge.EjecutarSQL(new object[] { "SELECT * FROM nada" }, out dataOut, out error));
            Assert.Contains("no such table: nada", error);
        }

        [Fact]
        public void ProgramServicesGoThroughTheBridge()
        {
            Login("ana");
            Assert.InRange(bridge.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            Assert.Equal(0, bridge.Generic(new object[] { "a", 1 }, out dataOut));
            Assert.Equal(new object[] { "a", 1 }, dataOut);
            bridge.BuscarPathProgramaArreglo(new object[] { "NOM01", "NOM02" }, "", "A", "ana", out dataOut);
            Assert.Equal(new object[] { "NOM01.exe", "NOM02.exe" }, dataOut);
            Assert.Equal(3, bridge.GenerarRMT(new object[] { 1, 2, 3 }));
            // The stub reports these two calls only by printing, so console output is captured. It
            // is restored in finally so later tests still print.
            TextWriter console = Console.Out;
            StringWriter printed = new StringWriter();
            Console.SetOut(printed);
            try
            {
                bridge.AsignaEmpresa(new object[] { "EMP7" });
                bridge.ActualizarSalidas("NOM01");
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("AsignaEmpresa EMP7 by ana", printed.ToString());
            Assert.Contains("ActualizarSalidas NOM01 by ana", printed.ToString());
        }

        [Fact]
        public void FaultsAndMissingChannelAreCOMExceptions()
        {
            // Without a login the stub throws "Login required", and the message is expected to
            // arrive unchanged in the COMException.
            Assert.Equal("Login required", Assert.Throws<COMException>(() => bridge.AS_GetProviderNames()).Message);
            // A client whose Set_Appserver was never called has no channel, and it is expected to
            // throw COMException.
            Assert.Throws<COMException>(() => new KNmRcgra().GenerarRMT(new object[0]));
        }

        [Fact]
        public void DroppedConnectionLogsInAgainAndRetries()
        {
            Login("ana");
            DropConnection();
            // Success here means the client logged in again with the stored credentials and
            // retried the call on the new host.
            Assert.Equal(0, bridge.EjecutarSQL(new object[] { "SELECT @p1", "x" }, out dataOut, out error));
            Assert.Equal(new object[] { new object[] { "x" } }, dataOut);
        }

        [Fact]
        public void RetryStopsWhenTheReplayedLoginFails()
        {
            // Because this login fails, the replayed login also fails, and its error text becomes
            // the exception message.
            Login("");
            DropConnection();
            object parameters = DBNull.Value;
            int count;
            Assert.Equal("Usuario no valido", Assert.Throws<COMException>(
                () => bridge.AS_GetRecords("sqlite_master", -1, out count, 0, null, ref parameters, ref ownerData)).Message);
        }

        [Fact]
        public void ASExecuteDoesNotRetry()
        {
            Login("ana");
            DropConnection();
            object parameters = 1;
            // AS_Execute is expected to throw after a drop rather than log in again and retry.
            Assert.Throws<COMException>(() => bridge.AS_Execute("", "SELECT @p1", ref parameters, ref ownerData));
        }

        [Fact]
        public void DisposeAfterDroppedConnectionDoesNotThrow()
        {
            Login("ana");
            DropConnection();
            // Passes only if Dispose does not throw.
            bridge.Dispose();
        }
    }
}
