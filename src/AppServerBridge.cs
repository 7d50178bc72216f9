/*
 * Exposes a session-based WCF service to COM callers. Each public method converts COM variants
 * into the arrays the service contract expects, forwards the call on the shared channel held in
 * com, and reports caught failures as COMException, apart from ProgramLogin, which returns 0 for
 * connection and timeout errors. Set_Appserver must run first to build the channel, and
 * ProgramLogin next, because both record the endpoint and login input that InicializaServer
 * replays to open a fresh channel and log in again. Several calls use that replay to reconnect and
 * retry once after a CommunicationException; the others only report a fixed inactivity message.
 * FaultException is caught before CommunicationException, its base type, so a fault raised by the
 * server is never treated as a dropped connection.
 */
#region Using directives

using System;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using Midas;
using System.ServiceModel;
using KactusDiscovery;

#endregion

namespace Gateway.Client
{
    /// <summary>
    /// AutoDual publishes the class's own public members to COM as a dual interface, and the ProgId
    /// lets late-bound clients create it by name; changing the Guid or ProgId breaks clients
    /// registered against them.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [Guid("8D52663D-3619-48DD-A2B9-0923C3147DEE")]
    [ProgId("KNmRsnieBD.KNmRsnie")]
    public class AppServerBridge :  IAppServerBridge,Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Client channel for the remote service. It is null until Set_Appserver runs, so a call
        /// made before that fails inside its try block and surfaces as a COMException.
        /// </summary>
        private ServiceReference.IAppService com;
        /// <summary>
        /// Fixed Spanish text saying the inactivity time was exceeded and asking the user to log in
        /// again. It is appended to the exception type name for connection and timeout failures
        /// that are not retried.
        /// </summary>
        private  string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        public AppServerBridge()
        {
            
        }
        #region metodos de Inicializacion de variables

        /// <summary>
        /// Last login input given to ProgramLogin, kept so InicializaServer can log in again with
        /// the same data after rebuilding the channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receive the output and error text of the login that InicializaServer replays; the error
        /// text becomes the exception message when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Endpoint values recorded by Set_Appserver and reused by InicializaServer to build the
        /// replacement channel.
        /// </summary>
        private string g_server;
        private string g_service;

