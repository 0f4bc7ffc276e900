/*
 * Declares the COM-visible interface for the connection, login and application calls that
 * AppServerProxy implements beside IAppServer.
 */
namespace ProxyBridge
{
using Midas;
using System;
using System.Runtime.InteropServices;
    using System.ServiceModel;

	[ComVisible(true),
	Guid("618279F7-5B76-42C1-9DE1-94EE5115F81C")]
    public interface IAppServerProxy
    {

        /// <summary>
        /// Must run before the other members, because the implementation builds the service channel
        /// here.
        /// </summary>
        void Set_Appserver(string valueA,string valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        #region "Interfaz IAppServerProxy"
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        #endregion
    }
}
