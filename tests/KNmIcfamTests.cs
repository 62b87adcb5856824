/*
 * xUnit tests that drive the KNmIcfam client against a KNmIcfamWCF host from ServidorB, opened
 * once for the whole collection on a free loopback port. Each test builds its own client through
 * Conecta, or through Ingresa when the call needs a session, because the host's ValidaSesion
 * faults on any call made before ProgramLogin. Rows live in a static dictionary that all sessions
 * and tests share. So each test writes to its own provider name, or compares against counts read
 * back from the server rather than fixed numbers. Reinicia aborts and reopens the host so tests
 * can see how the client behaves once its session is gone.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmIcfamBD;
using ServidorB;
using Xunit;

namespace KNmIcfamBD.Tests
{
    // Publica el stand-in del servidor Kactus en este equipo, en un puerto libre
    public class ServidorFixture : IDisposable
    {
        /// <summary>
        /// Chosen once in the constructor and kept by Reinicia, so clients built before a restart
        /// still point at the same address.
        /// </summary>
        public readonly int Puerto;
        private ServiceHost g_host;

        public ServidorFixture()
        {
            // Port 0 lets the operating system pick a free port. The listener is stopped before
            // Abrir so that the host can bind that port.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            g_host = KNmIcfamWCF.Abrir(Puerto);
        }

        // Corta todas las sesiones, como cuando el servidor de aplicaciones se reinicia
        public void Reinicia()
        {
            // Abort drops open sessions at once. The new host gives each new session an instance
            // whose user is null, while the static rows survive.
            g_host.Abort();
            g_host = KNmIcfamWCF.Abrir(Puerto);
        }

        public void Dispose()
        {
            g_host.Abort();
        }
    }

    /// <summary>
    /// xUnit builds one ServidorFixture for every class in the "Servidor" collection and does not
    /// run tests of the same collection in parallel.
    /// </summary>
    [CollectionDefinition("Servidor")]
    public class ServidorCollection : ICollectionFixture<ServidorFixture>
    {
    }

    [Collection("Servidor")]
    public class KNmIcfamTests
    {
        private readonly ServidorFixture g_servidor;

        public KNmIcfamTests(ServidorFixture pServidor)
        {
            g_servidor = pServidor;
        }

        /// <summary>
        /// Builds a client without logging in. The service name must match the endpoint path that
        /// Abrir publishes.
        /// </summary>
        private KNmIcfam Conecta()
        {
            KNmIcfam servidor = new KNmIcfam();
            servidor.Set_Appserver("localhost:" + g_servidor.Puerto, "KNmIcfamWCF");
            return servidor;
        }

        private KNmIcfam Ingresa()
        {
            KNmIcfam servidor = Conecta();
            object datosSalida;
            string error;
            // Asserting here makes a failed login show up as the cause, instead of a later session
            // fault.
            Assert.Equal(0, servidor.ProgramLogin(new object[] { "ADMIN" }, out datosSalida, out error));
            return servidor;
        }

        [Fact]
        public void ProgramLogin_DevuelveUsuarioOError()
        {
            KNmIcfam servidor = Conecta();
            object datosSalida;
            string error;

            // The host's Primero turns the empty first element into "", so login returns 1 and
            // leaves the session without a user.
            Assert.Equal(1, servidor.ProgramLogin(new object[] { "" }, out datosSalida, out error));
            Assert.Equal("Usuario requerido", error);

            Assert.Equal(0, servidor.ProgramLogin(new object[] { "ADMIN" }, out datosSalida, out error));
            Assert.Equal(new object[] { "ADMIN" }, (object[])datosSalida);
            Assert.Equal("", error);
        }

        [Fact]
        public void AS_ApplyUpdates_Y_AS_GetRecords_DevuelvenLasFilas()
        {
            KNmIcfam servidor = Ingresa();
            int errores, registros;
            object ownerData = null;

            // The host splits on '\r' and '\n' and drops empty entries, so the trailing newline
            // adds no row: three rows in all.
            Assert.Equal(DBNull.Value, servidor.AS_ApplyUpdates("dspRegistros", "E001 Ana\nE002 Luis\nE003 Ana Luisa\n", 0, out errores, ref ownerData));
            Assert.Equal(0, errores);

            // With no filters, the host's All() is true for every row, and Count -1 skips Take, so
            // all three rows come back. The test also expects parametros to be set to ""
            // afterwards.
            object parametros = DBNull.Value;
            Assert.Equal("E001 Ana\nE002 Luis\nE003 Ana Luisa", servidor.AS_GetRecords("dspRegistros", -1, out registros, 0, null, ref parametros, ref ownerData));
            Assert.Equal(3, registros);
            Assert.Equal("", parametros);

            // Rows containing "Luis" are E002 Luis and E003 Ana Luisa. Count 1 keeps only the
            // first of them, so registros is 1.
            parametros = "Luis";
            Assert.Equal("E002 Luis", servidor.AS_GetRecords("dspRegistros", 1, out registros, 0, "", ref parametros, ref ownerData));
            Assert.Equal(1, registros);

            // Every filter must be contained in the row. E001 lacks "Luisa" and E002 lacks "Ana",
            // which leaves only E003.
            parametros = new object[] { "Ana", "Luisa" };
            Assert.Equal("E003 Ana Luisa", servidor.AS_GetRecords("dspRegistros", -1, out registros, 0, "", ref parametros, ref ownerData));
            Assert.Equal("", parametros);
        }

        [Fact]
        public void LlamadasAlProveedor()
        {
            KNmIcfam servidor = Ingresa();
            int errores;
            object ownerData = null;
            servidor.AS_ApplyUpdates("dspProveedor", "P001 Uno\nP002 Dos\n", 0, out errores, ref ownerData);

            // Contains rather than Equal, since other tests add their own providers to the shared
            // list.
            Assert.Contains("dspProveedor", ((string)servidor.AS_GetProviderNames()).Split('\n'));
            // The host answers AS_GetParams with the provider's row count.
            Assert.Equal(2, servidor.AS_GetParams("dspProveedor", ref ownerData));
            // The host returns the first row that starts with the given text.
            Assert.Equal("P002 Dos", servidor.AS_RowRequest("dspProveedor", "P002", 0, ref ownerData));
            Assert.Equal("P001 Uno\nP002 Dos", servidor.AS_DataRequest("dspProveedor", DBNull.Value));
            Assert.Equal("P001 Uno", servidor.AS_DataRequest("dspProveedor", new object[] { "Uno" }));

            object parametros = null;
            // The host removes every row containing the command text, which here is only P001.
            servidor.AS_Execute("dspProveedor", "P001", ref parametros, ref ownerData);
            Assert.Equal("P002 Dos", servidor.AS_DataRequest("dspProveedor", DBNull.Value));
        }

        [Fact]
        public void Generic_DevuelveUsuarioYEmpresa()
        {
            KNmIcfam servidor = Ingresa();
            servidor.AsignaEmpresa(new object[] { "EMP01" });

            object datosSalida;
            // The host returns pDataIN.Length and prefixes user and company. The asserted 1 and
            // trailing "" mean DBNull.Value reaches it as a one-element array holding "".
            Assert.Equal(1, servidor.Generic(DBNull.Value, out datosSalida));
            Assert.Equal(new object[] { "ADMIN", "EMP01", "" }, (object[])datosSalida);
        }

        [Fact]
        public void LlamadasPropiasDeKactus()
        {
            KNmIcfam servidor = Ingresa();
            // The host returns DateTime.Now on the same machine, so a one-minute window either
            // side is enough.
            Assert.InRange(servidor.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));

            servidor.ActualizarSalidas("NMPRUEBA");
            object ownerData = null;
            Assert.Equal("NMPRUEBA", servidor.AS_RowRequest("SALIDAS", "NMPRUEBA", 0, ref ownerData));

            object rutas;
            // The host builds each entry as program + ".exe " + parameters.
            servidor.BuscarPathProgramaArreglo(new object[] { "NmNomina", "NmLiquida" }, "/p", "A", "ADMIN", out rutas);
            Assert.Equal(new object[] { "NmNomina.exe /p", "NmLiquida.exe /p" }, (object[])rutas);

            // GenerarRMT returns the RMT row count after adding "2026,12". Comparing it with
            // AS_GetParams avoids a fixed count.
            int filasRMT = servidor.GenerarRMT(new object[] { "2026", "12" });
            Assert.Equal(filasRMT, servidor.AS_GetParams("RMT", ref ownerData));
            Assert.Equal("2026,12", servidor.AS_DataRequest("RMT", new object[] { "2026,12" }));
        }

        [Fact]
        public void EjecutarSQL_DevuelveFilasOError()
        {
            KNmIcfam servidor = Ingresa();
            object datosSalida;
            string error;

            Assert.Equal(0, servidor.EjecutarSQL(new object[] { "UPDATE NM_EMPLE SET X = 1" }, out datosSalida, out error));
            Assert.Equal("", error);
            object ownerData = null;
            // pDataOUT[0] is the SQL provider's row count right after this statement was added.
            Assert.Equal(servidor.AS_GetParams("SQL", ref ownerData), ((object[])datosSalida)[0]);

            Assert.Equal(1, servidor.EjecutarSQL(new object[] { "" }, out datosSalida, out error));
            Assert.Equal("Sentencia vacía", error);
            Assert.Empty((object[])datosSalida);
        }

        [Fact]
        public void FallaDelServidor_LlegaComoCOMException()
        {
            KNmIcfam servidor = Ingresa();
            object ownerData = null;
            // The host's FaultException is expected to surface as a COMException carrying the same
            // message.
            COMException error = Assert.Throws<COMException>(() => servidor.AS_GetParams("dspNoExiste", ref ownerData));
            Assert.Equal("Proveedor desconocido: dspNoExiste", error.Message);
        }

        [Fact]
        public void SesionCaducada_IngresaDeNuevoOAvisa()
        {
            KNmIcfam servidor = Ingresa();
            int errores, registros;
            object ownerData = null;
            servidor.AS_ApplyUpdates("dspCaducada", "C001\n", 0, out errores, ref ownerData);

            // The call after this first restart is expected to succeed. C001 is still there
            // because the host's rows are static and outlive the aborted ServiceHost.
            g_servidor.Reinicia();
            object parametros = DBNull.Value;
            Assert.Equal("C001", servidor.AS_GetRecords("dspCaducada", -1, out registros, 0, "", ref parametros, ref ownerData));

            // After a second restart, the test expects a COMException whose message ends with the
            // inactivity notice.
            g_servidor.Reinicia();
            object datosSalida;
            COMException error = Assert.Throws<COMException>(() => servidor.Generic(DBNull.Value, out datosSalida));
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", error.Message);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            KNmIcfam servidor = Ingresa();
            // After Dispose, any further call is expected to fail as a COMException.
            servidor.Dispose();
            Assert.Throws<COMException>(() => servidor.BuscarFechaServidor());
        }
    }
}
