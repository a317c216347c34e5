/*
 * Declares the COM-visible interface through which COM clients reach the service operations. Array
 * arguments are typed as plain object, so they cross COM as variants.
 */
using System;
using System.Runtime.InteropServices;

namespace KSoInfarBD
{
    /// <summary>
    /// This fixed Guid is the interface identity COM clients bind to, so changing it breaks
    /// existing early-bound callers.
    /// </summary>
    [Guid("02ED88B2-AF78-4E1A-A4C9-1C57D10ACDCE")]
    [ComVisible(true)]
    public interface IKSoInfar
    {
        void Set_Appserver(string hostPort, string service);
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
