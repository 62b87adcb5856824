// Hace la parte del cliente Delphi MIDAS: conecta, ingresa, aplica filas, las lee y pide la fecha.
// Uso: Ejemplo.exe servidor servicio usuario proveedor < filas
using System;
using KNmIcfamBD;

namespace Ejemplo
{
    class Program
    {
        static int Main(string[] args)
        {
            KNmIcfam servidor = new KNmIcfam();
            servidor.Set_Appserver(args[0], args[1]);

            object datosSalida;
            string error;
            // Only a result of 1 stops here. A channel failure returns 0 with its message in
            // error, so it surfaces on the next call.
            if (servidor.ProgramLogin(new object[] { args[2] }, out datosSalida, out error) == 1)
            {
                Console.WriteLine(error);
                return 1;
            }

            int errores;
            object ownerData = null;
            servidor.AS_ApplyUpdates(args[3], Console.In.ReadToEnd(), 0, out errores, ref ownerData);

            int registros;
            // DBNull means no filter, and a count of -1 asks for every record.
            object parametros = DBNull.Value;
            Console.WriteLine(servidor.AS_GetRecords(args[3], -1, out registros, 0, "", ref parametros, ref ownerData));
            Console.WriteLine(registros);

            Console.WriteLine(servidor.BuscarFechaServidor());
            servidor.Dispose();
            return 0;
        }
    }
}
