// Stand-in for the app server that AppServerComBridge reaches over WCF, a separate program that
// can't be had here. It hosts the contract of src/ServiceReference/IAppServerWcf.cs on
// net.tcp://localhost:PORT/SERVICE and answers each call from its inputs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Kactus.ComBridge.ServiceReference;

namespace AppServer
{
    // Mono sends a FaultException's own text to the client only when exception details are included.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IAppServerWcf
    {
        private string user;
        private readonly List<string> providers = new List<string>();

        private static void Main(string[] args)
        {
            var host = new ServiceHost(typeof(AppServerService));
            host.AddServiceEndpoint(typeof(IAppServerWcf), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + args[0] + "/" + args[1]);
            host.Open();
            Console.WriteLine("Listening on net.tcp://localhost:" + args[0] + "/" + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        private static string Text(object value)
        {
            var items = value as object[];
            return items == null ? Convert.ToString(value) : "[" + string.Join(", ", items.Select(Text)) + "]";
        }

        /// <summary>
        /// Writes the call to the console and refuses it when the session has not logged in.
        /// A provider named by the call is remembered for AS_GetProviderNames.
        /// </summary>
        private void Call(string operation, string provider, params object[] args)
        {
            Console.WriteLine(operation + "(" + string.Join(", ", args.Select(Text)) + ")");
            if (user == null)
                throw new FaultException("Log in first: this session has no user");
            if (provider != null && !providers.Contains(provider))
                providers.Add(provider);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Console.WriteLine("ProgramLogin(" + Text(pDataIN) + ")");
            pDataOUT = pDataIN;
            if (pDataIN.Length == 0 || string.IsNullOrEmpty(Convert.ToString(pDataIN[0])))
            {
                pStError = "The user is missing";
                return 1;
            }
            user = Convert.ToString(pDataIN[0]);
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Call("AS_ApplyUpdates", ProviderName, ProviderName, Delta, MaxErrors, OwnerData);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Call("AS_GetRecords", ProviderName, ProviderName, Count, Options, CommandText, Params, OwnerData);
            RecsOut = Params.Length;
            return ProviderName + ": " + CommandText + " " + Text(Params);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Call("AS_DataRequest", ProviderName, ProviderName, Data);
            return Text(Data);
        }

        public object AS_GetProviderNames()
        {
            Call("AS_GetProviderNames", null);
            return string.Join(",", providers);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Call("AS_GetParams", ProviderName, ProviderName, OwnerData);
            return "Params of " + ProviderName;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Call("AS_RowRequest", ProviderName, ProviderName, Row, RequestType, OwnerData);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Call("AS_Execute", ProviderName, ProviderName, CommandText, Params, OwnerData);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Call("Generic", null, (object)pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Call("BuscarFechaServidor", null);
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Call("ActualizarSalidas", null, pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Call("BuscarPathProgramaArreglo", null, pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Call("GenerarRMT", null, (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Call("AsignaEmpresa", null, (object)pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("EjecutarSQL", null, (object)pDataIN);
            pDataOUT = pDataIN;
            pStError = "";
            return pDataIN.Length;
        }
    }
}
