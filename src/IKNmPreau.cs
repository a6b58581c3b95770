/*
 * Declares the COM-visible contract through which a COM client sets the server endpoint, logs in,
 * and then sends generic requests, SQL, date and program-path lookups; array data travels as
 * untyped object parameters that the implementation casts to object arrays.
 */
using System;
using System.Runtime.InteropServices;
using Midas;

namespace KNmPreauBD
{
    [System.Runtime.InteropServices.ComVisible(true)]
    [GuidAttribute("CA170369-1165-427B-B739-0AC6C813093D")]
    public interface IKNmPreau
    {
        void Set_Appserver(string valueA, string valueB);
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
