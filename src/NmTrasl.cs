/*
 * Exposes a COM object whose methods forward each call to a session-based WCF service through one
 * client channel, reporting service errors to the COM caller mostly as COMException. Set_Appserver
 * builds that channel from a host and port and must run before any other call. ProgramLogin
 * records its input so that a later reconnect can replay the same login. When a call hits a
 * communication error or a timeout, several methods rebuild the channel through InicializaServer
 * and repeat the request once; the others report the error or return it as a value. COM arguments
 * arrive as object and are cast or wrapped into object[] before they are sent.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmTraslBD.ServiceReference;
using KactusDiscovery;

namespace KNmTraslBD
{
    /// <summary>
    /// COM callers bind to this fixed interface identifier. KNmTrasl implements it below and also
    /// implements the IAppServer members.
    /// </summary>
    [ComVisible(true),Guid("C5C3EEA7-1F0D-4925-92F5-693DEDD4A161")]
    public interface IKNmTrasl
    {
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        Int32 GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(Object pDataIN, out object pDataOUT, out string pStError);
        int Procesar(object pDataIn, out object pDataOut, out string pStError);
        int Progreso(object pDataIn, out object pDataOut, out string pStError);
    }

    /// <summary>
    /// AutoDual generates a class interface that exposes the public members for both early and late
    /// binding. The ProgId lets script clients create the object by name.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual),ComVisible(true),Guid("E1AD2D22-ABDE-4640-B5ED-ACA627DCCF95"),ProgId("KNmTraslBD.KNmTrasl")]
    public class KNmTrasl : IKNmTrasl, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Typed client channel to the WCF service. It is null until Set_Appserver runs and is
        /// replaced on every reconnect, so code after InicializaServer must read it again rather
        /// than use an earlier reference.
        /// </summary>
        IKNmTraslWCF com;
        /// <summary>
        /// g_data_in holds the last payload passed to ProgramLogin, and InicializaServer replays it
        /// after a reconnect. g_data_out only receives the output of that replayed login.
        /// </summary>
        object g_data_in, g_data_out;
        /// <summary>
        /// Set_Appserver copies g_host and g_port so the same endpoint can be rebuilt later.
        /// g_Txterror receives the error text of the replayed login and becomes the COMException
        /// message when that login returns 1.
        /// </summary>
        string g_Txterror, g_host, g_port;

        /// <summary>
        /// Fixed inactivity text appended to the exception type name when a timeout, or in some
        /// members a communication error, is reported to COM instead of retried.
        /// </summary>
        String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
 
        /// <summary>
        /// Leaves com null, so Set_Appserver has to be called before any other member. Until then
        /// every forwarded call fails inside its try block and comes back as a COMException.
        /// </summary>
        public KNmTrasl()
        {
        }

        /// <summary>
        /// Rebuilds the channel and logs in again with the endpoint and login payload stored
        /// earlier. It is called only from catch clauses, so anything it throws leaves the calling
        /// method without passing through that method's other catch clauses. This includes the
        /// COMException for a rejected login.
        /// </summary>
        void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            // Only a result of exactly 1 counts as a failed login. Any other value lets the caller
            // go on to repeat its request on the new channel.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1) throw new COMException(g_Txterror);
        }

        /// <summary>
        /// valueA is the application server's host and valueB its port; their names belong to the
        /// COM contract. Stores both values so InicializaServer can build the same endpoint again
        /// later. The previous channel is aborted before it is replaced, so it does not keep its
        /// connection.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            if (com != null) ((IClientChannel)com).Abort();
            g_host = valueA;
            g_port = valueB;
            // Set_Appserver and Dispose cast this object to IClientChannel, which relies on the
            // wrapper's Channel also being a WCF client channel.
            com = new ServiceWrapper<IKNmTraslWCF>(valueA, valueB).Channel;
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
            
        }

        #region IAppServer Members

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // FaultException derives from CommunicationException, so its clause has to come first,
            // and C# rejects the reverse order. Faults raised by the service are reported to COM
            // and not retried.
            try
            {
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is mapped to DBNull.Value so the COM caller receives a null
                // variant rather than an empty one.
                return result == null ? DBNull.Value : result;
            }
            catch (FaultException serviceException)
            {
                throw new COMException(serviceException.Message);
            }
            catch (CommunicationException)
            {
                // The retry runs inside the catch clause. A second failure therefore leaves the
                // method as the raw WCF exception, because the sibling clauses below do not catch
                // it.
                InicializaServer();
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return result == null ? DBNull.Value : result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return result == null ? DBNull.Value : result;
            } 
            catch (Exception generalException)
            {
                // The full type name is prefixed to the message so the COM caller can tell which
                // kind of failure occurred.
                throw new COMException(generalException.GetType().FullName + generalException.Message);
            }
        }


        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is replaced by an empty string before it is sent.
            if (CommandText == null)
                CommandText = "";

            // A DBNull Params becomes an empty string and is then wrapped below, so the service
            // receives the one-element array {""}.
            if (Params is System.DBNull)
                Params = "";

          
            object[] objParams;
            // The contract takes object[], so a single value is wrapped: Params = 5 is sent as
            // {5}. An array is passed through unchanged.
            if (Params is Object[] && !(Params is System.DBNull) )
                objParams = ((Object[])(Params));
            else
            {
                objParams = new Object[1];
                objParams[0] = Params;   
            }

            try
            {
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);
                // On each return path the caller's Params is reset to an empty string, so values
                // the service writes back into objParams do not reach COM.
                Params = "";
                return result;
            }
            catch (FaultException serviceException)
            {
                throw new COMException(serviceException.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);
                Params = "";
                return result;
            } 
            catch (TimeoutException)
            {
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);
                Params = "";
                return result;
            } 
            catch (Exception generalException)
            {
                throw new COMException(generalException.GetType().FullName + generalException.Message);
            }
        }


        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] objData;
            // Any Data that is not DBNull is cast straight to object[]. This cast sits before the
            // try, so a single value raises InvalidCastException directly to the caller. A DBNull
            // is sent as {""}.
            if (!(Data is System.DBNull))
                objData = ((Object[])(Data));
            else
            {
                objData = new Object[1];
                objData[0] ="";
            }

            try
            {
                
                return com.AS_DataRequest(ProviderName, objData);
            }
            catch (FaultException serviceException)
            {
                throw new COMException(serviceException.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, objData);
            }
            catch (TimeoutException timeoutException)
            {
                // Unlike AS_ApplyUpdates and AS_GetRecords, a timeout here is not retried. It is
                // reported as the exception type name followed by the inactivity message.
                throw new COMException(timeoutException.GetType().FullName + this.Message);
            } 
            catch (Exception generalException)
            {
                throw new COMException(generalException.GetType().FullName + generalException.Message);
            }
        }


        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException serviceException)
            {
                throw new COMException(serviceException.Message);
            }
            catch (CommunicationException)
            {
                // Only a communication error leads to a reconnect and one retry. A timeout is
                // reported with the inactivity message, as in AS_DataRequest, and the same split
                // holds in AS_GetParams and AS_RowRequest.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException timeoutException)
            {
                throw new COMException(timeoutException.GetType().FullName + this.Message);
            }
            catch (Exception generalException)
            {
                throw new COMException(generalException.GetType().FullName + generalException.Message);
            }

        }


        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                 // OwnerData is passed by reference, so the value the service sets travels back to
                 // the COM caller through this same argument.
                 return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException serviceException)
            {
                throw new COMException(serviceException.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException timeoutException)
            {
                throw new COMException(timeoutException.GetType().FullName + this.Message);
            }
            catch (Exception generalException)
            {
                throw new COMException(generalException.GetType().FullName + generalException.Message);
            }
        }


        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                 // Row is forwarded as received, without the DBNull or array handling applied to
                 // Data and Params.
                 return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException serviceException)
            {
                throw new COMException(serviceException.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException timeoutException)
            {
                throw new COMException(timeoutException.GetType().FullName + this.Message);
            }
            catch (Exception generalException)
            {
                throw new COMException(generalException.GetType().FullName + generalException.Message);
            }
        }


        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException serviceException)
            {
                throw new COMException(serviceException.Message);
            }
            catch (CommunicationException commException)
            {
                // Neither a communication error nor a timeout triggers a reconnect here, so the
                // command is sent at most once per call. Communication errors carry only their own
                // message.
                throw new COMException(commException.Message);
            }
            catch (TimeoutException timeoutException)
            {
                throw new COMException(timeoutException.GetType().FullName + this.Message);
            }
            catch (Exception generalException)
            {
                throw new COMException(generalException.GetType().FullName + generalException.Message);
            }
        }

        #endregion 


        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The payload is stored before the cast and before the call, so the most recent
                // payload is the one InicializaServer replays, even if this login fails.
                g_data_in = p_data_in;
                object[] pDataIN = ((object[])p_data_in);
                object[] pDataOUT;
                int result = com.ProgramLogin(pDataIN, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return result;
                
            }
            catch (FaultException serviceException)
            {
                throw new COMException(serviceException.Message);
            }
            catch (CommunicationException commException)
            {
                // A lost connection or timeout is not thrown. The caller gets result 0, a boxed 0
                // as data and the exception text as the error. Because InicializaServer treats
                // only 1 as failure, a reconnect that ends here still goes on to its retry.
                p_data_out = 0;
                p_txtError = commException.Message;
                return 0;
            }
            catch (TimeoutException timeoutException)
            {
                p_data_out = 0;
                p_txtError = timeoutException.Message;
                return 0;
            }
            catch (Exception generalException)
            {
                // Unlike the other members, an unexpected error here carries only the message and
                // not the type name.
                throw new COMException(generalException.Message);
            }
        }
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] objData;
            // DBNull is handled as in AS_DataRequest. The cast of any other value also sits
            // outside the try, so an InvalidCastException reaches the caller unwrapped.
            if (pDataIN is System.DBNull)
            {
                objData = new Object[1];
                objData[0] = "";
            }
            else
                objData = ((Object[])(pDataIN));

            try
            {
                object[] objDataOUT;
                int result = com.Generic(objData, out objDataOUT);
                pDataOUT = objDataOUT;
                return result;
               
            }
            catch (FaultException serviceException)
            {
                throw new COMException(serviceException.Message);
            }
            catch (CommunicationException commException)
            {
                // Generic never reconnects. Communication errors and timeouts are both reported
                // with the inactivity message.
                throw new COMException(commException.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            } 
            catch (Exception generalException)
            {
                throw new COMException(generalException.GetType().FullName + generalException.Message);
            }
        }
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException serviceException)
            {
                throw new COMException(serviceException.Message);
            }
            catch (CommunicationException commException)
            {
                // No reconnect is tried here or in the next five members. Connection problems come
                // back as the exception type name, two spaces and the inactivity message.
                throw new COMException(commException.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            } 
            catch (Exception generalException)
            {
                throw new COMException(generalException.GetType().FullName + "  " + generalException.Message);
            }
        }
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException serviceException)
            {
                throw new COMException(serviceException.Message);
            }
            catch (CommunicationException commException)
            {

                throw new COMException(commException.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            } 
            catch (Exception generalException)
            {
                throw new COMException(generalException.GetType().FullName + "  " + generalException.Message);
            }
        }
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast sits inside the try. A non-array argument therefore reaches the general
                // clause and is reported as a COMException naming InvalidCastException, and the
                // same applies in GenerarRMT and AsignaEmpresa.
                object[] objPrograma = ((Object[])(pArrPrograma));

                object[] objDataOUT;
                com.BuscarPathProgramaArreglo(objPrograma, pStParams, pStTipUsua, pStCodUsua, out objDataOUT);
                pDataOUT = objDataOUT;
                
            }
            catch (FaultException serviceException)
            {
                throw new COMException(serviceException.Message);
            }
            catch (CommunicationException commException)
            {
                throw new COMException(commException.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            } 
            catch (Exception generalException)
            {
                throw new COMException(generalException.GetType().FullName + "  " + generalException.Message);
            }
        }
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] objData = ((Object[])(pDataIN));

                return com.GenerarRMT(objData);
               
            }
            catch (FaultException serviceException)
            {
                throw new COMException(serviceException.Message);
            }
            catch (CommunicationException commException)
            {
                throw new COMException(commException.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            } 
            catch (Exception generalException)
            {
                throw new COMException(generalException.GetType().FullName + "  " + generalException.Message);
            }
        }
        public void AsignaEmpresa(object pDataIN)
        {
          try
            {
                object[] objData = ((Object[])(pDataIN));
                com.AsignaEmpresa(objData);
                
            }
            catch (FaultException serviceException)
            {
                throw new COMException(serviceException.Message);
            }
            catch (CommunicationException commException)
            {
                throw new COMException(commException.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            } 
            catch (Exception generalException)
            {
                throw new COMException(generalException.GetType().FullName + "  " + generalException.Message);
            }
        }

        public int EjecutarSQL(Object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pObjeto =((object[])pDataIN);
                object[] pDataOut;
                int result = com.EjecutarSQL(pObjeto, out pDataOut, out pStError);
                pDataOUT = pDataOut;
                return result;
                
            }
            catch (FaultException serviceException)
            {
                throw new COMException(serviceException.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and retries once, on a communication error and on a timeout alike.
                // The input is cast again because the try block's local is out of scope in this
                // clause.
                InicializaServer();
                object[] pObjeto = ((object[])pDataIN);
                object[] pDataOut;
                int result = com.EjecutarSQL(pObjeto, out pDataOut, out pStError);
                pDataOUT = pDataOut;
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] pObjeto = ((object[])pDataIN);
                object[] pDataOut;
                int result = com.EjecutarSQL(pObjeto, out pDataOut, out pStError);
                pDataOUT = pDataOut;
                return result;
            } 
            catch (Exception generalException)
            {
                throw new COMException(generalException.GetType().FullName + "  " + generalException.Message);
            }
        }
        public int Procesar(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] pDataIN = (object[])pDataIn;
                object[] pDataOUT;
                int result = com.Procesar(pDataIN, out pDataOUT, out pStError);
                pDataOut = pDataOUT;
                return result;
            }
            catch (FaultException serviceException)
            {
                throw new COMException(serviceException.Message);
            }
            catch (CommunicationException commException)
            {
                // Like ProgramLogin, connection problems are returned as result 0 with the message
                // in pStError instead of being thrown or retried.
                pDataOut = 0;
                pStError = commException.Message;
                return 0;
            }
            catch (TimeoutException timeoutException)
            {
                pDataOut = 0;
                pStError = timeoutException.Message;
                return 0;
            }
            catch (Exception generalException)
            {
                throw new COMException(generalException.GetType().FullName + "  " + generalException.Message);
            }
        }
        public int Progreso(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] pDataIN = (object[])pDataIn;
                object[] pDataOUT;
                int result = com.Progreso(pDataIN, out pDataOUT, out pStError);
                pDataOut =  pDataOUT;
                return result;
            }
            catch (FaultException serviceException)
            {
                throw new COMException(serviceException.Message);
            }
            catch (CommunicationException)
            {
                // Same reconnect-and-retry-once handling as EjecutarSQL. A failure during the
                // retry leaves the method as the raw exception.
                InicializaServer();
                object[] pDataIN = (object[])pDataIn;
                object[] pDataOUT;
                int result = com.Progreso(pDataIN, out pDataOUT, out pStError);
                pDataOut = pDataOUT;
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] pDataIN = (object[])pDataIn;
                object[] pDataOUT;
                int result = com.Progreso(pDataIN, out pDataOUT, out pStError);
                pDataOut = pDataOUT;
                return result;
            }
            catch (Exception generalException)
            {
                throw new COMException(generalException.GetType().FullName + "  " + generalException.Message);
            }
        }
        
        #region IDisposable Members

        public void Dispose()
        {
          
            if (com != null)
            {
                // Close on a faulted WCF channel throws, so a faulted channel is aborted instead.
                // In any other state Close lets the session end normally. com is still null if
                // Set_Appserver was never called.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else ((IClientChannel)com).Close();
            }
                
        }

        #endregion
    }
}
