/*
 * Declares the COM-visible contract for the setup, login and utility calls that AppServerProxy
 * adds beyond the IAppServer data calls.
 */
using System;
using System.Runtime.InteropServices;


namespace KactusAppServerClient
{
    /// <summary>
    /// The fixed Guid keeps this interface's identity stable for COM clients each time the assembly
    /// is rebuilt.
    /// </summary>
    [ComVisible(true),
    Guid("0976BA82-72AD-4E82-9ED3-54F7727C0B16")]
    public interface IAppServerProxy
    {
        void Set_Appserver(string pStServidor, string pStServicio);
        int ProgramLogin(Object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
