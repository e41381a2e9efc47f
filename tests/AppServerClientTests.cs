using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using KactusAppServer;
using Xunit;

namespace Tests
{
    // Each test gets the stand-in server's service hosted in this process on a loopback port of
    // its own, and talks to it through AppServerClient as a COM client does.
    public class AppServerClientTests : IDisposable
    {
        /// <summary>
        /// The client puts this text in the COMException for a lost session on calls it does not
        /// recover; the test checks only that the message contains it.
        /// </summary>
        const string SessionLost = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// The field initializer runs before the constructor, so the host opens on this instance's
        /// own port.
        /// </summary>
        readonly int port = FreePort();
        ServiceHost host;

        public AppServerClientTests()
        {
            host = AppServerStub.Program.Open(port);
        }

        public void Dispose()
        {
            host.Close();
        }

        /// <summary>
        /// Binding to port 0 makes the OS choose a free loopback port. The listener stops at once
        /// so the host can bind that port.
        /// </summary>
        static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int free = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return free;
        }

        /// <summary>
        /// Set_Appserver has to come before ProgramLogin. The user is the only element of pDataIN,
        /// and the server reads it as the name; an empty name is refused with 1.
        /// </summary>
        static int Login(AppServerClient client, int toPort, string user, out object dataOut, out string error)
        {
            client.Set_Appserver("localhost", toPort.ToString());
            return client.ProgramLogin(new object[] { user }, out dataOut, out error);
        }

        /// <summary>
        /// Asserting code 0 stops the test here if login fails. The caller owns the returned client
        /// and disposes it.
        /// </summary>
        AppServerClient LoggedIn()
        {
            AppServerClient client = new AppServerClient();
            object dataOut;
            string error;
            Assert.Equal(0, Login(client, port, "ana", out dataOut, out error));
            return client;
        }

        /// <summary>
        /// ownerData is reset to null and comes back from the server as CommandText.Trim() + "(" +
        /// params joined by commas + ")". For example, "select" with {"p"} gives "select(p)".
        /// </summary>
        static object Records(AppServerClient client, string provider, ref object parameters, string commandText, out object ownerData)
        {
            int recsOut;
            ownerData = null;
            return client.AS_GetRecords(provider, -1, out recsOut, 0, commandText, ref parameters, ref ownerData);
        }

