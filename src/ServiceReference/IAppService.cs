using System;
using System.ServiceModel;

namespace Gateway.Client.ServiceReference
{
	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
	[ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmRsnieWCF", SessionMode=SessionMode.Required)]
	public interface IAppService
	{
		
		[OperationContractAttribute(Action="http://kactus/IKNmRsnieWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmRsnieWCF/AS_ApplyUpdatesResponse")]
		[ServiceKnownType(typeof (object[]))]

		object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
	    [OperationContractAttribute(Action = "http://kactus/IKNmRsnieWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmRsnieWCF/AS_GetRecordsResponse")]
		[ServiceKnownType(typeof (object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
		[ServiceKnownType(typeof (object[]))]
        [OperationContractAttribute(Action="http://kactus/IKNmRsnieWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmRsnieWCF/AS_DataRequestResponse")]
		object AS_DataRequest(string ProviderName, object[] Data);
	    [OperationContractAttribute(Action="http://kactus/IKNmRsnieWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmRsnieWCF/AS_GetProviderNamesResponse")]
		object AS_GetProviderNames();

		[OperationContractAttribute(Action="http://kactus/IKNmRsnieWCF/AS_GetParams", ReplyAction="http://kactus/IKNmRsnieWCF/AS_GetParamsResponse")]
		[ServiceKnownType(typeof (object[]))]

		object AS_GetParams(string ProviderName, ref object OwnerData);

        [OperationContractAttribute(Action = "http://kactus/IKNmRsnieWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmRsnieWCF/AS_RowRequestResponse")]
		[ServiceKnownType(typeof (object[]))]
		object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
		[ServiceKnownType(typeof (object[]))]
        [OperationContractAttribute(Action="http://kactus/IKNmRsnieWCF/AS_Execute", ReplyAction="http://kactus/IKNmRsnieWCF/AS_ExecuteResponse")]
		void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
	[ServiceKnownType(typeof (object[]))]
        [OperationContractAttribute(Action="http://kactus/IKNmRsnieWCF/ProgramLogin", ReplyAction="http://kactus/IKNmRsnieWCF/ProgramLoginResponse")]
		int ProgramLogin(object[] pDataIN, out object[] pDataOUT,out string pStError);
	    [OperationContractAttribute(Action="http://kactus/IKNmRsnieWCF/Generic", ReplyAction="http://kactus/IKNmRsnieWCF/GenericResponse")]
		[ServiceKnownType(typeof (object[]))]
		int Generic(object[] pDataIN, out object[] pDataOUT);
	    [OperationContractAttribute(Action="http://kactus/IKNmRsnieWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmRsnieWCF/BuscarFechaServidorResponse")]
		DateTime BuscarFechaServidor();
	    [OperationContractAttribute(Action="http://kactus/IKNmRsnieWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmRsnieWCF/ActualizarSalidasResponse")]
		void ActualizarSalidas(string pStCodProg);
	    [OperationContractAttribute(Action="http://kactus/IKNmRsnieWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmRsnieWCF/BuscarPathProgramaArregloResponse")]
		[ServiceKnownType(typeof (object[]))]
		void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
	    [ServiceKnownType(typeof (object[]))]
        [OperationContractAttribute(Action="http://kactus/IKNmRsnieWCF/GenerarRMT", ReplyAction="http://kactus/IKNmRsnieWCF/GenerarRMTResponse")]
		int GenerarRMT(object[] pDataIN);
	    [OperationContractAttribute(Action="http://kactus/IKNmRsnieWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmRsnieWCF/AsignaEmpresaResponse")]
		[ServiceKnownType(typeof (object[]))]
		void AsignaEmpresa(object[] pDataIN);
	    [OperationContractAttribute(Action="http://kactus/IKNmRsnieWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmRsnieWCF/EjecutarSQLResponse")]
		[ServiceKnownType(typeof (object[]))]
		int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
	}

	
}
