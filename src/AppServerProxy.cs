/*
 * Exposes a WCF app-server service to COM clients: each public method forwards its arguments over
 * one session channel and turns WCF failures into COMException. Set_Appserver must run first,
 * since it stores the server and service names and builds the channel every call uses, and
 * ProgramLogin should follow because its input is kept for reconnection. AS_ApplyUpdates,
 * AS_GetRecords and EjecutarSQL, and on communication errors also AS_DataRequest,
 * AS_GetProviderNames, AS_GetParams and AS_RowRequest, rebuild the channel through
 * InicializaServer and repeat the call once. Other calls throw at once, except ProgramLogin, which
 * returns 1 with the message.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Midas;
using KactusDiscovery;

namespace KactusAppServerClient
{
    /// <summary>
    /// Registered for COM with a fixed class Guid and ProgId; AutoDual makes the runtime generate a
    /// dual class interface over the public members, so COM callers can bind early or late.
    /// </summary>
    [ComVisible(true), Guid("D140A791-C3CF-4A55-88F7-53E077564C40"),
    ProgId("KNmNovtuBD.KNmNovtu")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class AppServerProxy : IAppServerProxy, IAppServer, IDisposable
    {
        /// <summary>
        /// Client channel to the service, null until Set_Appserver runs; every forwarded call and
        /// Dispose go through it, and InicializaServer replaces it.
        /// </summary>
        private KactusAppServerClient.ServiceReference.IAppServerService com;

        /// <summary>
        /// Input of the last ProgramLogin call, stored so InicializaServer can replay the same
        /// login on a new channel.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Receives the output array of the login replayed by InicializaServer.
        /// </summary>
        object g_data_out;
        /// <summary>
        /// Error text from the replayed login, used as the COMException message when that login
        /// returns 1.
        /// </summary>
        string g_Txterror;
        /// <summary>
        /// Server and service passed to the last Set_Appserver call, reused whenever the channel is
        /// rebuilt.
        /// </summary>
        string g_servidor;
        string g_servicio;

        /// <summary>
        /// User-facing text, in Spanish, saying the inactivity time was exceeded and asking the
        /// user to log in again; appended to the exception type name for timeouts and, in several
        /// methods, communication failures.
        /// </summary>
        private string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        public AppServerProxy()
        {
        }

        /// <summary>
        /// Rebuilds the channel and logs in again with the stored input. The contract requires a
        /// session, so the new channel starts a fresh one and the login is replayed before the
        /// failed call is repeated. A return of 1, which includes ProgramLogin's own communication
        /// failure or timeout, ends in a COMException carrying the error text; any other value
        /// counts as success.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_servicio);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Stores the endpoint names before building the channel so a later reconnect targets the
        /// same server and service.
        /// </summary>
        public void Set_Appserver(string pStServidor, string pStServicio)
        {
            g_servidor = pStServidor;
            g_servicio = pStServicio;
            com = new ServiceWrapper<KactusAppServerClient.ServiceReference.IAppServerService>(pStServidor, pStServicio).Channel;
        }

        #region IAppServer Members

        /// <summary>
        /// Sends a delta of changes to the named provider. On a communication error or timeout the
        /// channel is rebuilt and the call repeated once; an exception from that second attempt or
        /// from the re-login leaves the catch block as is, since sibling catch clauses do not
        /// handle exceptions thrown inside a catch.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result goes back as DBNull.Value, which COM interop marshals as a Null
                // variant rather than an Empty one.
                if (obj == null)
                {
                    return DBNull.Value;
                }
                return obj;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                // FaultException derives from CommunicationException, so it must be caught first:
                // a fault raised by the service is passed on as its message and not treated as a
                // lost connection to retry.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                object obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (obj == null)
                {
                    return DBNull.Value;
                }
                return obj;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object obj =  com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (obj == null)
                {
                    return DBNull.Value;
                }
                return obj;
            }
            catch (System.Exception ex)
            {
                // Any other failure becomes a COMException whose message is the full type name
                // directly followed by the message, with no separator between them.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Fetches records from the named provider. The service takes Params as object[], so the
        /// COM argument is normalized before sending.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {

            if (CommandText == null)
            {
                CommandText = "";
            }
            // A DBNull Params becomes "", which the next step wraps as the one-element array { ""
            // }.
            if (Params is System.DBNull)
            {
                Params = "";
            }
            object[] arrParams;
            // An array is sent unchanged; any other value, such as 5, is wrapped so arrParams = {
            // 5 }.
            if ((Params is object[]) && !(Params is System.DBNull))
            {

                arrParams = (object[])(Params);
            }
            else
            {
                arrParams = new object[1];
                arrParams[0] = Params;
            }

            try
            {
                object obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                // Params is reset to "" after each successful call, so the caller's ref argument
                // does not receive the array the service sent back in arrParams.
                Params = "";
                return obj;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Communication errors and timeouts alike trigger one reconnect and one repeat
                // with the same normalized arguments.
                InicializaServer();
                object obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return obj;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return obj;
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Sends a data request to the named provider. The cast runs before the try, so a
        /// non-DBNull Data that is not an object[] raises InvalidCastException to the caller rather
        /// than a COMException; DBNull is sent as { "" }.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] arrData;
            if (!(Data is System.DBNull))
            {
                arrData = (object[])Data;
            }
            else
            {
                arrData = new object[1];
                arrData[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, arrData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Only communication errors are retried here; a timeout is reported as
                // System.TimeoutException followed directly by the inactivity text.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, arrData);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Lists the provider names, with the same error mapping as AS_DataRequest: one reconnect
        /// on communication errors, none on timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Gets a provider's parameters, passing OwnerData through by reference; retried once only
        /// after a communication error.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {

                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Requests a row from the provider by request type; failure handling matches AS_GetParams.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Runs a command with no retry at all: even a communication error becomes a COMException
        /// with the original message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion

        #region Metodos Utilitarios
        /// <summary>
        /// Logs in on the current channel. The input is stored before the cast so InicializaServer
        /// can replay it; a non-array input fails the cast and surfaces as a COMException. Unlike
        /// the other methods, a communication error or timeout does not throw: p_data_out is set to
        /// 0, p_txtError to the message, and 1 is returned, the value InicializaServer treats as a
        /// failed login.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {

                g_data_in = p_data_in;

                object[] arrData = (object[])(p_data_in);
                object[] arrOut;

                int intRetorno = com.ProgramLogin(arrData, out arrOut, out p_txtError);
                p_data_out = arrOut;

                return intRetorno;
            }

            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (System.Exception ex)
            {

                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }

        /// <summary>
        /// Sends a generic request; DBNull input is sent as { "" }, and as in AS_DataRequest the
        /// cast runs before the try. Communication errors and timeouts are both reported with the
        /// inactivity text and never retried.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] arrData;
            if (pDataIN is System.DBNull)
            {
                arrData = new object[1];
                arrData[0] = "";
            }
            else
            {
                arrData = (object[])(pDataIN);
            }


            try
            {
                object[] arrOut;
                int intRetorno = com.Generic(arrData, out arrOut);
                pDataOUT = arrOut;
                return intRetorno;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        //BuscarFechaServidor
        public DateTime BuscarFechaServidor()
        {
            // Returns the server's date and time. This method and the four after it separate the
            // exception type name from the message with two spaces and never retry.
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        //ActualizarSalidas
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // Passes the program code straight through to the service; nothing is returned.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        //BuscarPathProgramaArreglo
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The program array is cast inside the try, so a non-array argument becomes a
                // COMException in the two-space format.
                object[] arrArrPrograma = (object[])(pArrPrograma);

                object[] arrOut;
                com.BuscarPathProgramaArreglo(arrArrPrograma, pStParams, pStTipUsua, pStCodUsua, out arrOut);
                pDataOUT = arrOut;

            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        //GenerarRMT
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // A non-array pDataIN likewise ends as a COMException; the service's integer
                // result is returned unchanged.
                object[] arrData = (object[])(pDataIN);
                return com.GenerarRMT(arrData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        //AsignaEmpresa
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] arrData = (object[])(pDataIN);
                com.AsignaEmpresa(arrData);

            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        //Metodos de DATOS
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            // Runs SQL through the service and returns its code, output array and error text.
            // Communication errors and timeouts trigger one reconnect and one repeat.
            try
            {
                object[] arrData = (object[])(pDataIN);
                object[] arrOut;

                int intRetorno = com.EjecutarSQL(arrData, out arrOut, out pStError);
                pDataOUT = arrOut;

                return intRetorno;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // The array is cast again because variables declared in the try block are out of
                // scope in the catch.
                object[] arrData = (object[])(pDataIN);
                object[] arrOut;

                int intRetorno = com.EjecutarSQL(arrData, out arrOut, out pStError);
                pDataOUT = arrOut;

                return intRetorno;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] arrData = (object[])(pDataIN);
                object[] arrOut;

                int intRetorno = com.EjecutarSQL(arrData, out arrOut, out pStError);
                pDataOUT = arrOut;

                return intRetorno;
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #endregion

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public void Dispose()
        {
            // Nothing to release if Set_Appserver never ran.
            if (com != null)
            {
                // A faulted channel is aborted because Close on a faulted WCF channel throws;
                // otherwise Close ends the session gracefully.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }
    }
}
