namespace KNmSolctBD.Tests {
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Runtime.InteropServices;
    using System.Threading;
    using Xunit;
    
    
    /// <summary>
    /// KNmSolct used as the desktop caller uses it, through a real net.tcp channel to the stand-in
    /// server, which is started once on a free 127.0.0.1 port with a short idle time.
    /// </summary>
    public class KNmSolctTests {
        
        /// <summary>
        /// Becomes each accepted connection's ReceiveTimeout (3 × 1000 = 3000 ms); the idle test
        /// sleeps (3 + 1) × 1000 = 4000 ms to pass it.
        /// </summary>
        private const int IdleSeconds = 3;
        
        /// <summary>
        /// Port 0 lets the system pick a free port. The two provider names are what
        /// AS_GetProviderNames must return.
        /// </summary>
        private static readonly string Server = Address(AppServer.Program.Start(0, IdleSeconds, new[] { "Clientes", "Pedidos" }));
        
        /// <summary>
        /// Reads the port actually bound, which is needed because 0 was requested.
        /// </summary>
        private static string Address(TcpListener listener) {
            return "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
        }
        
        private static KNmSolct Connect(string server) {
            KNmSolct client = new KNmSolct();
            client.Set_Appserver(server, "KNmSolct");
            return client;
        }
        
        private static KNmSolct LoggedIn() {
            KNmSolct client = Connect(Server);
            object dataOut;
            string error;
            Assert.Equal(0, client.ProgramLogin(new object[] { "admin", "secreto" }, out dataOut, out error));
            return client;
        }
        
        [Fact]
        public void ProgramLoginAnswersTheUserOrTheErrorText() {
            object dataOut;
            string error;
            using (KNmSolct client = Connect(Server)) {
                Assert.Equal(0, client.ProgramLogin(new object[] { "admin", "secreto" }, out dataOut, out error));
                Assert.Equal(new object[] { "admin" }, dataOut);
                // The session is already logged in, yet an empty password still gives result 1 and
                // the server's error text.
                Assert.Equal(1, client.ProgramLogin(new object[] { "admin", "" }, out dataOut, out error));
                Assert.Equal("Usuario y clave son obligatorios", error);
            }
            // Starting and then stopping a listener leaves a port with nothing listening, so the
            // connection cannot be made.
            TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            string nobody = Address(closed);
            closed.Stop();
            using (KNmSolct client = Connect(nobody)) {
                // The connection failure is expected in the result values, not as an exception:
                // result 0, dataOut 0 and a nonempty error.
                Assert.Equal(0, client.ProgramLogin(new object[] { "admin", "secreto" }, out dataOut, out error));
                Assert.Equal(0, dataOut);
                Assert.NotEmpty(error);
            }
        }
        
        [Fact]
        public void GetRecordsWrapsParamsAndClearsThem() {
            using (KNmSolct client = LoggedIn()) {
                int recsOut;
                object parameters = 5;
                object ownerData = null;
                // The scalar 5 must reach the server wrapped as {5}. The server returns Params
                // with RecsOut equal to its length, 1, and the ref parameters must come back as an
                // empty string.
                Assert.Equal(new object[] { 5 }, client.AS_GetRecords("Clientes", -1, out recsOut, 0, null, ref parameters, ref ownerData));
                Assert.Equal(1, recsOut);
                Assert.Equal("", parameters);
                parameters = DBNull.Value;
                // DBNull is expected to be sent as {""}.
                Assert.Equal(new object[] { "" }, client.AS_GetRecords("Clientes", -1, out recsOut, 0, null, ref parameters, ref ownerData));
            }
        }
        
        [Fact]
        public void ApplyUpdatesTurnsNullIntoDBNull() {
            using (KNmSolct client = LoggedIn()) {
                int errorCount;
                object ownerData = null;
                Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("Clientes", new object[] { 1, "uno" }, 0, out errorCount, ref ownerData));
                Assert.Equal(0, errorCount);
            }
        }
        
        [Fact]
        public void ProviderNamesAndParamsComeBackAsArrays() {
            using (KNmSolct client = LoggedIn()) {
                Assert.Equal(new object[] { "Clientes", "Pedidos" }, client.AS_GetProviderNames());
                object ownerData = new object[] { "p", 2 };
                Assert.Equal(new object[] { "p", 2 }, client.AS_GetParams("Clientes", ref ownerData));
            }
        }
        
