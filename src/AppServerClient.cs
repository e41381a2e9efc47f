/*
 * Exposes a COM-creatable client that forwards each call from a COM caller to a WCF service
 * channel. It turns loosely typed variant arguments into the object arrays the channel contract
 * expects, and it turns failures into COMException. Set_Appserver must run before anything else,
 * because it builds the channel and stores the host and port. ProgramLogin stores its input, so
 * InicializaServer can later rebuild the channel and log in again with the same values. Several
 * methods catch a communication error, and some also a timeout, then reconnect and retry once; the
 * rest report it with the fixed inactivity message.
 */
using System;
using System.Runtime.InteropServices;
using KactusAppServer.ServiceReference;

namespace KactusAppServer

{
    /// <summary>
    /// Exposes the interface to COM under a fixed GUID, so COM clients compiled against it keep
    /// binding to the same interface identity.
    /// </summary>
    [ComVisible(true)]
    [Guid("19A14218-2412-4779-92BF-F9D02AF8FE0B")]

    public interface IAppServerClient
    {
        void Set_Appserver(string host, string port);
        /// <summary>
        /// Returns the service's result code. During a reconnect, 1 is treated as a failed login;
        /// the client itself returns 0 when the channel fails.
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
     /// AutoDual gives COM callers both early-bound and late-bound access, and the ProgId lets
     /// scripting clients create the class by name.
     /// </summary>
     [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.Guid("9DB6181F-6F7C-4FA1-8D6E-845BFAA97683")]
    [ProgId("KNmSouvrBD.KNmSouvr")]

    public class AppServerClient : IAppServerClient, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Stays null until Set_Appserver runs. A call made before that throws
        /// NullReferenceException inside the try, which reaches the general catch and becomes a
        /// COMException.
        /// </summary>
        IAppServerWcf com;

        /// <summary>
        /// g_data_in keeps the last login input for InicializaServer to replay; g_data_out receives
        /// the output of that replayed login.
        /// </summary>
        object g_data_in, g_data_out;

        /// <summary>
        /// g_host and g_port are written only by Set_Appserver. InicializaServer reuses them to
        /// rebuild the channel.
        /// </summary>
        string g_Txterror, g_host, g_port;        
        
        /// <summary>
        /// Sent to COM callers in place of the exception text when a call times out or, in some
        /// methods, when the channel fails. The text asks the user to log in again.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Does no work. The channel is created later, by Set_Appserver.
        /// </summary>
        public AppServerClient()
        {            
        }

