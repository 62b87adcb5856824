using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.ServiceModel;

namespace KNmIcfamBD.ServiceReference
{
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmIcfamWCF", SessionMode=SessionMode.Required)]
    public interface IKNmIcfamWCF
    {

        [OperationContract(Action="http://kactus/IKNmIcfamWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmIcfamWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [OperationContract(Action="http://kactus/IKNmIcfamWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmIcfamWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        [OperationContract(Action="http://kactus/IKNmIcfamWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmIcfamWCF/AS_DataRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);

        [OperationContract(Action="http://kactus/IKNmIcfamWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmIcfamWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        [OperationContract(Action="http://kactus/IKNmIcfamWCF/AS_GetParams", ReplyAction="http://kactus/IKNmIcfamWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [OperationContract(Action="http://kactus/IKNmIcfamWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmIcfamWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [OperationContract(Action="http://kactus/IKNmIcfamWCF/AS_Execute", ReplyAction="http://kactus/IKNmIcfamWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [OperationContract(Action="http://kactus/IKNmIcfamWCF/ProgramLogin", ReplyAction="http://kactus/IKNmIcfamWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContract(Action="http://kactus/IKNmIcfamWCF/Generic", ReplyAction="http://kactus/IKNmIcfamWCF/GenericResponse")]
        [ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [OperationContract(Action="http://kactus/IKNmIcfamWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmIcfamWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();

        [OperationContract(Action="http://kactus/IKNmIcfamWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmIcfamWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [OperationContract(Action="http://kactus/IKNmIcfamWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmIcfamWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [OperationContract(Action="http://kactus/IKNmIcfamWCF/GenerarRMT", ReplyAction="http://kactus/IKNmIcfamWCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);

        [OperationContract(Action="http://kactus/IKNmIcfamWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmIcfamWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [OperationContract(Action="http://kactus/IKNmIcfamWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmIcfamWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
