/*
 * Declares the WCF service contract that KNmSolct calls through its channel: one request-reply
 * operation for each method of the COM wrapper. Each action name is built from the contract
 * namespace, the contract name IKNmSolctWCF and the operation name, and replies add a Response
 * suffix. SessionMode.Required ties each channel to its own session. A channel created by
 * Set_Appserver therefore starts a new session, which is why KNmSolct logs in again after a
 * reconnect. Where the COM side passes plain objects, arrays travel as object[].
 */
namespace KNmSolctBD.ServiceReference {
    
    
    /// <summary>
    /// The contract name and namespace given here, not the interface name, must match the service,
    /// because they make up every action string below. ConfigurationName is the key an endpoint
    /// configuration would use for this contract.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.ServiceContractAttribute(Name="IKNmSolctWCF", Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmSolctWCF", SessionMode=global::System.ServiceModel.SessionMode.Required)]
    public interface IRemoteDataService {
        
        /// <summary>
        /// ServiceKnownType(object[]) lets the serializer carry object arrays in slots typed
        /// object, such as Delta, OwnerData and the results. Without it, an array placed there
        /// could not be serialized.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmSolctWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmSolctWCF/AS_ApplyUpdatesResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        /// <summary>
        /// Params is ref object[] here while the COM method takes object, so AS_GetRecords wraps a
        /// scalar into a one-element array before calling.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmSolctWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmSolctWCF/AS_GetRecordsResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmSolctWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmSolctWCF/AS_DataRequestResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmSolctWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmSolctWCF/AS_GetProviderNamesResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetProviderNames();
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmSolctWCF/AS_GetParams", ReplyAction="http://kactus/IKNmSolctWCF/AS_GetParamsResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmSolctWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmSolctWCF/AS_RowRequestResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmSolctWCF/AS_Execute", ReplyAction="http://kactus/IKNmSolctWCF/AS_ExecuteResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        /// <summary>
        /// KNmSolct keeps pDataIN in g_data_in and replays it on a new channel. After such a
        /// replay, it treats a return of 1 as a failed login.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmSolctWCF/ProgramLogin", ReplyAction="http://kactus/IKNmSolctWCF/ProgramLoginResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmSolctWCF/Generic", ReplyAction="http://kactus/IKNmSolctWCF/GenericResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        /// <summary>
        /// BuscarFechaServidor and ActualizarSalidas carry no object-typed values, so they need no
        /// known-type attribute.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmSolctWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmSolctWCF/BuscarFechaServidorResponse")]
        global::System.DateTime BuscarFechaServidor();
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmSolctWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmSolctWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmSolctWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmSolctWCF/BuscarPathProgramaArregloResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmSolctWCF/GenerarRMT", ReplyAction="http://kactus/IKNmSolctWCF/GenerarRMTResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmSolctWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmSolctWCF/AsignaEmpresaResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        /// <summary>
        /// The wrapper sends this operation a second time after a dropped connection, but not after
        /// a timeout.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmSolctWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmSolctWCF/EjecutarSQLResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
