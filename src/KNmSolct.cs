/*
 * Exposes a sessionful WCF data service to COM clients. Each public method turns the COM variant
 * arguments into object arrays, calls the same operation on the channel held in com, and reports
 * WCF failures as COMException. Set_Appserver must run first: it builds the channel and stores the
 * server and path. ProgramLogin stores its input so that InicializaServer can rebuild the channel
 * and log in again after a dropped connection. Only some methods reconnect and retry; the rest
 * fail at once, often with the inactivity text held in Message. Dispose closes the channel, or
 * aborts it if it is faulted.
 */
namespace KNmSolctBD {
    using System;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using KNmSolctBD.ServiceReference;
    
    
    /// <summary>
    /// With AutoDual, COM clients get a dual class interface built from every public member,
    /// including the Midas.IAppServer methods, so they can call them by name as well as through the
    /// vtable.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("DC298BB3-ECFF-41AA-A07B-B78F695E2BB6")]
    [ProgId("KNmSolctBD.KNmSolct")]
    public class KNmSolct : IKNmSolct, Midas.IAppServer, IDisposable {
        
        /// <summary>
        /// Replaced by each Set_Appserver call, including the reconnect inside InicializaServer.
        /// The old channel is aborted when it is replaced.
        /// </summary>
        private IRemoteDataService com;
        
        /// <summary>
        /// Holds the input of the last ProgramLogin call. InicializaServer sends it again on each
        /// new channel. It is stored even when that login fails.
        /// </summary>
        private object g_data_in;
        
        /// <summary>
        /// g_data_out and g_Txterror receive the output of the relogin in InicializaServer. Only
        /// g_Txterror is read, as the COMException text when that login returns 1.
        /// </summary>
        private object g_data_out;
        
        private string g_Txterror;
        
        /// <summary>
        /// g_server and g_servicePath hold the arguments of the last Set_Appserver call, so a
        /// reconnect opens a channel to the same endpoint.
        /// </summary>
        private string g_server;
        
        private string g_servicePath;
        
        /// <summary>
        /// Appended straight after the exception type name, e.g. "System.TimeoutException" joined
        /// directly with this text in AS_ApplyUpdates. The methods from BuscarFechaServidor on put
        /// two spaces between the two.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        
        public KNmSolct() {
        }
        
