/*
 * Exposes a session-based WCF service to COM clients as one creatable object, forwarding each call
 * to the channel held in com. Set_Appserver must run first to build that channel. ProgramLogin
 * then records its input so that InicializaServer can rebuild the channel and replay the login
 * after a lost connection. Arguments that arrive as DBNull or single values are turned into the
 * object arrays the contract expects. Errors raised inside the try blocks come back as
 * COMException, and methods recover differently: some retry once after reconnecting, some
 * reconnect and still fail, and the rest only report.
 */
using System;
using System.Runtime.InteropServices;
using Kactus.ComBridge.ServiceReference;

namespace Kactus.ComBridge
{
    /// <summary>
    /// The fixed Guid and ProgId are what registered COM clients use to find this class, so
    /// changing them breaks existing registrations. AutoDual publishes the public members directly
    /// as a dual interface.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("AE7B6002-61B2-42CA-8D16-A92AC6AD860B")]
    [ProgId("KNmMgpnoBD.KNmMgpno")]
    public class AppServerComBridge : IAppServerComBridge, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Appended to the exception type name when a call fails from a lost connection or timeout.
        /// With no separator, the result reads as "System.TimeoutException" immediately followed by
        /// this text; the later methods insert two spaces between them.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Created only by Set_Appserver and cast to IClientChannel to abort or close it, so it
        /// must be a real channel proxy. Until Set_Appserver runs it is null, and every forwarding
        /// call fails inside its try block.
        /// </summary>
        private IAppServerWcf com;
        /// <summary>
        /// g_data_in holds the input of the most recent ProgramLogin so a reconnect can log in with
        /// it again. g_data_out only receives the replayed login's output.
        /// </summary>
        private object g_data_in, g_data_out;
        private string g_Txterror;
        /// <summary>
        /// g_valueA and g_valueB keep the last arguments to Set_Appserver so a reconnect rebuilds
        /// the channel with the same values.
        /// </summary>
        private string g_valueA;
        private string g_valueB;

        /// <summary>
        /// COM activation through the ProgId needs a public parameterless constructor. No channel
        /// exists until Set_Appserver is called.
        /// </summary>
        public AppServerComBridge()
        {
        }

