using System;
using System.ServiceModel;

namespace KactusDiscovery
{
    // Abre el canal WCF (net.tcp, con sesión, cifrado y autenticado con credenciales de Windows)
    // hacia un servicio del servidor de aplicaciones Kactus.
    public class ServiceWrapper<T>
    {
        // pServidor: "host:puerto"; pServicio: nombre del servicio publicado en ese servidor
        public ServiceWrapper(String pServidor, String pServicio)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.Transport),
                new EndpointAddress("net.tcp://" + pServidor + "/" + pServicio));
            Channel = factory.CreateChannel();
        }

        public T Channel { get; private set; }
    }
}
