/*
 * Runs KNmRtran against the in-process server of KNmRtranBD.Stubs over net.tcp and checks what a
 * caller sees: result codes, out values, DBNull handling and server faults turned into
 * COMException. xUnit builds a new instance per test, so each test gets its own host on a freshly
 * picked loopback port and its own KNmRtran, and Dispose aborts that host. Tests call Login first,
 * because every server method except ProgramLogin faults without a logged-in user. Expirar makes
 * the next locked server call time out on the client, and Reiniciar drops all sessions while
 * provider data, held in static dictionaries, stays.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using KNmRtranBD.Stubs;
using Xunit;

namespace KNmRtranBD.Tests
{
    // Each test gets the stand-in application server on a free loopback port and a KNmRtran
    // connected to it with Set_Appserver, used through IKNmRtran and Midas.IAppServer as a caller does.
    public class KNmRtranTests : IDisposable
    {
        /// <summary>
        /// Used both for the host endpoint path and for Set_Appserver, so the two must match.
        /// </summary>
        const string Servicio = "KNmRtranWCF";
        int g_port;
        ServiceHost g_host;
        KNmRtran g_rtran = new KNmRtran();
        /// <summary>
        /// Passed by ref to every provider call, starting as an empty string.
        /// </summary>
        object g_owner = "";

        public KNmRtranTests()
        {
            // Port 0 lets the system pick a free loopback port; the listener is stopped again so
            // the host can bind that port.
            TcpListener lvListener = new TcpListener(IPAddress.Loopback, 0);
            lvListener.Start();
            g_port = ((IPEndPoint)lvListener.LocalEndpoint).Port;
            lvListener.Stop();
            g_host = AppServer.Start(g_port, Servicio);
        }

        public void Dispose()
        {
            // Abort ends the host at once without waiting for open sessions to close.
            g_host.Abort();
        }

        IKNmRtran Cliente { get { return g_rtran; } }
        Midas.IAppServer Proveedor { get { return g_rtran; } }

        int Login(string user, out object[] pDataOUT, out string pStError)
        {
            object lvOut;
            // Set_Appserver runs again on every Login, so the test
            // SetAppserver_abre_una_sesion_nueva_en_el_servidor can see that each Login reaches a
            // new server session.
            Cliente.Set_Appserver("127.0.0.1:" + g_port, Servicio);
            int lnResult = Cliente.ProgramLogin(new object[] { user }, out lvOut, out pStError);
            // The cast uses as, so an out value that is not an object[] gives null.
            pDataOUT = lvOut as object[];
            return lnResult;
        }

        void Login()
        {
            object[] lvOut;
            string lvError;
            Assert.Equal(0, Login("ana", out lvOut, out lvError));
        }

        /// <summary>
        /// Each record goes as its own delta, and the server appends deltas in order, so row
        /// indexes follow the argument order: Aplicar("Filas", "a", "b") puts "b" at row 1.
        /// </summary>
        void Aplicar(string provider, params string[] records)
        {
            int lnErrors;
            foreach (string lvRecord in records)
                Proveedor.AS_ApplyUpdates(provider, lvRecord, 0, out lnErrors, ref g_owner);
        }

        // El servidor atiende la próxima llamada por el canal abierto cuando esta ya ha expirado
        void Expirar()
        {
            ((IContextChannel)typeof(KNmRtran).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(g_rtran)).OperationTimeout = TimeSpan.FromMilliseconds(300);
            // The server takes a lock on this static dictionary in every call that reads or writes
            // providers, and in EjecutarSQL.
            object lvEstado = typeof(KNmRtranService).GetField("g_providers", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            ManualResetEvent lvTomado = new ManualResetEvent(false);
            // Holding the lock for 1000 ms, longer than the 300 ms timeout set on the client
            // channel above, makes the next locked call time out on the client.
            new Thread(() => { lock (lvEstado) { lvTomado.Set(); Thread.Sleep(1000); } }).Start();
            // Waiting here ensures the lock is already held before the test's next call, which
            // could otherwise take it first.
            lvTomado.WaitOne();
        }

        void Reiniciar()
        {
            // Reopening on the same port drops every session, but records stored before the
            // restart remain, because the dictionaries are static in this process.
            g_host.Close();
            g_host = AppServer.Start(g_port, Servicio);
        }

        [Fact]
        public void SetAppserver_abre_una_sesion_nueva_en_el_servidor()
        {
            object[] lvOut;
            string lvError;
            Login("ana", out lvOut, out lvError);
            // The second element is the session id, a new Guid for each server instance, one per
            // session.
            object lvSesion = lvOut[1];
            Login("ana", out lvOut, out lvError);
            Assert.Equal("ana", lvOut[0]);
            Assert.NotEqual(lvSesion, lvOut[1]);
        }

        [Fact]
        public void ProgramLogin_devuelve_0_y_los_datos_o_1_y_el_error()
        {
            object[] lvOut;
            string lvError;
            Assert.Equal(0, Login("ana", out lvOut, out lvError));
            Assert.Equal("", lvError);
            Assert.Equal("ana", lvOut[0]);
            Assert.NotEmpty((string)lvOut[1]);

            // An empty user is rejected with code 1, the text "Falta el usuario" and an empty
            // array.
            Assert.Equal(1, Login("", out lvOut, out lvError));
            Assert.Equal("Falta el usuario", lvError);
            Assert.Empty(lvOut);
        }

        [Fact]
        public void AS_GetProviderNames_lista_los_proveedores()
        {
            Login();
            Aplicar("Nombres", "x");
            Assert.Contains("Nombres", ((string)Proveedor.AS_GetProviderNames()).Split(','));
        }

        [Fact]
        public void AS_GetRecords_lee_Count_registros()
        {
            Login();
            Aplicar("Registros", "a", "b", "c");
            int lnRecs;
            object lvParams = new object[] { "p" };
            // Count 2 of records a, b and c gives the first two joined by "\n"; the test expects
            // Params to come back as an empty string, whatever was sent in.
            Assert.Equal("a\nb", Proveedor.AS_GetRecords("Registros", 2, out lnRecs, 0, null, ref lvParams, ref g_owner));
            Assert.Equal(2, lnRecs);
            Assert.Equal("", lvParams);
            // Count -1 asks for all records: three here, so RecsOut is 3.
            Assert.Equal("a\nb\nc", Proveedor.AS_GetRecords("Registros", -1, out lnRecs, 0, "", ref lvParams, ref g_owner));
            Assert.Equal(3, lnRecs);
        }

        [Fact]
        public void AS_ApplyUpdates_devuelve_DBNull_por_un_resultado_nulo()
        {
            Login();
            int lnErrors;
            // The server returns null here; the test expects the caller to receive DBNull.Value
            // instead.
            Assert.Equal(DBNull.Value, Proveedor.AS_ApplyUpdates("Cambios", "d", 0, out lnErrors, ref g_owner));
            Assert.Equal(0, lnErrors);
            Assert.Equal("d", Proveedor.AS_RowRequest("Cambios", 0, 0, ref g_owner));

            Expirar();
            // The timed-out call throws COMException; the server may still append "e" once the
            // lock is freed, but row 0 stays "d".
            Assert.Throws<COMException>(() => Proveedor.AS_ApplyUpdates("Cambios", "e", 0, out lnErrors, ref g_owner));
            Assert.Equal("d", Proveedor.AS_RowRequest("Cambios", 0, 0, ref g_owner));
        }

        [Fact]
        public void AS_Execute_guarda_los_Params_que_lee_AS_GetParams()
        {
            Login();
            // Nothing is stored for a provider until AS_Execute runs, so the first read gives
            // null.
            Assert.Null(Proveedor.AS_GetParams("Comando", ref g_owner));
            object lvParams = "p1";
            Proveedor.AS_Execute("Comando", "EJECUTAR", ref lvParams, ref g_owner);
            Assert.Equal("p1", Proveedor.AS_GetParams("Comando", ref g_owner));
        }

        [Fact]
        public void AS_RowRequest_lee_una_fila()
        {
            Login();
            Aplicar("Filas", "a", "b");
            Assert.Equal("b", Proveedor.AS_RowRequest("Filas", 1, 0, ref g_owner));
            // Row 2 of a two-record provider is past the end and gives null rather than a fault.
            Assert.Null(Proveedor.AS_RowRequest("Filas", 2, 0, ref g_owner));
        }

        [Fact]
        public void AS_DataRequest_envia_los_datos()
        {
            Login();
            Assert.Equal("a,b", Proveedor.AS_DataRequest("Datos", new object[] { "a", "b" }));
        }

        [Fact]
        public void Generic_devuelve_lo_que_responde_el_servidor()
        {
            Login();
            object lvOut;
            // The server echoes the input array and returns its length: two elements give 2.
            Assert.Equal(2, Cliente.Generic(new object[] { "a", 1 }, out lvOut));
            Assert.Equal(new object[] { "a", 1 }, lvOut);
        }

        [Fact]
        public void DBNull_se_envia_como_cadena_vacia()
        {
            Login();
            Aplicar("Vacio", "a");
            int lnRecs;
            object lvParams = DBNull.Value;
            // A DBNull Params is accepted, and the test expects it back as "".
            Assert.Equal("a", Proveedor.AS_GetRecords("Vacio", -1, out lnRecs, 0, "", ref lvParams, ref g_owner));
            Assert.Equal("", lvParams);

            Assert.Equal("", Proveedor.AS_DataRequest("Vacio", DBNull.Value));

            object lvOut;
            // DBNull becomes a one-element array holding "": the server echoes it and returns
            // length 1, and AS_DataRequest above joins that one "" into "".
            Assert.Equal(1, Cliente.Generic(DBNull.Value, out lvOut));
            Assert.Equal(new object[] { "" }, lvOut);
        }

        [Fact]
        public void BuscarFechaServidor_lee_la_fecha_del_servidor()
        {
            Login();
            // Server and test share this machine, so the server's time must fall within one minute
            // of the local clock.
            Assert.InRange(Cliente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_llega_al_servidor()
        {
            Login();
            // Passes if the call reaches the server without an exception; nothing is returned.
            Cliente.ActualizarSalidas("PROG01");
        }

        [Fact]
        public void AsignaEmpresa_llega_al_servidor()
        {
            Login();
            Cliente.AsignaEmpresa(new object[] { "EMP01" });
        }

        [Fact]
        public void BuscarPathProgramaArreglo_devuelve_las_rutas()
        {
            Login();
            object lvOut;
            Cliente.BuscarPathProgramaArreglo(new object[] { "A", "B" }, "", "U", "ana", out lvOut);
            string lvDir = Directory.GetCurrentDirectory();
            // The server combines its current directory with each name plus ".exe"; it runs in
            // this process, so the directory matches.
            Assert.Equal(new object[] { Path.Combine(lvDir, "A.exe"), Path.Combine(lvDir, "B.exe") }, lvOut);
        }

        [Fact]
        public void GenerarRMT_devuelve_el_resultado_del_servidor()
        {
            Login();
            Assert.Equal(3, Cliente.GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void EjecutarSQL_devuelve_0_y_las_filas_o_1_y_el_error()
        {
            Login();
            object lvOut;
            string lvError;
            // Rows are flattened column by column: @p1 = 41 gives 42 as a 64-bit integer, NULL
            // gives null, then the second row gives "a" and "b".
            Assert.Equal(0, Cliente.EjecutarSQL(new object[] { "SELECT @p1 + 1, NULL UNION ALL SELECT @p2, 'b'", 41, "a" }, out lvOut, out lvError));
            Assert.Equal("", lvError);
            Assert.Equal(new object[] { 42L, null, "a", "b" }, lvOut);

            // The misspelled keyword makes SQLite throw; the server catches it and returns 1 with
            // the message.
            Assert.Equal(1, Cliente.EjecutarSQL(new object[] { "SELEC 1" }, out lvOut, out lvError));
            Assert.Contains("syntax error", lvError);

            Expirar();
            Assert.Throws<COMException>(() => Cliente.EjecutarSQL(new object[] { "SELECT 1" }, out lvOut, out lvError));
            // After the timed-out call the next one succeeds with 0, so the client keeps working
            // after a timeout.
            Assert.Equal(0, Cliente.EjecutarSQL(new object[] { "SELECT 1" }, out lvOut, out lvError));
        }

        [Fact]
        public void Un_fallo_del_servidor_llega_como_COMException_con_su_mensaje()
        {
            Login();
            int lnRecs;
            object lvParams = "";
            // The fault text raised by the server for an unknown provider arrives unchanged as the
            // COMException message.
            COMException e = Assert.Throws<COMException>(() => Proveedor.AS_GetRecords("NoExiste", -1, out lnRecs, 0, "", ref lvParams, ref g_owner));
            Assert.Equal("El proveedor NoExiste no existe", e.Message);
        }

        [Fact]
        public void Una_conexion_perdida_se_recupera_con_el_login_anterior()
        {
            Login();
            Aplicar("Reconexion", "a");
            Reiniciar();
            int lnRecs;
            object lvParams = "";
            // After the restart the session is new, yet the call must succeed and read "a", so the
            // client has to reconnect and log in again with the earlier user.
            Assert.Equal("a", Proveedor.AS_GetRecords("Reconexion", -1, out lnRecs, 0, "", ref lvParams, ref g_owner));
        }

        [Fact]
        public void Una_conexion_perdida_tras_un_login_rechazado_da_COMException_con_su_texto()
        {
            object[] lvOut;
            string lvError;
            Assert.Equal(1, Login("", out lvOut, out lvError));
            Reiniciar();
            object lvError2;
            // With only a rejected login on record, the call after the restart fails with a
            // COMException carrying that login's error text.
            COMException e = Assert.Throws<COMException>(() => Cliente.EjecutarSQL(new object[] { "SELECT 1" }, out lvError2, out lvError));
            Assert.Equal("Falta el usuario", e.Message);
        }

        [Fact]
        public void Dispose_cierra_el_canal()
        {
            Login();
            g_rtran.Dispose();
            // Once disposed, any further call throws COMException.
            Assert.Throws<COMException>(() => Cliente.BuscarFechaServidor());
        }
    }
}