        [Fact]
        public void DataRowAndExecuteRequestsReachTheServer() {
            using (KNmSolct client = LoggedIn()) {
                Assert.Equal(new object[] { "d" }, client.AS_DataRequest("Clientes", new object[] { "d" }));
                object ownerData = "o";
                Assert.Equal(7, client.AS_RowRequest("Clientes", 7, 1, ref ownerData));
                object parameters = new object[] { 1 };
                client.AS_Execute("Clientes", "borrar", ref parameters, ref ownerData);
                Assert.Equal(new object[] { 1 }, parameters);
                Assert.Equal("o", ownerData);
            }
        }
        
        [Fact]
        public void GenericRoundTripsAndSendsDBNullAsEmpty() {
            using (KNmSolct client = LoggedIn()) {
                object dataOut;
                Assert.Equal(2, client.Generic(new object[] { "a", 1 }, out dataOut));
                Assert.Equal(new object[] { "a", 1 }, dataOut);
                // DBNull goes out as {""}, a one-element array, so the count is 1.
                Assert.Equal(1, client.Generic(DBNull.Value, out dataOut));
                Assert.Equal(new object[] { "" }, dataOut);
            }
        }
        
        [Fact]
        public void BuscarFechaServidorGivesTheServerClock() {
            using (KNmSolct client = LoggedIn()) {
                // Server and test share one clock here, so a margin of one minute either way is
                // enough.
                Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            }
        }
        
        [Fact]
        public void EjecutarSQLRoundTrips() {
            using (KNmSolct client = LoggedIn()) {
                object dataOut;
                string error;
                Assert.Equal(1, client.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
                Assert.Equal(new object[] { "select 1" }, dataOut);
                Assert.Equal("", error);
            }
        }
        
        [Fact]
        public void ProgramCallsComplete() {
            using (KNmSolct client = LoggedIn()) {
                object dataOut;
                client.BuscarPathProgramaArreglo(new object[] { "P01" }, "", "A", "admin", out dataOut);
                Assert.Equal(new object[] { "P01" }, dataOut);
                Assert.Equal(2, client.GenerarRMT(new object[] { 1, 2 }));
                client.ActualizarSalidas("P01");
                client.AsignaEmpresa(new object[] { "E01" });
            }
        }
        
        [Fact]
        public void CallAfterDisposeNamesObjectDisposedException() {
            KNmSolct client = LoggedIn();
            client.Dispose();
            object dataOut;
            // After Dispose the call must surface as a COMException whose message names
            // ObjectDisposedException.
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => client.Generic(new object[] { 1 }, out dataOut)).Message);
        }
        
        [Fact]
        public void CallBeforeLoginCarriesTheServerFault() {
            using (KNmSolct client = Connect(Server)) {
                object dataOut;
                // This session never logged in, so the server faults. The fault text names
                // ProgramLogin, and it is expected inside the COMException message.
                Assert.Contains("ProgramLogin", Assert.Throws<COMException>(() => client.Generic(new object[] { 1 }, out dataOut)).Message);
            }
        }
        
        [Fact]
        public void AfterIdleRetryingCallsLogInAgainAndOthersAskToLogIn() {
            KNmSolct single = LoggedIn();
            using (KNmSolct retrying = LoggedIn()) {
                // Both sessions sit idle past the 3-second timeout, so the server closes both
                // connections and their logins are lost.
                Thread.Sleep((IdleSeconds + 1) * 1000);
                object dataOut;
                string error;
                // Going by the test's name, EjecutarSQL is expected to log in again and still echo
                // its input.
                Assert.Equal(1, retrying.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
                Assert.Equal(new object[] { "select 1" }, dataOut);
                // Generic on the other connection must instead fail with the idle-timeout text.
                Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => single.Generic(new object[] { 1 }, out dataOut)).Message);
            }
        }
        
        [Fact]
        public void GenerarRMTWithoutAnArrayNamesInvalidCastException() {
            using (KNmSolct client = LoggedIn()) {
                // Passing 5 where an array belongs must give a COMException that names
                // InvalidCastException.
                Assert.Contains("InvalidCastException", Assert.Throws<COMException>(() => client.GenerarRMT(5)).Message);
            }
        }
    }
}
