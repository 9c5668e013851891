/*
 * COM contract, under a fixed interface GUID, for the application calls the proxy class exposes
 * beyond the provider methods; values travel as loosely typed objects that the implementation
 * casts to object arrays.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmJedesBD
{
    [ComVisible(true)]
    [Guid("9CEE43C4-A103-41BE-9014-8CFF5F8E6D94")]
    public interface IKNmJedes {
        
        void Set_Appserver(string pStServidor, string pStPuerto);
        /// <summary>
        /// Returns 1 when the server cannot be reached, with the reason in p_txtError.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN,out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma,string pStParams,string pStTipUsua, string pStCodUsua,out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN,out object pDataOUT, out string pStError);
    }
}
