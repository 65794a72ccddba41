using System;
using System.CodeDom.Compiler;
using System.ServiceModel;

namespace Kactus.ComBridge.ServiceReference
{
    /// <summary>
    /// Interfaz para comunicación por WCF
    /// </summary>
    [ServiceContractAttribute(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKNmMgpnoWCF", SessionMode = SessionMode.Required)]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IAppServerWcf
    {
        /// <summary>
        /// Actualización de los datos
        /// </summary>
        [OperationContract(Action = "http://kactus/IKNmMgpnoWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmMgpnoWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(Object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        /// <summary>
        /// Obtiene los registros y devuelve un dataset o un dato obtenido por medio de una consulta
        /// </summary>
        [OperationContract(Action = "http://kactus/IKNmMgpnoWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmMgpnoWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(Object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        /// <summary>
        /// Solicitud
        /// </summary>
        [OperationContract(Action = "http://kactus/IKNmMgpnoWCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmMgpnoWCF/AS_DataRequestResponse")]
        [ServiceKnownType(typeof(Object[]))]
        object AS_DataRequest(string ProviderName, Object[] Data);

        /// <summary>
        /// Obtiene el nombre del Provedor
        /// </summary>
        [OperationContract(Action = "http://kactus/IKNmMgpnoWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmMgpnoWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        /// <summary>
        /// Utilizado para carga dinámica de los parámetros del query
        /// </summary>
        [OperationContract(Action = "http://kactus/IKNmMgpnoWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmMgpnoWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(Object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        /// <summary>
        /// Obtiene un registro en específico
        /// </summary>
        [OperationContract(Action = "http://kactus/IKNmMgpnoWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmMgpnoWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(Object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        /// <summary>
        /// Ejecuta un query en SQL
        /// </summary>
        [OperationContract(Action = "http://kactus/IKNmMgpnoWCF/AS_Execute", ReplyAction = "http://kactus/IKNmMgpnoWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(Object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        /// <summary>
        /// Metodo que realiza el login y devuelve los programas disponibles para el usuario
        /// </summary>
        [OperationContract(Action = "http://kactus/IKNmMgpnoWCF/ProgramLogin", ReplyAction = "http://kactus/IKNmMgpnoWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(Object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        /// <summary>
        /// Metodo genérico
        /// </summary>
        [OperationContract(Action = "http://kactus/IKNmMgpnoWCF/Generic", ReplyAction = "http://kactus/IKNmMgpnoWCF/GenericResponse")]
        [ServiceKnownType(typeof(Object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        /// <summary>
        /// Metodo para obtener la fecha del servidor
        /// </summary>
        [OperationContract(Action = "http://kactus/IKNmMgpnoWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKNmMgpnoWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();

        /// <summary>
        /// Actualiza las salidas
        /// </summary>
        [OperationContract(Action = "http://kactus/IKNmMgpnoWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKNmMgpnoWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        /// <summary>
        /// Retorna el path del programa
        /// </summary>
        [OperationContract(Action = "http://kactus/IKNmMgpnoWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKNmMgpnoWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(Object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        /// <summary>
        /// Generar la requisición
        /// </summary>
        [OperationContract(Action = "http://kactus/IKNmMgpnoWCF/GenerarRMT", ReplyAction = "http://kactus/IKNmMgpnoWCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(Object[]))]
        int GenerarRMT(object[] pDataIN);

        /// <summary>
        /// Asigna la empresa al Usuario
        /// </summary>
        [OperationContract(Action = "http://kactus/IKNmMgpnoWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmMgpnoWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(Object[]))]
        void AsignaEmpresa(object[] pDataIN);

        /// <summary>
        /// Ejecuta Query dentro del lado de servidor SQL server
        /// </summary>
        [OperationContract(Action = "http://kactus/IKNmMgpnoWCF/EjecutarSQL", ReplyAction = "http://kactus/IKNmMgpnoWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(Object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
