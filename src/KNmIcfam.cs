/*
 * Exposes a remote service to COM clients by forwarding each call to a WCF channel. It converts
 * COM variant arguments (DBNull, boxed arrays) into the object arrays the channel expects, and
 * turns every failure into a COMException. Set_Appserver must run first, because it builds the
 * channel that every other method uses. ProgramLogin keeps its input so that, after a
 * communication failure or timeout, some methods can rebuild the channel, log in again and retry
 * the call once. Dispose ends the channel: it closes it normally, or aborts it if it has faulted.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Midas;

namespace KNmIcfamBD   {
    /// <summary>
    /// The fixed Guid gives COM registration a stable interface identity. Changing it, or the order
    /// of the members, breaks COM clients that were compiled against it.
    /// </summary>
    [ComVisible(true)]
    [Guid("88EFA941-7AD6-42F8-B899-7E3AB96B5BD4")]
    public interface IKNmIcfam
    {
        void Set_Appserver(string pServidor, string pServicio);
        /// <summary>
        /// Returns the server's result code. InicializaServer treats 1 as a failed login.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }

    /// <summary>
    /// AutoDual exposes the class to both early- and late-bound COM callers, and ProgId is the name
    /// they use to create it. Besides IKNmIcfam, its public AS_ methods are the members that can
    /// serve IAppServer.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("0CEA0263-E1F2-4E25-95A6-F96C4561E93F")]
    [ProgId("KNmIcfamBD.KNmIcfam")]
    public class KNmIcfam : IKNmIcfam , IAppServer, IDisposable
    {

        /// <summary>
        /// Stays null until Set_Appserver runs. A call made before then raises
        /// NullReferenceException inside the try, and the general catch wraps it with its type
        /// name.
        /// </summary>
        private ServiceReference.IKNmIcfamWCF com;
        /// <summary>
        /// Inactivity notice that several methods append to the exception type name when a timeout
        /// or communication error is not retried.
        /// </summary>
        private String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// COM creation by ProgId needs this parameterless constructor. The object stays unusable
        /// until Set_Appserver is called.
        /// </summary>
        public KNmIcfam()
        {

        }

        /// <summary>
        /// Rebuilds the channel and logs in again, using the server, service and login data saved
        /// by the last Set_Appserver and ProgramLogin calls.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_Servidor, g_Servicio);
            // Only a result of 1 throws. If the login hits a transport error, ProgramLogin returns
            // 0, so no exception is raised here and the caller goes on to retry on whatever
            // channel now exists.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        /// <summary>
        /// Passes the change packet to the server and gives back the server's result.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {       
            try
            {
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, which marshals to COM as a null
                // variant instead of an empty one.
                if (result == null) return DBNull.Value;
                else
                    return result;
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException)
            {
                // The retry runs inside the catch block, so if this second attempt fails, its
                // exception leaves the method without being wrapped in a COMException.
                InicializaServer();
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null) return DBNull.Value;
                else
                    return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null) return DBNull.Value;
                else
                    return result;
            }
            catch (Exception exFault)
            {
                // The message is the exception's full type name followed directly by its text,
                // with no separator between them.
                throw new COMException(exFault.GetType().FullName + exFault.Message);
            }          
        }

        /// <summary>
        /// Normalizes the COM arguments before the call. A null CommandText becomes "". A DBNull
        /// Params becomes "", and any value that is not an array is wrapped in a one-element array;
        /// for example, DBNull becomes { "" } and 5 becomes { 5 }.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {                                   
            if (CommandText == null)
                CommandText = "";
            if (Params is System.DBNull)
                Params = "";

            object[] ArrParams;
            if (Params is object[] && !(Params is System.DBNull))
                ArrParams = (object[])Params;
            else
            {
                ArrParams = new object[1];
                ArrParams[0] = Params;
            }

            try
            {
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ArrParams, ref OwnerData);
                // The caller's Params is always reset to "". Anything the server writes back into
                // ArrParams is not returned to COM.
                Params = "";
                return result;
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ArrParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ArrParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }          
        }

        /// <summary>
        /// Data is cast to object[] outside the try, so a value that is neither DBNull nor an array
        /// raises InvalidCastException to the caller without COMException wrapping.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] ArrParams;
            if (!(Data is System.DBNull))
                ArrParams = (object[])Data;
            else
            {
                // DBNull Data is sent as a one-element array holding "", so the channel never gets
                // a null array.
                ArrParams = new object[1];
                ArrParams[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, ArrParams);
            } 
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException)
            {
                // Only communication errors are retried here. A timeout goes straight to the COM
                // caller with the inactivity notice.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, ArrParams);
            }
            catch (TimeoutException Exc)
            {
                // The message is the type name joined directly to the notice, for example
                // "System.TimeoutException" followed by the Spanish text.
                throw new COMException(Exc.GetType().FullName + Message);
            }
            catch (Exception exc) 
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Asks the server for its provider names. The same one-retry rule applies: communication
        /// errors only.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException exFault)
            {
                throw new COMException(exFault.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException Exc)
            {
                throw new COMException(Exc.GetType().FullName + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Forwards the parameter request and passes OwnerData in both directions.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException faultExc)
            {
                throw new COMException(faultExc.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException Exc)
            {
                throw new COMException(Exc.GetType().FullName + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Forwards the row request unchanged. Row is not converted into an array here.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException exFault)
            {
                throw new COMException(exFault.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException Exc)
            {
                throw new COMException(Exc.GetType().FullName + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Makes no reconnect attempt: every failure, communication errors included, is reported as
        /// a COMException.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);                   
            }
            catch (FaultException exFault)
            {
                throw new COMException(exFault.Message);
            }
            catch (CommunicationException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (TimeoutException Exc)
            {
                throw new COMException(Exc.GetType().FullName + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }                    
        }

        /// <summary>
        /// Login input, output and error text kept by ProgramLogin and InicializaServer so a later
        /// reconnect can replay the login.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private String g_Txterror;

        /// <summary>
        /// Endpoint values kept by Set_Appserver for InicializaServer.
        /// </summary>
        private String g_Servidor;
        private String g_Servicio;

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the cast, so even a call that then fails to cast
                // leaves it in place for the next reconnect.
                g_data_in = p_data_in;

                object[] a_data_in = (object[])p_data_in;
                object[] a_data_out;

                // The server's return value is passed through unchanged, and the caller reads the
                // error text from p_txtError.
                int valor = com.ProgramLogin(a_data_in, out a_data_out, out p_txtError);
                p_data_out = a_data_out;

                return valor;
            }
            catch (FaultException exFault)
            {
                throw new COMException(exFault.Message);
            }
            catch (CommunicationException e)
            {
                // A transport failure does not throw. It returns 0 with p_data_out set to 0 and
                // the exception text as the error, which the 1 check in InicializaServer does not
                // treat as a failure.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (TimeoutException e)
            {

                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (Exception exc)
            {
                throw new COMException(exc.Message);
            }
        }

        /// <summary>
        /// A DBNull input is sent as { "" }, and any other value must be an object[]. Transport
        /// failures are never retried; they become COMExceptions carrying the inactivity notice.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {

            object[] a_GDataIn;
            if (pDataIN is System.DBNull)
            {
                a_GDataIn = new object[1];
                a_GDataIn[0] = "";
            }
            else
                a_GDataIn = (object[])pDataIN;

            try
            {
                object[] a_GDataOut;
                int valor = com.Generic(a_GDataIn, out a_GDataOut);
                pDataOUT = a_GDataOut;
                return valor;
            }
            catch (FaultException exFault)
            {
                throw new COMException(exFault.Message);
            }
            catch (CommunicationException Error_Comm)
            {
                throw new COMException(Error_Comm.GetType().FullName + Message);
            }
            catch (TimeoutException Error_Inact)
            {
                throw new COMException(Error_Inact.GetType().FullName + Message);
            }
            catch (Exception Error_Gen)
            {
                throw new COMException(Error_Gen.GetType().FullName + Error_Gen.Message);
            }

        }

        /// <summary>
        /// Gets the server's current date and time. None of its failures are retried, and each
        /// message is the type name, two spaces, and then the text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (CommunicationException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        /// <summary>
        /// Sends the program code to the server. It uses the same no-retry error mapping as
        /// BuscarFechaServidor.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (CommunicationException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }

        }

        /// <summary>
        /// pArrPrograma must be an object[]; any other value fails the cast and is reported as
        /// InvalidCastException by the general catch.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {

                object[] a_data_in = (object[])pArrPrograma;
                object[] a_data_out;

                com.BuscarPathProgramaArreglo(a_data_in, pStParams, pStTipUsua, pStCodUsua, out a_data_out);
                pDataOUT = a_data_out;
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (CommunicationException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }

        }

        /// <summary>
        /// Returns the server's result code. The input must be an object[], and failures are never
        /// retried.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] a_data_in = (object[])pDataIN;

                return com.GenerarRMT(a_data_in);
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (CommunicationException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        /// <summary>
        /// Sends the data unchanged apart from the cast to object[]. Failures are never retried.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] a_GDataIn = (object[])pDataIN;
                com.AsignaEmpresa(a_GDataIn);

            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (CommunicationException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }

        }

        /// <summary>
        /// Like AS_ApplyUpdates, it retries once after a communication error or timeout by logging
        /// in again and repeating the call, and a failure on that retry leaves the method without
        /// being wrapped.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] a_GDataIn = (object[])pDataIN;
                object[] a_GDataOut;
                int valor = com.EjecutarSQL(a_GDataIn, out a_GDataOut, out pStError);
                pDataOUT = a_GDataOut;
                return valor;
            }
            catch (FaultException exFault)
            {
                throw new COMException(exFault.Message);
            }

            catch (CommunicationException)
            {
                InicializaServer();
                // The input is cast again because the variables from the try block are out of
                // scope here.
                object[] a_GDataIn = (object[])pDataIN;
                object[] a_GDataOut;
                int valor = com.EjecutarSQL(a_GDataIn, out a_GDataOut, out pStError);
                pDataOUT = a_GDataOut;
                return valor;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] a_GDataIn = (object[])pDataIN;
                object[] a_GDataOut;
                int valor = com.EjecutarSQL(a_GDataIn, out a_GDataOut, out pStError);
                pDataOUT = a_GDataOut;
                return valor;
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        /// <summary>
        /// Saves the endpoint for later reconnects and replaces the current channel. Any earlier
        /// channel is not closed here.
        /// </summary>
        public void Set_Appserver(String pServidor, String pServicio)
        {
            g_Servidor = pServidor;
            g_Servicio = pServicio;

            com = new KactusDiscovery.ServiceWrapper<ServiceReference.IKNmIcfamWCF>(pServidor, pServicio).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
         }

        /// <summary>
        /// Close on a faulted WCF channel throws, so a faulted channel is aborted instead. When com
        /// was never created, nothing is done.
        /// </summary>
        public void Dispose()
        {
            // Cleanup
            if (com != null)
            {
                IClientChannel channel = (IClientChannel)com;
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    channel.Close();
                }
            }
        }
    }
}
