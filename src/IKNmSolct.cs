/*
 * Declares the COM-visible contract of the app-server calls that KNmSolct forwards to a WCF
 * service. The fixed Guid gives registered COM clients a stable interface identity.
 */
namespace KNmSolctBD {
    using System;
    using System.Runtime.InteropServices;
    
    
    [ComVisible(true)]
    [Guid("0C32C005-3F89-47DC-8598-A25D9185D8C2")]
    public interface IKNmSolct {
        
        /// <summary>
        /// KNmSolct builds the service channel here, so this call has to come before any other;
        /// until then the other calls fail.
        /// </summary>
        void Set_Appserver(string server, string servicePath);
        
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        
        int Generic(object pDataIN, out object pDataOUT);
        
        DateTime BuscarFechaServidor();
        
        void ActualizarSalidas(string pStCodProg);
        
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        
        int GenerarRMT(object pDataIN);
        
        void AsignaEmpresa(object pDataIN);
        
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
