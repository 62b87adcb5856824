// Stand-in: consola que publica el servidor de aplicaciones Kactus (KNmIcfamWCF) en este equipo.
using System;
using System.Threading;

namespace ServidorB
{
    class Program
    {
        static void Main(string[] args)
        {
            int puerto = args.Length > 0 ? int.Parse(args[0]) : 8090;
            KNmIcfamWCF.Abrir(puerto);
            Console.WriteLine("ServidorB escuchando en net.tcp://localhost:" + puerto + "/KNmIcfamWCF");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
