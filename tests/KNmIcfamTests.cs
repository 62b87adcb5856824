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
        public readonly int Puerto;
        private ServiceHost g_host;

        public ServidorFixture()
        {
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            g_host = KNmIcfamWCF.Abrir(Puerto);
        }

        // Corta todas las sesiones, como cuando el servidor de aplicaciones se reinicia
        public void Reinicia()
        {
            g_host.Abort();
            g_host = KNmIcfamWCF.Abrir(Puerto);
        }

        public void Dispose()
        {
            g_host.Abort();
        }
    }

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
            Assert.Equal(0, servidor.ProgramLogin(new object[] { "ADMIN" }, out datosSalida, out error));
            return servidor;
        }

        [Fact]
        public void ProgramLogin_DevuelveUsuarioOError()
        {
            KNmIcfam servidor = Conecta();
            object datosSalida;
            string error;

            Assert.Equal(1, servidor.ProgramLogin(new object[] { "" }, out datosSalida, out error));
            Assert.Equal("Usuario requerido", error);

            Assert.Equal(0, servidor.ProgramLogin(new object[] { "ADMIN" }, out datosSalida, out error));
            Assert.Equal(new object[] { "ADMIN" }, (object[])datosSalida);
            Assert.Equal("", error);
        }
    }
}
