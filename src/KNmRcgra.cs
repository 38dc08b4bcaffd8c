/*
 * Exposes a COM class that forwards every IProgramBridge and IAppServer call to a WCF channel
 * proxy built from a host and port. Set_Appserver must run before any other call, because every
 * method dereferences the channel field it creates. ProgramLogin records its input, and the
 * service contract requires a session, so a fresh channel needs that login replayed. On
 * communication or timeout failures, some methods rebuild the channel, log in again and retry
 * once. The others turn every failure into a COMException. Dispose closes or aborts whatever
 * channel is current.
 */
using System;
using Midas;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KNmRcgraBD
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("8E705881-F684-4C22-965A-AF3A00CF144B")]
    [ComVisible(true)]
    [ProgId("KNmRcgraBD.KNmRcgra")]
    public class KNmRcgra : IProgramBridge, IAppServer, IDisposable
    {
        #region Archivos de WCF

        /// <summary>
        /// Current service proxy, replaced on each Set_Appserver call; it is cast to IClientChannel
        /// to read its state and to Abort or Close it.
        /// </summary>
        private ServiceReference.IKNmRcgraWCF com;
        /// <summary>
        /// Text appended after the exception type name in communication and timeout errors that are
        /// not retried.
        /// </summary>
        private String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Last login payload passed to ProgramLogin, replayed by InicializaServer after a
        /// reconnect.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// The replayed login's outputs are written into these two fields and only the error text
        /// is read back.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Saved endpoint, so that InicializaServer can rebuild the channel without the caller
        /// supplying it again.
        /// </summary>
        private string g_host;
        private string g_port;

        /// <summary>
        /// Reconnects by rebuilding the channel and replaying the stored login. ProgramLogin
        /// reports channel failures as result 1 rather than throwing, so this method turns that
        /// result into a COMException. Any other result lets the caller go on to its retry.
        /// </summary>
        private void InicializaServer()
        {
            // The channel must be rebuilt first because ProgramLogin sends through com.
            Set_Appserver(g_host, g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Stores the endpoint values before creating the channel, so that a later reconnect can
        /// rebuild it the same way. Each call aborts the previous channel before replacing it.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            // Abort is used rather than Close because Close on a faulted channel throws, and Abort
            // tears it down in any state.
            if (com != null)
                ((IClientChannel)com).Abort();
            // The Channel of a wrapper built from host and port becomes the proxy used by every
            // later call.
            com = new KactusDiscovery.ServiceWrapper<ServiceReference.IKNmRcgraWCF>(host, port).Channel;
        }
        #endregion Archivos de WCF

        /// <summary>
        /// Forwards the update. On a communication or timeout failure it reconnects, logs in again
        /// and retries once.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object resultado;
            try
            {
                resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result is mapped to DBNull.Value, which COM interop marshals as a Null
                // variant instead of Empty.
                if (resultado == null)
                    return DBNull.Value;
                else
                    return resultado;
            }
            catch (FaultException ex)
            {
                // Faults raised by the service are passed on with only their message.
                throw (new COMException(ex.Message)); 
            }

            catch (CommunicationException)
            {
                // The retry runs inside the catch block, so an exception thrown by
                // InicializaServer or by the second call is not caught by this try. It reaches the
                // caller as is.
                InicializaServer();
                resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (resultado == null)
                    return DBNull.Value;
                else
                    return resultado;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (resultado == null)
                    return DBNull.Value;
                else
                    return resultado;
            }
            catch (Exception ex)
            {
                // The type name and message are joined with no separator, unlike the later
                // methods, which put two spaces between them.
                throw (new COMException(ex.GetType().FullName + ex.Message));
            }
        }

        /// <summary>
        /// Normalises the arguments to fit the contract's object[] parameter. A null CommandText
        /// becomes "". A DBNull Params becomes "", which is then wrapped, giving a one-element
        /// array [""]. Any non-array value is wrapped the same way, and an existing array is passed
        /// through unchanged.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";
            if (Params is DBNull)
                Params = "";

            object[] datop;
            if (Params is object[])
                datop = (object[])Params;
            else
            {
                datop = new object[1];
                datop[0] = Params;
            }

            object resultado;
            try
            {
                resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref datop, ref OwnerData);
                // After the call Params is reset to "", so values the service writes back into
                // datop never reach the caller.
                Params = "";
                return resultado;
            }
            catch (FaultException ex)
            {
                throw (new COMException(ex.Message)); 
            }

            catch (CommunicationException)
            {
                InicializaServer();
                // Retries once with the same datop after reconnecting. Any change the first
                // attempt made to datop is sent on this second call.
                resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText,  ref datop, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref datop, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (Exception ex)
            {
                throw (new COMException(ex.GetType().FullName + ex.Message));
            }
        }

        /// <summary>
        /// A DBNull Data becomes the one-element array [""]. Any other value is cast straight to
        /// object[]. That cast sits outside the try, so a non-array value throws
        /// InvalidCastException uncaught instead of a COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] datop;
            if (!(Data is DBNull))
                datop = (object[])Data;
            else
            {
                datop = new object[1];
                datop[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, datop);
            }
            catch (FaultException ex)
            {
                  throw (new COMException(ex.Message));
            }

            catch (CommunicationException)
            {
                // Only communication failures are retried here; a timeout is reported at once.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, datop);
            }
            catch (TimeoutException exTimeOut)
            {
                // The COMException text is the exception type name followed directly by the
                // inactivity text in Message.
                throw (new COMException(exTimeOut.GetType().FullName + Message));
            }
            catch (Exception ex)
            {
                throw (new COMException(ex.GetType().FullName + ex.Message));
            }
        }

        /// <summary>
        /// Same pattern as AS_DataRequest: one reconnect and retry on a communication failure, and
        /// an immediate COMException on a timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw (new COMException(ex.Message));
            }

            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException exTimeOut)
            {
                throw (new COMException(exTimeOut.GetType().FullName + Message));
            }
            catch (Exception ex)
            {
                throw (new COMException(ex.GetType().FullName + ex.Message));
            }
        }

        /// <summary>
        /// OwnerData travels by ref through both the first call and the retry.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }

            catch (FaultException ex)
            {
                throw (new COMException(ex.Message));
            }

            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException exTimeOut)
            {
                throw (new COMException(exTimeOut.GetType().FullName + Message));
            }
            catch (Exception ex)
            {
                throw (new COMException(ex.GetType().FullName + ex.Message));
            }
        }
        
        /// <summary>
        /// Row is forwarded untouched. Retry behaviour matches AS_GetParams.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                 throw (new COMException(ex.Message));
            }
            
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException exTimeOut)
            {
                throw (new COMException(exTimeOut.GetType().FullName + Message));
            }
            catch (Exception ex)
            {
                throw (new COMException(ex.GetType().FullName + ex.Message));
            }
        }

        /// <summary>
        /// Has no retry path: communication failures and timeouts both become COMExceptions. For a
        /// communication failure only its message is kept.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw (new COMException(ex.Message));
            }
            catch (CommunicationException ex)
            {
                throw (new COMException(ex.Message));
            }
            catch (TimeoutException exTimeOut)
            {
                throw (new COMException(exTimeOut.GetType().FullName + Message));
            }
            catch (Exception ex)
            {
                throw (new COMException(ex.GetType().FullName + ex.Message));
            }
        }

        /// <summary>
        /// g_data_in is stored before the call, so a later reconnect replays this input even if
        /// this login fails. The cast to object[] happens inside the try, so a non-array input
        /// surfaces as a COMException carrying the cast error's message.
        /// </summary>
        public Int32 ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] datos2;
                int resul = com.ProgramLogin((object[])p_data_in, out datos2, out p_txtError);
                p_data_out = datos2;
                return resul;
            }
            catch (FaultException ex)
            {
                throw (new COMException(ex.Message));
            }
            catch (CommunicationException ex)
            {
                // Channel failures are reported as status 1, with a boxed 0 as output and the
                // exception text as error, instead of being thrown. InicializaServer depends on
                // this to detect a failed re-login.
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
                throw (new COMException(ex.Message));
            }
        }

        /// <summary>
        /// A DBNull input is replaced by [""]. Any other value is cast outside the try, so a
        /// non-array value throws InvalidCastException uncaught. Failures are not retried.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] datop;
            if (pDataIN is DBNull)
            {
                datop = new object[1];
                datop[0] = "";
            }
            else
                datop = (object[])pDataIN;

            try
            {
                object[] dato;
                int resul = com.Generic(datop, out dato);
                pDataOUT = dato;
                return resul;
            }
            catch (FaultException ex)
            {
                throw (new COMException(ex.Message));
            }

            catch (CommunicationException ex)
            {
                // This communication failure is reported with the generic inactivity text rather
                // than its own message.
                throw (new COMException(ex.GetType().FullName + Message));
            }
            catch (TimeoutException exTimeOut)
            {
                throw (new COMException(exTimeOut.GetType().FullName + Message));
            }
            catch (Exception ex)
            {
                throw (new COMException(ex.GetType().FullName + ex.Message));
            }
        }

        /// <summary>
        /// Returns the service's DateTime. Failures are not retried and are reported with two
        /// spaces between the type name and the text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw (new COMException(ex.Message));
            }

            catch (CommunicationException ex)
            {
                throw (new COMException(ex.GetType().FullName + "  " + Message));
            }
            catch (TimeoutException exTimeOut)
            {
                throw (new COMException(exTimeOut.GetType().FullName + "  " + Message));
            }
            catch (Exception ex)
            {
                throw (new COMException(ex.GetType().FullName + "  " + ex.Message));
            }
        }

        /// <summary>
        /// Fire-and-forget call with no result. Failures are handled as in BuscarFechaServidor.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw (new COMException(ex.Message));
            }

            catch (CommunicationException ex)
            {
                throw (new COMException(ex.GetType().FullName + "  " + Message));
            }
            catch (TimeoutException exTimeOut)
            {
                throw (new COMException(exTimeOut.GetType().FullName + "  " + Message));
            }
            catch (Exception ex)
            {
                throw (new COMException(ex.GetType().FullName + "  " + ex.Message));
            }
        }

        /// <summary>
        /// The program array is cast inside the try, so a non-array argument becomes a
        /// COMException. The output array is copied to pDataOUT only when the call succeeds.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua,
                                              string pStCodUsua,
                                              out object pDataOUT)
        {
            try
            {
                object[] datoOut;
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out datoOut);
                pDataOUT = datoOut;
            }
            catch (FaultException ex)
            {
                throw (new COMException(ex.Message));
            }
                
            catch (CommunicationException ex)
            {
                throw (new COMException(ex.GetType().FullName + "  " + Message));
            }
            catch (TimeoutException exTimeOut)
            {
                throw (new COMException(exTimeOut.GetType().FullName + "  " + Message));
            }
            catch (Exception ex)
            {
                throw (new COMException(ex.GetType().FullName + "  " + ex.Message));
            }
        }

        /// <summary>
        /// Returns the service's int result directly. Errors are handled as in BuscarFechaServidor.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);
            }
             catch (FaultException ex)
            {
                throw (new COMException(ex.Message));
            }
            
            catch (CommunicationException ex)
            {
                throw (new COMException(ex.GetType().FullName + "  " + Message));
            }
            catch (TimeoutException exTimeOut)
            {
                throw (new COMException(exTimeOut.GetType().FullName + "  " + Message));
            }
            catch (Exception ex)
            {
                throw (new COMException(ex.GetType().FullName + "  " + ex.Message));
            }
        }

        /// <summary>
        /// Sends the payload cast to object[] and returns nothing. Errors are wrapped as in the
        /// other non-retrying methods.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw (new COMException(ex.Message));
            }
            catch (CommunicationException ex)
            {
                throw (new COMException(ex.GetType().FullName + "  " + Message));
            }
            catch (TimeoutException exTimeOut)
            {
                throw (new COMException(exTimeOut.GetType().FullName + "  " + Message));
            }
            catch (Exception ex)
            {
                throw (new COMException(ex.GetType().FullName + "  " + ex.Message));
            }
        }

        /// <summary>
        /// Retries once after re-login.
        /// </summary>
        public Int32 EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] dato2;
                // On success the service's status, output array and error text are handed back
                // unchanged.
                int resul = com.EjecutarSQL((object[])pDataIN, out dato2, out pStError);
                pDataOUT = dato2;
                return resul;
            }
            catch (FaultException ex)
            {
                throw (new COMException(ex.Message));
            }

            catch (CommunicationException)
            {
                // Both communication failures and timeouts lead to a reconnect and one retry with
                // the same input. A second failure leaves this method unwrapped, and a failed
                // re-login surfaces as InicializaServer's COMException.
                InicializaServer();
                object[] datoop;
                int resul = com.EjecutarSQL((object[])pDataIN, out datoop, out pStError);
                pDataOUT = datoop;
                return resul;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] datoop;
                int resul = com.EjecutarSQL((object[])pDataIN, out datoop, out pStError);
                pDataOUT = datoop;
                return resul;
            }
            catch (Exception ex)
            {
                throw (new COMException(ex.GetType().FullName + "  " + ex.Message));
            }
        }

        /// <summary>
        /// Does nothing when no channel was ever created.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // A faulted channel is aborted because Close would throw on it. Any other state
                // gets a graceful Close.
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
