namespace KSoInfarBD.ServiceReference {
    using System;
    using System.CodeDom.Compiler;
    using System.ServiceModel;

    
    [ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKSoInfarWCF", SessionMode=SessionMode.Required)]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IKSoInfarWCF {
        
        [OperationContractAttribute(Action="http://kactus/IKSoInfarWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKSoInfarWCF/AS_ApplyUpdatesResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKSoInfarWCF/AS_GetRecords", ReplyAction="http://kactus/IKSoInfarWCF/AS_GetRecordsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKSoInfarWCF/AS_DataRequest", ReplyAction="http://kactus/IKSoInfarWCF/AS_DataRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [OperationContractAttribute(Action="http://kactus/IKSoInfarWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKSoInfarWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        
        [OperationContractAttribute(Action="http://kactus/IKSoInfarWCF/AS_GetParams", ReplyAction="http://kactus/IKSoInfarWCF/AS_GetParamsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKSoInfarWCF/AS_RowRequest", ReplyAction="http://kactus/IKSoInfarWCF/AS_RowRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKSoInfarWCF/AS_Execute", ReplyAction="http://kactus/IKSoInfarWCF/AS_ExecuteResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKSoInfarWCF/ProgramLogin", ReplyAction="http://kactus/IKSoInfarWCF/ProgramLoginResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [OperationContractAttribute(Action="http://kactus/IKSoInfarWCF/Generic", ReplyAction="http://kactus/IKSoInfarWCF/GenericResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        [OperationContractAttribute(Action="http://kactus/IKSoInfarWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKSoInfarWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        [OperationContractAttribute(Action="http://kactus/IKSoInfarWCF/ActualizarSalidas", ReplyAction="http://kactus/IKSoInfarWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [OperationContractAttribute(Action="http://kactus/IKSoInfarWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKSoInfarWCF/BuscarPathProgramaArregloResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [OperationContractAttribute(Action="http://kactus/IKSoInfarWCF/GenerarRMT", ReplyAction="http://kactus/IKSoInfarWCF/GenerarRMTResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);
        
        [OperationContractAttribute(Action="http://kactus/IKSoInfarWCF/AsignaEmpresa", ReplyAction="http://kactus/IKSoInfarWCF/AsignaEmpresaResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        [OperationContractAttribute(Action="http://kactus/IKSoInfarWCF/EjecutarSQL", ReplyAction="http://kactus/IKSoInfarWCF/EjecutarSQLResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