        /// <summary>
        /// Rebuilds the channel from the stored values and repeats the last login. It runs inside
        /// the catch blocks of the methods that recover, so anything it throws replaces the
        /// original exception.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            // A login result of 1 means failure. ProgramLogin also returns 1 for a lost connection
            // or timeout, so both cases surface here as a COMException carrying the returned error
            // text.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// The values are stored before the new channel is built, so a later reconnect uses them
        /// even if this call is the one being repeated.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            // Each call creates a new channel; the previous one is aborted to free its connection.
            if (com != null)
                ((System.ServiceModel.IClientChannel)com).Abort();
            com = new KactusDiscovery.ServiceWrapper<IAppServerWcf>(valueA, valueB).Channel;
        }

        #region Interfaz ASappserver
        /// <summary>
        /// After a lost connection or timeout it reconnects and logs in again, but does not send the
        /// delta again, since the server may already have applied it; the client gets the failure.
        /// An exception thrown by the reconnect is not caught here and reaches the client unwrapped.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object vRes;
            try
            {
                vRes = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // COM interop marshals null as an empty variant, so the code returns DBNull.Value
                // to give the client a Null variant instead.
                if (vRes == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return vRes;
                }
            }
            catch (System.ServiceModel.FaultException ex)
            {
                // Faults raised by the service itself pass through with their message only.
                // FaultException derives from CommunicationException, so this catch must stay
                // above that one or the compiler rejects the order.
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // The session is re-established so the client's next call works, but this call
                // still fails with the inactivity text.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null command text becomes an empty string before it is sent.
            if (CommandText == null)
            {
                CommandText = "";
            }
            // DBNull is turned into an empty string, which the next step wraps, giving { "" }.
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] argo;
            // The contract takes object[]. An array passes through unchanged, and any other value
            // is wrapped: Params = 5 becomes { 5 }.
            if (Params is object[])
            {
                argo = (object[])Params;
            }
            else
            {
                argo = new object[1];
                argo[0] = Params;
            }

            object vRes;
            try
            {
                vRes = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref argo, ref OwnerData);
                // The caller's Params is reset to "" after a successful call, so whatever the
                // server wrote back into argo is not returned to the client.
                Params = "";
                return vRes;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // The request is sent once more on the fresh session. If this retry fails, its
                // exception leaves the catch block unwrapped rather than as a COMException.
                InicializaServer();
                vRes = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref argo, ref OwnerData);
                Params = "";
                return vRes;
            }
            catch (TimeoutException)
            {
                // Unlike most other methods, a timeout here also reconnects and retries once.
                InicializaServer();
                vRes = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref argo, ref OwnerData);
                Params = "";
                return vRes;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] argo;

            // This cast runs outside the try block, so a non-DBNull Data that is not object[]
            // raises an unwrapped InvalidCastException. DBNull becomes { "" }.
            if (!(Data is DBNull))
            {
                argo = (object[])Data;
            }
            else
            {
                argo = new object[1];
                argo[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, argo);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // A lost connection triggers a reconnect and one retry, while a timeout is only
                // reported with no reconnect.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, argo);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Same recovery as AS_DataRequest: a reconnect and one retry on a lost connection,
                // none on a timeout.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Retried once on a fresh session. OwnerData is passed by ref again, holding
                // whatever it held when the first attempt failed.
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnects and retries once; a failure on the retry propagates unwrapped.
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // AS_Execute never reconnects. A lost connection returns only the channel's
                // message, without the type name or inactivity text.
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion


        #region Metodos agregados a v1.1.0.4
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the cast, so even a login that fails here becomes the
                // data InicializaServer replays later.
                g_data_in = p_data_in;

                object[] argo1 = (object[])p_data_in;
                object[] argo2;

                // The returned integer is passed to the client unchanged. InicializaServer treats
                // only 1 as failure.
                int iResult = com.ProgramLogin(argo1, out argo2, out p_txtError);
                p_data_out = argo2;

                return iResult;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Connection problems are reported through the return value rather than thrown: 1,
                // the channel's message, and a boxed 0 in place of the output array.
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
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] argo1;
            // DBNull input becomes a one-element array { "" }, matching AS_DataRequest.
            if (pDataIN is DBNull)
            {
                argo1 = new object[1];
                argo1[0] = "";
            }
            else
            {
                // This cast runs outside the try block, so a non-array input raises an unwrapped
                // InvalidCastException.
                argo1 = (object[])pDataIN;
            }

            try
            {
                object[] argo2;
                int vRes = com.Generic(argo1, out argo2);
                pDataOUT = argo2;
                return vRes;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Generic and the methods after it, apart from EjecutarSQL, do not reconnect. The
                // client has to call Set_Appserver and ProgramLogin again itself.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // From here on, two spaces separate the exception type name from the text.
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                //Parametros de entrada
                object[] argo1 = (object[])pArrPrograma;
                //Parametros de salida
                object[] argo2;

                //Lanza el metodo para obtener la lista de programa
                com.BuscarPathProgramaArreglo(argo1, pStParams, pStTipUsua, pStCodUsua, out argo2);
                // The output is passed to the client only when the call succeeds. On any failure a
                // COMException is thrown instead.
                pDataOUT = argo2;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                //Parametros de entrada
                object[] argo1 = (object[])pDataIN;

                // The integer result of the service is returned unchanged.
                return com.GenerarRMT(argo1);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                //Parametros de entrada
                object[] argo1 = (object[])pDataIN;

                // The cast is inside the try block, so a non-array input comes back as a
                // COMException naming InvalidCastException.
                com.AsignaEmpresa(argo1);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// After a lost connection or timeout it reconnects and logs in again, but does not run the
        /// statement again, since the server may already have run it. A failure on the reconnect is
        /// not wrapped.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            //Variable que obtiene el resultado
            //Parametros de entrada
            object[] argo1, argo2;
            int vRes;
            try
            {
                // The cast sits inside the try block, so a wrong input type is wrapped with its
                // type name and never triggers a reconnect.
                argo1 = (object[])pDataIN;
                vRes = com.EjecutarSQL(argo1, out argo2, out pStError);
                //Obtiene los datos de salida
                pDataOUT = argo2;
                return vRes;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Re-establishes the session for later calls; the statement is not repeated and
                // the client still receives an error.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        #endregion


        #region Metodos manejo de transaccion

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Releases the current channel. Channels replaced by earlier Set_Appserver calls were
        /// already aborted there.
        /// </summary>
        public void Dispose()
        {
            //Cierra el canal de comunicación de forma limpia
            if (com != null)
            {
                // A faulted channel cannot be closed gracefully, because Close throws in that
                // state, so it is aborted instead. Any other state gets an orderly Close.
                if (((System.ServiceModel.IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                    ((System.ServiceModel.IClientChannel)com).Abort();
                else
                    ((System.ServiceModel.IClientChannel)com).Close();
            }
        }
        #endregion

    }
}
