/*
 * Declares the COM-visible interface, with a fixed GUID, for the connection, login and application
 * calls of the bridge; the AS_ data-provider calls reach COM through Midas.IAppServer, which the
 * class also implements.
 */
using System;
using System.Runtime.InteropServices;

namespace Gateway.Client
{
	[ComVisibleAttribute(true), GuidAttribute( "7529E803-0A19-470D-8ED9-11CE6585E535")]
	public interface IAppServerBridge
	{
        void Set_Appserver(string server, string service);
		int ProgramLogin(object p_data_in, out object p_data_out,out string p_txtError);
		int Generic(object pDataIN,out object pDataOUT);
        
		DateTime BuscarFechaServidor();
		void ActualizarSalidas(string pStCodProg);
		void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua,out object pDataOUT);	
		int GenerarRMT(object pDataIN);		
		void AsignaEmpresa(object pDataIN);
		int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
	}
}
