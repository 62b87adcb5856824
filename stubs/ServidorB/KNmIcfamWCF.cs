// Stand-in: el servidor de aplicaciones Kactus ("ServidorB"), el otro extremo de IKNmIcfamWCF.
// Hace un trabajo sencillo, calculado de lo que recibe: una lista de filas de texto por proveedor.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KNmIcfamBD.ServiceReference;

namespace ServidorB
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmIcfamWCF : IKNmIcfamWCF
    {
        // Filas de cada proveedor, compartidas por todas las sesiones
        private static readonly Dictionary<string, List<string>> g_proveedores = new Dictionary<string, List<string>>();

        private string g_usuario;
        private string g_empresa;

        // Publica el servicio solo en este equipo (127.0.0.1, que los clientes alcanzan como localhost)
        public static ServiceHost Abrir(int pPuerto)
        {
            ServiceHost host = new ServiceHost(typeof(KNmIcfamWCF));
            host.AddServiceEndpoint(typeof(IKNmIcfamWCF), new NetTcpBinding(SecurityMode.Transport),
                "net.tcp://127.0.0.1:" + pPuerto + "/KNmIcfamWCF");
            host.Open();
            return host;
        }

        private static string Primero(object[] a_datos)
        {
            return a_datos != null && a_datos.Length > 0 ? Convert.ToString(a_datos[0]) : "";
        }

        private void ValidaSesion()
        {
            if (g_usuario == null)
                throw new FaultException("Sesión no iniciada");
        }

        private List<string> Filas(string pProveedor)
        {
            List<string> filas;
            if (!g_proveedores.TryGetValue(pProveedor, out filas))
                throw new FaultException("Proveedor desconocido: " + pProveedor);
            return filas;
        }

        private int Agrega(string pProveedor, string pFila)
        {
            lock (g_proveedores)
            {
                if (!g_proveedores.ContainsKey(pProveedor))
                    g_proveedores[pProveedor] = new List<string>();
                g_proveedores[pProveedor].Add(pFila);
                return g_proveedores[pProveedor].Count;
            }
        }

        // Filas que contienen cada filtro no vacío
        private List<string> Filtra(string pProveedor, object[] pFiltros)
        {
            lock (g_proveedores)
                return Filas(pProveedor).Where(fila => pFiltros.All(filtro =>
                    fila.Contains(Convert.ToString(filtro)))).ToList();
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            ValidaSesion();
            foreach (string fila in Convert.ToString(Delta).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                Agrega(ProviderName, fila);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            ValidaSesion();
            List<string> filas = Filtra(ProviderName, Params);
            if (Count >= 0)
                filas = filas.Take(Count).ToList();
            RecsOut = filas.Count;
            return string.Join("\n", filas);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            ValidaSesion();
            return string.Join("\n", Filtra(ProviderName, Data));
        }

        public object AS_GetProviderNames()
        {
            ValidaSesion();
            lock (g_proveedores)
                return string.Join("\n", g_proveedores.Keys.OrderBy(nombre => nombre));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            ValidaSesion();
            lock (g_proveedores)
                return Filas(ProviderName).Count;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            ValidaSesion();
            lock (g_proveedores)
                return Filas(ProviderName).FirstOrDefault(fila => fila.StartsWith(Convert.ToString(Row)));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            ValidaSesion();
            lock (g_proveedores)
                Filas(ProviderName).RemoveAll(fila => fila.Contains(CommandText));
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string usuario = Primero(pDataIN);
            if (usuario == "")
            {
                pDataOUT = new object[0];
                pStError = "Usuario requerido";
                return 1;
            }
            g_usuario = usuario;
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            ValidaSesion();
            pDataOUT = new object[] { g_usuario, g_empresa }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            ValidaSesion();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            ValidaSesion();
            Agrega("SALIDAS", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            ValidaSesion();
            pDataOUT = pArrPrograma.Select(programa => (object)(programa + ".exe " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            ValidaSesion();
            return Agrega("RMT", string.Join(",", pDataIN));
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            ValidaSesion();
            g_empresa = Primero(pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            ValidaSesion();
            string sentencia = Primero(pDataIN);
            if (sentencia == "")
            {
                pDataOUT = new object[0];
                pStError = "Sentencia vacía";
                return 1;
            }
            pDataOUT = new object[] { Agrega("SQL", sentencia) };
            pStError = "";
            return 0;
        }
    }
}