        /// <summary>
        /// Retries once after a reconnect on CommunicationException. A timeout is not retried, since
        /// the server may already have applied the delta. A second failure escapes as a plain WCF
        /// exception, not as a COMException, since the retry sits outside the try.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData) {
            try {
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is replaced by DBNull.Value, which COM interop hands to the client
                // as a null variant instead of an empty one.
                if (result == null) {
                    return DBNull.Value;
                }
                return result;
            }
            catch (FaultException ex) {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException) {
                // Builds a new channel and logs in on it. If that login returns 1, a COMException
                // carrying the server's error text leaves from here and the update is not sent
                // again.
                InicializaServer();
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null) {
                    return DBNull.Value;
                }
                return result;
            }
            catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        
        /// <summary>
        /// Retries once after reconnect on dropped connection or timeout.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData) {
            if (CommandText == null) {
                CommandText = "";
            }
            // A COM null becomes an empty string, which the next step wraps. DBNull gives { "" },
            // a scalar 5 gives { 5 }, and an array passes through unchanged.
            if (Params is DBNull) {
                Params = "";
            }
            object[] parameters;
            if (Params is object[]) {
                parameters = (object[])Params;
            }
            else {
                parameters = new object[1];
                parameters[0] = Params;
            }
            try {
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parameters, ref OwnerData);
                // After each successful call the caller's Params is reset to an empty string, so
                // nothing the service writes back into parameters reaches the client.
                Params = "";
                return result;
            }
            catch (FaultException ex) {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException) {
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parameters, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException) {
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parameters, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        
        public object AS_DataRequest(string ProviderName, object Data) {
            object[] dataArray;
            // Any value other than DBNull must already be an object array. The cast sits outside
            // the try, so an InvalidCastException reaches the caller unwrapped.
            if (!(Data is DBNull)) {
                dataArray = (object[])Data;
            }
            else {
                dataArray = new object[1];
                dataArray[0] = "";
            }
            try {
                return com.AS_DataRequest(ProviderName, dataArray);
            }
            catch (FaultException ex) {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException) {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, dataArray);
            }
            catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        
        public object AS_GetProviderNames() {
            try {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex) {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException) {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        
        public object AS_GetParams(string ProviderName, ref object OwnerData) {
            try {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex) {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException) {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData) {
            try {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex) {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException) {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData) {
            try {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex) {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex) {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError) {
            try {
                // The input is stored before the call, so InicializaServer later replays whatever
                // the client last sent, whether or not this login succeeded.
                g_data_in = p_data_in;
                object[] dataOut;
                // A null p_data_in passes the cast as null. Any other non-array value throws
                // InvalidCastException, which the last handler rethrows as COMException with only
                // its message.
                int result = com.ProgramLogin((object[])p_data_in, out dataOut, out p_txtError);
                p_data_out = dataOut;
                return result;
            }
            catch (FaultException ex) {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex) {
                // Connection and timeout failures are not thrown. The method returns 0, gives the
                // boxed integer 0 as output and passes the exception message as the error text.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex) {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex) {
                throw new COMException(ex.Message);
            }
        }
        
        public int Generic(object pDataIN, out object pDataOUT) {
            object[] dataIn;
            // DBNull becomes { "" }. Other values are cast outside the try, so a non-array input
            // throws InvalidCastException directly, not as a COMException.
            if (pDataIN is DBNull) {
                dataIn = new object[1];
                dataIn[0] = "";
            }
            else {
                dataIn = (object[])pDataIN;
            }
            try {
                object[] dataOut;
                int result = com.Generic(dataIn, out dataOut);
                pDataOUT = dataOut;
                return result;
            }
            catch (FaultException ex) {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex) {
                // Generic never reconnects. A lost connection gets the same inactivity text as a
                // timeout.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        
        public DateTime BuscarFechaServidor() {
            try {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex) {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex) {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        
        public void ActualizarSalidas(string pStCodProg) {
            try {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex) {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex) {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT) {
            try {
                object[] dataOut;
                // Here the cast is inside the try, so a non-array pArrPrograma comes back as a
                // COMException whose text begins with the InvalidCastException type name.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out dataOut);
                pDataOUT = dataOut;
            }
            catch (FaultException ex) {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex) {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        
        public int GenerarRMT(object pDataIN) {
            try {
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException ex) {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex) {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        
        public void AsignaEmpresa(object pDataIN) {
            try {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException ex) {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex) {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        
        /// <summary>
        /// Retries once after reconnect on a dropped connection. A timeout is not retried, since the
        /// server may already have run the statement.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError) {
            try {
                object[] dataOut;
                int result = com.EjecutarSQL((object[])pDataIN, out dataOut, out pStError);
                pDataOUT = dataOut;
                return result;
            }
            catch (FaultException ex) {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException) {
                // The second call runs inside a catch block, so its own failures skip the handlers
                // below and reach the caller as raw WCF exceptions.
                InicializaServer();
                object[] dataOut;
                int result = com.EjecutarSQL((object[])pDataIN, out dataOut, out pStError);
                pDataOUT = dataOut;
                return result;
            }
            catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        
        /// <summary>
        /// Order matters. Set_Appserver replaces com first, so the ProgramLogin that follows runs
        /// on the new channel with the stored g_data_in. Only the catch blocks of the retrying
        /// methods call this, before their second attempt.
        /// </summary>
        private void InicializaServer() {
            Set_Appserver(g_server, g_servicePath);
            // Only a return of exactly 1 counts as a failed relogin here; that login's error text
            // becomes the exception message.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1) {
                throw new COMException(g_Txterror);
            }
        }
        
        public void Set_Appserver(string server, string servicePath) {
            g_server = server;
            g_servicePath = servicePath;
            // The old channel is aborted, not closed, so it is dropped at once without waiting on
            // a connection that may already be broken.
            if (com != null) {
                ((IClientChannel)com).Abort();
            }
            // Every later call goes through this one channel until the next Set_Appserver replaces
            // it.
            com = new KactusDiscovery.ServiceWrapper<IRemoteDataService>(server, servicePath).Channel;
        }
        
        public void Dispose() {
            if (com != null) {
                IClientChannel channel = (IClientChannel)com;
                // Closing a faulted WCF channel throws, so a faulted channel is only aborted. com
                // keeps its reference in both cases.
                if (channel.State == CommunicationState.Faulted) {
                    channel.Abort();
                    return;
                }
                channel.Close();
            }
        }
    }
}
