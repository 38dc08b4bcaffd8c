/*
 * Declares the COM-visible contract, with a fixed interface GUID, that the bridge class
 * implements. Through it COM clients reach login, generic data, SQL and server-date operations,
 * passing loosely typed object parameters.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmRcgraBD
{
    [ComVisible(true)]
    [Guid("9F1F8EC6-7C21-483F-A2C4-E5C4B93F9A5C")]
    public interface IProgramBridge
    {
        void Set_Appserver(string host, string port);
        /// <summary>
        /// Returns an int status. The implementation returns 1 with the exception text when the
        /// channel cannot communicate or times out.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        Int32 EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
