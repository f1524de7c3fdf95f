namespace KGnAdestBD.ServiceReference {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKGnAdestWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IKGnAdestWCF {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKGnAdestWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKGnAdestWCF/AS_ApplyUpdatesResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKGnAdestWCF/AS_GetRecords", ReplyAction="http://kactus/IKGnAdestWCF/AS_GetRecordsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKGnAdestWCF/AS_DataRequest", ReplyAction="http://kactus/IKGnAdestWCF/AS_DataRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKGnAdestWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKGnAdestWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKGnAdestWCF/AS_GetParams", ReplyAction="http://kactus/IKGnAdestWCF/AS_GetParamsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKGnAdestWCF/AS_RowRequest", ReplyAction="http://kactus/IKGnAdestWCF/AS_RowRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKGnAdestWCF/AS_Execute", ReplyAction="http://kactus/IKGnAdestWCF/AS_ExecuteResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        /// <summary>
        /// Establish communication with the web server and verify user and password
        /// </summary>
        /// <param name="pDataIN">pArParams[0]: User Name, pArParams[1]: Requested password</param>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKGnAdestWCF/ProgramLogin", ReplyAction="http://kactus/IKGnAdestWCF/ProgramLoginResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKGnAdestWCF/Generic", ReplyAction="http://kactus/IKGnAdestWCF/GenericResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKGnAdestWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKGnAdestWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKGnAdestWCF/ActualizarSalidas", ReplyAction="http://kactus/IKGnAdestWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKGnAdestWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKGnAdestWCF/BuscarPathProgramaArregloResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKGnAdestWCF/GenerarRMT", ReplyAction="http://kactus/IKGnAdestWCF/GenerarRMTResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);
        
        /// <summary>
        /// Sets the session
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKGnAdestWCF/AsignaEmpresa", ReplyAction="http://kactus/IKGnAdestWCF/AsignaEmpresaResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        /// <summary>
        /// Esta function ejecuta una SQL
        /// </summary>
        /// <param name="pDataIN">[0]:CodProg |[1]:Filtro |[2]:Fields |[3]:Parametros |[4]:Orden</param>
        /// <param name="pDataOUT">DataSet</param>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKGnAdestWCF/EjecutarSQL", ReplyAction="http://kactus/IKGnAdestWCF/EjecutarSQLResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