        /// <summary>
        /// Rebuilds the channel from the stored host and port, then replays the stored login. It
        /// only works after both Set_Appserver and ProgramLogin have been called once.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            // Only a result of 1 throws. A login that fails with a channel error returns 0, so it
            // does not stop the caller's retry.
            if (ProgramLogin(g_data_in,out g_data_out,out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;            
            // The new channel is assigned before the old one is aborted, so com never holds a
            // torn-down channel while it is being replaced.
            IAppServerWcf previous = com;
            com = new KactusDiscovery.ServiceWrapper<IAppServerWcf>(host, port).Channel;
            // Abort, rather than Close, is used because the old channel may already be faulted,
            // and Close on a faulted WCF channel throws.
            if (previous != null)
                ((System.ServiceModel.IClientChannel)previous).Abort();
        }

        private void OnChannelFaulted(object sender, System.EventArgs e)
        {
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {            
            try
            {
                // A null reply becomes DBNull.Value, which COM interop passes to the caller as a
                // VT_NULL variant instead of an empty one.
                object resultado = com.AS_ApplyUpdates(ProviderName,Delta,MaxErrors,out ErrorCount,ref OwnerData);
                if (resultado == null)
                {
                    return DBNull.Value;
                }
                return resultado;
            }
            catch (System.ServiceModel.FaultException e)
            {
                // FaultException derives from CommunicationException, so its catch must come
                // first; otherwise server-side faults would trigger a reconnect and retry.
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                // The retry runs once. An exception thrown by the retry is not caught by the
                // sibling catch clauses, so it leaves the method unwrapped.
                InicializaServer();                                
                object resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (resultado == null)
                {
                    return DBNull.Value;
                }
                return resultado;
            }
            catch (TimeoutException e)
            {
                InicializaServer();                                
                object resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (resultado == null)
                {
                    return DBNull.Value;
                }
                return resultado;
            }
            catch (Exception e)
            {
                // The message is the exception type name joined directly to its message, with no
                // separator, for example "System.NullReferenceException" followed by the text.
                throw new COMException(e.GetType().FullName + e.Message);
            }            
        }

        /// <summary>
        /// Normalises the COM arguments before sending them, because the contract needs a non-null
        /// command string and an object array of parameters.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }

            // A DBNull variant is replaced by "". It is then wrapped as a one-element array {""}
            // by the branch below.
            if (Params is System.DBNull)
            {
                Params = "";
            }
            object[] parametros;

            // An array is passed through as it is. Any other single value, for example 5, is
            // wrapped as {5}.
            if (Params is object[])
            {
                parametros = (object[])Params;
            }
            else
            {
                parametros = new object[1];
                parametros[0] = Params;
            }
            
            try
            {                
                object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                // The caller's ref Params is reset to "" after a successful call; the parametros
                // array returned by the service is not copied back to it.
                Params = "";
                return resultado;              
                
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                InicializaServer();
                object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return resultado;  
            }
            catch (TimeoutException e)
            {
                InicializaServer();
                object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return resultado;  
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Converts Data to the object array the contract requires before calling the service.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {

            object[] datos;
            // The cast is outside the try, so a Data value that is neither DBNull nor an array
            // surfaces as InvalidCastException, not COMException.
            if (!(Data is System.DBNull))
            {
                datos = (object[])Data;
            }
            else
            {
                // DBNull is sent as the one-element array {""}, matching the handling in Generic
                // and AS_GetRecords.
                datos = new object[1];
                datos[0] = "";
            }
            
            try
            {
                return com.AS_DataRequest(ProviderName, datos);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, datos);
            }
            catch (TimeoutException e)
            {
                // Timeouts are not retried here. The caller gets the exception type name followed
                // directly by the fixed inactivity message.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
            
        }

        public object AS_GetProviderNames()
        {
            try
            {
                // Uses the same pattern: reconnect and retry once on a channel failure, and report
                // a timeout with the fixed message.
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
            
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                // OwnerData travels by ref in both the first call and the retry, so the caller
                // sees the value returned by whichever call succeeded.
                return com.AS_GetParams(ProviderName,ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // RequestType and Row are passed through unchanged; only the error handling wraps
                // the call.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Unlike the other data calls, this one never reconnects. Channel failures and timeouts
        /// both become COMException straight away.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName,CommandText,ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the cast and the call, so InicializaServer can replay
                // exactly this login later.
                g_data_in = p_data_in;
                object[] souvrDataIn = (object[])p_data_in;                
                object[] dataOut;
                // The reply array is passed through the local dataOut because the contract's out
                // parameter is typed object[], while the COM signature exposes object.
                int resultado = com.ProgramLogin(souvrDataIn, out dataOut, out p_txtError);
                p_data_out = dataOut;
                return resultado;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                // Channel failures and timeouts are reported without throwing: the output is the
                // boxed integer 0, the error text holds the exception message, and the result is
                // 0.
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
            catch (Exception e)
            {
                // The general catch also covers a p_data_in that is not an object array, because
                // that cast happens inside the try.
                throw new COMException(e.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] _data;
            // DBNull input is sent as {""}. Any other value must already be an object array, or
            // the cast throws InvalidCastException outside the try.
            if (pDataIN is System.DBNull)
            {                
                _data = new object[1];
                _data[0] = "";
            }
            else
            {
                _data = (object[])pDataIN;
            }
            
            try
            {
                object[] dataOut ; 
                int retorno = com.Generic(_data,out dataOut);
                pDataOUT = dataOut;
                return retorno;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                // Generic never reconnects. Channel failures and timeouts both return the
                // exception type name joined to the fixed inactivity message.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                // From this method onward, a double space separates the type name from the
                // message, for example "System.TimeoutException" + "  " + Message.
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {            
            try
            {
                // No reconnect is tried; every failure becomes a COMException.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array argument becomes a COMException built
                // from the general catch.
                object[] _data = (object[])pArrPrograma;
                object[] dataOut;
                com.BuscarPathProgramaArreglo(_data, pStParams, pStTipUsua, pStCodUsua, out dataOut);
                pDataOUT = dataOut;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result unchanged and casts its input inside the try, as
        /// BuscarPathProgramaArreglo does.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] _data = (object[])pDataIN;
                return com.GenerarRMT(_data);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // Follows the same wrapping as GenerarRMT but returns nothing to the caller.
                object[] _data = (object[])pDataIN;                                
                com.AsignaEmpresa(_data);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// One of the methods that reconnect and retry once on both a channel failure and a
        /// timeout.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] _data = (object[])pDataIN;
                object[] dataOut;
                int retorno = com.EjecutarSQL(_data,out dataOut, out pStError);
                pDataOUT =dataOut;
                return retorno;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                // The input is cast again here because the local variables from the try block are
                // out of scope inside the catch.
                InicializaServer();
                object[] _data = (object[])pDataIN;
                object[] dataOut;
                int retorno = com.EjecutarSQL(_data, out dataOut, out pStError);
                pDataOUT = dataOut;
                return retorno;
            }
            catch (TimeoutException e)
            {
                InicializaServer();
                object[] _data = (object[])pDataIN;
                object[] dataOut;
                int retorno = com.EjecutarSQL(_data, out dataOut, out pStError);
                pDataOUT = dataOut;
                return retorno;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        #region "IDisposable Support"
        /// <summary>
        /// Aborts a faulted channel, because Close would throw on it, and closes any other channel
        /// politely. The com field itself is left assigned.
        /// </summary>
        public void Dispose()
        {
            if (com != null) {
             if (((System.ServiceModel.IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
             {
                ((System.ServiceModel.IClientChannel)com).Abort();
             } else {
                 ((System.ServiceModel.IClientChannel)com).Close();
             }
            }
        }
    

        #endregion
    }
}