        /// <summary>
        /// The server returns null and ErrorCount 0, and the client turns that null into
        /// DBNull.Value, which is asserted here.
        /// </summary>
        static void Apply(AppServerClient client, string provider, object delta)
        {
            int errorCount;
            object ownerData = null;
            Assert.Equal(DBNull.Value, client.AS_ApplyUpdates(provider, delta, 0, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
        }

        [Fact]
        public void Connect_ReachesTheServerAtTheGivenHostAndPort()
        {
            using (AppServerClient client = new AppServerClient())
            {
                object dataOut;
                string error;
                Assert.Equal(0, Login(client, port, "ana", out dataOut, out error));
                Assert.Equal(new object[] { "ana" }, dataOut);
                Assert.Equal("", error);
            }
        }

        [Fact]
        public void Login_RefusedComesBackAsItIs_AndNoServerAnswersZero()
        {
            using (AppServerClient client = new AppServerClient())
            {
                object dataOut;
                string error;
                // A refusal passes through unchanged: code 1, empty data and the server's own
                // text.
                Assert.Equal(1, Login(client, port, "", out dataOut, out error));
                Assert.Empty((object[])dataOut);
                Assert.Equal("Usuario vacío: ingreso rechazado", error);

                // With the host closed no server can answer, yet the client still returns 0 and
                // reports the problem only as a non-empty error.
                host.Close();
                Assert.Equal(0, client.ProgramLogin(new object[] { "ana" }, out dataOut, out error));
                Assert.NotEmpty(error);
            }
        }

        [Fact]
        public void Read_ProvidersAnswerFromTheirData()
        {
            using (AppServerClient client = LoggedIn())
            {
                Apply(client, "Read", new byte[] { 1, 2, 3 });
                object parameters = new object[] { "p" }, ownerData;
                // The stored packet comes back byte for byte; ownerData becomes "select(p)".
                Assert.Equal(new byte[] { 1, 2, 3 }, Records(client, "Read", ref parameters, "select", out ownerData));

                ownerData = "x";
                // The server answers ProviderName + ":" + OwnerData, so ownerData "x" gives
                // "Read:x".
                Assert.Equal("Read:x", client.AS_GetParams("Read", ref ownerData));
                // The row is echoed back and RequestType is written into OwnerData, so ownerData
                // is 4 afterwards.
                Assert.Equal("row", client.AS_RowRequest("Read", "row", 4, ref ownerData));
                Assert.Equal(4, ownerData);
                Assert.Equal("a,b", client.AS_DataRequest("Read", new object[] { "a", "b" }));
                // Names from every test's providers are listed, sorted and joined by commas, so
                // only membership is checked.
                Assert.Contains("Read", ((string)client.AS_GetProviderNames()).Split(','));
            }
        }

        [Fact]
        public void Read_ParamsReachTheServerAsAnArray_AndDBNullAsEmpty()
        {
            using (AppServerClient client = LoggedIn())
            {
                Apply(client, "Params", new byte[] { 9 });
                object ownerData;
                object parameters = DBNull.Value;
                // A null command text gives "()", so it reaches the server as an empty string, and
                // DBNull parameters arrive as an empty array. The client then sets the ref
                // parameters to "".
                Records(client, "Params", ref parameters, null, out ownerData);
                Assert.Equal("()", ownerData);
                Assert.Equal("", parameters);

                // A single non-array value is sent as a one-element array: "(7)".
                parameters = 7;
                Records(client, "Params", ref parameters, "", out ownerData);
                Assert.Equal("(7)", ownerData);

                // An array is sent element by element, giving "(a,2)", and parameters again comes
                // back as "".
                parameters = new object[] { "a", 2 };
                Records(client, "Params", ref parameters, "", out ownerData);
                Assert.Equal("(a,2)", ownerData);
                Assert.Equal("", parameters);

                Assert.Equal("", client.AS_DataRequest("Params", DBNull.Value));
                object dataOut;
                // Code 1 and a third element "" show that Generic sends DBNull as one element
                // equal to "", after the user and the empty company.
                Assert.Equal(1, client.Generic(DBNull.Value, out dataOut));
                Assert.Equal(new object[] { "ana", "", "" }, dataOut);
            }
        }

        [Fact]
        public void Write_LaterReadsSeeTheDelta()
        {
            using (AppServerClient client = LoggedIn())
            {
                Apply(client, "Write", Encoding.UTF8.GetBytes("delta"));
                object parameters = DBNull.Value, ownerData;
                // AS_GetRecords returns the bytes that AS_ApplyUpdates stored for the same
                // provider.
                Assert.Equal("delta", Encoding.UTF8.GetString((byte[])Records(client, "Write", ref parameters, "", out ownerData)));

                parameters = "executed";
                ownerData = null;
                // AS_Execute replaces the provider's packet with Params and sets OwnerData to the
                // command text.
                client.AS_Execute("Write", "update", ref parameters, ref ownerData);
                Assert.Equal("update", ownerData);
                parameters = DBNull.Value;
                // So the next read returns the string "executed" instead of the earlier delta.
                Assert.Equal("executed", Records(client, "Write", ref parameters, "", out ownerData));
            }
        }

        [Fact]
        public void Generic_AnswersTheServersCodeAndData()
        {
            using (AppServerClient client = LoggedIn())
            {
                object dataOut;
                // The server answers with the input's length as the code. The data is the user,
                // then the company ("" before AsignaEmpresa), then the input.
                Assert.Equal(2, client.Generic(new object[] { "x", 5 }, out dataOut));
                Assert.Equal(new object[] { "ana", "", "x", 5 }, dataOut);
            }
        }

        [Fact]
        public void BuscarFechaServidor_AnswersTheServersClock()
        {
            using (AppServerClient client = LoggedIn())
            {
                DateTime before = DateTime.Now;
                DateTime date = client.BuscarFechaServidor();
                // A one-second margin on each side, since client and server read the same clock in
                // this process.
                Assert.InRange(date, before.AddSeconds(-1), DateTime.Now.AddSeconds(1));
            }
        }

        [Fact]
        public void ActualizarSalidas_ProgramCodeReachesTheServer()
        {
            // The server writes to Console in this process, so redirecting Console.Out captures
            // its line. The finally block restores the console even if the call throws.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                using (AppServerClient client = LoggedIn())
                    client.ActualizarSalidas("NOMINA01");
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("NOMINA01", output.ToString());
        }

        [Fact]
        public void AsignaEmpresa_LaterAnswersUseTheCompany_InProgramPathsAndRmt()
        {
            using (AppServerClient client = LoggedIn())
            {
                // The company belongs to the session, and each path is built as company/user
                // type/user code/program?params.
                client.AsignaEmpresa(new object[] { "ACME" });
                object paths;
                client.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "q", "A", "ana", out paths);
                Assert.Equal(new object[] { "ACME/A/ana/P1?q", "ACME/A/ana/P2?q" }, paths);
                // GenerarRMT answers with the number of elements sent.
                Assert.Equal(3, client.GenerarRMT(new object[] { "a", "b", "c" }));
            }
        }

        [Fact]
        public void EjecutarSQL_AnswersCodeRowsAndError()
        {
            using (AppServerClient client = LoggedIn())
            {
                object rows;
                string error;
                Assert.Equal(0, client.EjecutarSQL(new object[] { "select 1" }, out rows, out error));
                // The answer order is company, user, statement; the company is "" because none was
                // assigned.
                Assert.Equal(new object[] { "", "ana", "select 1" }, rows);
                Assert.Equal("", error);

                // A statement of only whitespace trims to "" and is refused with code 1.
                Assert.Equal(1, client.EjecutarSQL(new object[] { " " }, out rows, out error));
                Assert.Equal("Sentencia SQL vacía", error);
            }
        }

        [Fact]
        public void ServerFault_ReachesTheCallerAsComException()
        {
            using (AppServerClient client = LoggedIn())
            {
                object parameters = DBNull.Value, ownerData;
                // No test writes provider "Empty". The server's FaultException text arrives
                // unchanged as the COMException message.
                COMException e = Assert.Throws<COMException>(() => Records(client, "Empty", ref parameters, "", out ownerData));
                Assert.Equal("El proveedor Empty no tiene datos", e.Message);
            }
        }

        /// <summary>
        /// The new host keeps no session, so the client's user is lost. The static provider packets
        /// survive.
        /// </summary>
        void RestartHost()
        {
            host.Close();
            host = AppServerStub.Program.Open(port);
        }

        [Fact]
        public void LostSession_ReconnectingCallsLogInAgain_OthersReportIt()
        {
            using (AppServerClient client = LoggedIn())
            {
                Apply(client, "Recovery", new byte[] { 5 });
                RestartHost();
                object parameters = DBNull.Value, ownerData;
                // The new session has no user, yet the packet {5} comes back, so the read logged
                // in again with the stored user and retried.
                Assert.Equal(new byte[] { 5 }, Records(client, "Recovery", ref parameters, "", out ownerData));

                RestartHost();
                object dataOut;
                // Generic does not log in again; it throws with the lost-session text.
                Assert.Contains(SessionLost, Assert.Throws<COMException>(() => client.Generic(new object[0], out dataOut)).Message);
            }
        }

        [Fact]
        public void LostSession_RefusedReloginThrowsTheServersText()
        {
            using (AppServerClient client = new AppServerClient())
            {
                object dataOut;
                string error;
                // The stored login is refused, so after the restart the read's new login is
                // refused too. The server's refusal text becomes the exception message.
                Assert.Equal(1, Login(client, port, "", out dataOut, out error));
                RestartHost();
                object parameters = DBNull.Value, ownerData;
                COMException e = Assert.Throws<COMException>(() => Records(client, "Recovery", ref parameters, "", out ownerData));
                Assert.Equal("Usuario vacío: ingreso rechazado", e.Message);
            }
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            AppServerClient client = LoggedIn();
            client.Dispose();
            object dataOut;
            // After Dispose, calls throw a COMException whose message names
            // ObjectDisposedException.
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => client.Generic(new object[0], out dataOut)).Message);
        }
    }
}