        /// <summary>
        /// Rebuilds the channel from the stored endpoint and repeats the last login, so it depends
        /// on Set_Appserver and ProgramLogin having run before. A login result of 1 raises a
        /// COMException with the server's error text. ProgramLogin returns 0 for connection and
        /// timeout errors, so those do not raise here. An exception from either step escapes to the
        /// catch block that called this method.
        /// </summary>
        private void InicializaServer()
        {

            Set_Appserver(g_server, g_service);


            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        #endregion
        #region metodos de Appserver

        #region IAppServer Members
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out  ErrorCount, ref OwnerData);
                // A null reply is returned as DBNull.Value, which COM interop marshals as a null
                // variant rather than an empty one.
                if (obj == null) { return DBNull.Value; }
                else { return obj; }
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // On a dropped connection this reconnects and sends the same call once more. The
                // retry is not wrapped, so a second failure leaves the method as it is.
                InicializaServer();
                object obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out  ErrorCount, ref OwnerData);
                if (obj == null) { return DBNull.Value; }
                else { return obj; }
            }
            catch (TimeoutException ex)
            {
                // The server may have applied the delta already, so after a timeout this only
                // reconnects and does not send it again.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ec)
            {
                throw new COMException(ec.GetType().FullName + ec.Message);
            }

        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref
                 object Params, ref object OwnerData)
        {
           
            // The service takes CommandText as a string and Params as an object array, so null
            // text becomes empty and a DBNull parameter becomes an empty string before it is
            // wrapped.
            if (CommandText == null)
            {
                CommandText = "";
            }
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] values;
            // An array is passed through unchanged; any other value is wrapped in a one-element
            // array, so 7 becomes { 7 } and DBNull becomes { "" }.
            if (Params is object[] && !(Params is DBNull))
            {
                values = (object[])Params;
            }
            else
            {
                values = new object[1];
                values[0] = Params;
            }

            try
            {
                object db = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref values, ref OwnerData);
                // Whatever the service writes back into values is not copied to Params, so after a
                // successful call the caller always sees an empty string there.
                Params = "";
                return db;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object db = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref values, ref OwnerData);
                Params = "";
                return db;
            }
            catch (TimeoutException)
            {
                // Unlike AS_ApplyUpdates, a timeout here also reconnects and sends the read once
                // more, and a second failure is not caught.
                InicializaServer();
                object db = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref values, ref OwnerData);
                Params = "";
                return db;
            }
            catch (Exception ec)
            {
                throw new COMException(ec.GetType().FullName + ec.Message);
            }

        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] values;
            // This cast runs outside the try block, so Data that is neither DBNull nor an object
            // array raises InvalidCastException to the caller without being wrapped. DBNull
            // becomes { "" }.
            if (!(Data is DBNull))
            {
                values = (object[])Data;
            }
            else
            {
                values = new object[1];
                values[0] = "";
            }
            try
            {

                return com.AS_DataRequest(ProviderName, values);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // One reconnect and one retry; an exception from the reconnect or from the retry
                // is not caught here.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, values);
            }
            catch (TimeoutException ex)
            {
                // A timeout neither reconnects nor retries here; the caller gets the type name
                // followed directly by the fixed inactivity message.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ec)
            {
                throw new COMException(ec.GetType().FullName + ec.Message);
            }

        }

        /// <summary>
        /// Follows the AS_DataRequest pattern: reconnect and retry once after a dropped connection,
        /// and report the fixed message after a timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {

                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ec)
            {
                throw new COMException(ec.GetType().FullName + ec.Message);
            }

        }

        /// <summary>
        /// Same reconnect-once handling as AS_GetProviderNames, with OwnerData passed by reference
        /// to both the first call and the retry.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {

                return com.AS_GetParams(ProviderName, ref OwnerData); 
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ec)
            {
                throw new COMException(ec.GetType().FullName + ec.Message);
            }

        }

        /// <summary>
        /// Same reconnect-once handling; Row is forwarded as it is, without the array conversion
        /// used by AS_GetRecords.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {

                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ec)
            {
                throw new COMException(ec.GetType().FullName + ec.Message);
            }

        }

        /// <summary>
        /// Among the provider calls, only this one never reconnects. A dropped connection is
        /// reported with the exception's own message, and a timeout with the fixed message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {

                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ec)
            {
                throw new COMException(ec.GetType().FullName + ec.Message);
            }

        }

        #endregion
        #endregion
        /// <summary>
        /// Stores both values for later reconnects, then aborts the current channel and replaces it.
        /// </summary>
        public void Set_Appserver(string server, string service)
        {
            g_server = server;
                g_service = service;
            if (com != null) { ((IClientChannel)com).Abort(); }

            com = new ServiceWrapper<ServiceReference.IAppService>(server, service).Channel;


        }
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast, so even input that then fails the cast replaces the
                // login that InicializaServer replays.
                g_data_in = p_data_in;
                object[] inValues = (object[])p_data_in;
                object[] outValues;
               
                int retorno = com.ProgramLogin(inValues, out outValues, out p_txtError);
                p_data_out = outValues;
                    return retorno;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Connection and timeout errors are not thrown. The result is 0, the output is a
                // boxed 0 rather than an array, and the error text carries the exception message.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (System.Exception ec)
            {
                // Other errors, including input that is not an object array, become a COMException
                // carrying the bare message with no type name.
                throw new COMException(ec.Message);
            }
        }
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] inValues;
            // DBNull input becomes { "" }. Any other input must be an object array, and this cast
            // sits outside the try block, so a bad value escapes as InvalidCastException.
            if(pDataIN is DBNull )
            {
                inValues= new object[1];
                inValues[0] = "";
            }
            else
            {
                inValues = (object[])pDataIN;
            }
            try
            {
                
                object[] outValues;

                int retorno = com.Generic(inValues, out outValues);
                pDataOUT = outValues;
                

                return retorno;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Neither a dropped connection nor a timeout reconnects here; both report the
                // fixed inactivity message.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ec)
            {
                throw new COMException(ec.GetType().FullName + ec.Message);
            }
        }  
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // From BuscarFechaServidor through AsignaEmpresa, the type name is separated from
                // the message by two spaces, and none of these calls reconnects.
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ec)
            {
                throw new COMException(ec.GetType().FullName + "  " + ec.Message);
            }
        }
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ec)
            {
                throw new COMException(ec.GetType().FullName + "  " + ec.Message);
            }


        }
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try block here, so input that is not an object array
                // becomes a COMException naming InvalidCastException.
                object[] inValues = (object[])pArrPrograma; 
                object[] outValues;
                com.BuscarPathProgramaArreglo(inValues,pStParams,pStTipUsua,pStCodUsua, out outValues);
                // The service's array is handed back as it is; on any exception every catch
                // throws, so pDataOUT is never read unassigned.
                pDataOUT = outValues;

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ec)
            {
                throw new COMException(ec.GetType().FullName + "  " + ec.Message);
            }
        }
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // Same in-block cast as BuscarPathProgramaArreglo; the service's integer result is
                // returned unchanged.
                object[] inValues = (object[])pDataIN;
                return com.GenerarRMT(inValues);

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ec)
            {
                throw new COMException(ec.GetType().FullName + "  " + ec.Message);
            }

        }
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // Input that is not an object array is caught by the last catch and reported with
                // its type name.
                object[] inValues = (object[])pDataIN;

                com.AsignaEmpresa(inValues);

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ec)
            {
                throw new COMException(ec.GetType().FullName + "  " + ec.Message);
            }
        }
        /// <summary>
        /// Like the data-provider calls, SQL execution reconnects and retries once after a dropped
        /// connection. After a timeout it reconnects but reports the fixed message instead of
        /// retrying, as the server may have run the statement already. The cast is repeated in the
        /// retry because the try-block local is not in scope there.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
          
            try
            {
                object[] inValues = (object[])pDataIN; 
                object[] outValues;
             int retorno=   com.EjecutarSQL(inValues, out outValues, out pStError);
                pDataOUT = outValues;
                return retorno;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object[] inValues = (object[])pDataIN;
                object[] outValues;
                int retorno = com.EjecutarSQL(inValues, out outValues, out pStError);
                pDataOUT = outValues;
                return retorno;

            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ec)
            {
                throw new COMException(ec.GetType().FullName + "  " + ec.Message);
            }

        }
       
        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }
       
        public void Dispose()
        {
          if (com != null)
            {
                // Close on a faulted WCF channel throws, so a faulted channel is aborted instead.
                // com is not cleared, so a later Set_Appserver aborts the closed channel before
                // replacing it.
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
