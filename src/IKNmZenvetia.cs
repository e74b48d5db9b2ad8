/*
 * Declares the dual COM contract through which COM clients reach the WCF data service. Parameters
 * are untyped objects; the implementation expects object arrays in most of them. Set_Appserver
 * opens the channel and ProgramLogin logs in on it.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using Midas;

namespace KNmZenvetiaBD
{
    [ComVisible(true)]
    [Guid("054FD8ED-BE57-4992-AFF0-4B1E79FA2654")]

    public interface IKNmZenvetia
    {
        /// <summary>
        /// Must run before any other member, because it creates the channel that every other call
        /// uses.
        /// </summary>
        void Set_Appserver(string server, string service);

        //Autenticación a la BD
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        //Genéricos
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);

        //Buscar el path del programa
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua,
            out object pDataOUT);
        //Generar RMT
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
