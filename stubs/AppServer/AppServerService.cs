// Stand-in for the application server's service: one object per client session. Providers keep
// their data packets for every session; the user and company belong to the session.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KactusAppServer.ServiceReference;

namespace AppServerStub
{
    // Mono's WCF hands a FaultException's own message to the client only with exception details on.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IAppServerWcf
    {
        static readonly Dictionary<string, object> providers = new Dictionary<string, object>();

        string user, company = "";

        void RequireLogin()
        {
            if (user == null)
                throw new FaultException("La sesión no ha ingresado al servidor");
        }

        object Packet(string providerName)
        {
            RequireLogin();
            lock (providers)
            {
                object packet;
                if (!providers.TryGetValue(providerName, out packet))
                    throw new FaultException("El proveedor " + providerName + " no tiene datos");
                return packet;
            }
        }

        void Keep(string providerName, object packet)
        {
            RequireLogin();
            lock (providers)
                providers[providerName] = packet;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string name = pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            if (name == "")
            {
                pDataOUT = new object[0];
                pStError = "Usuario vacío: ingreso rechazado";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            RequireLogin();
            company = Convert.ToString(pDataIN[0]);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            RequireLogin();
            pDataOUT = new object[] { user, company }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            RequireLogin();
            string statement = pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            if (statement.Trim() == "")
            {
                pDataOUT = new object[0];
                pStError = "Sentencia SQL vacía";
                return 1;
            }
            pDataOUT = new object[] { company, user, statement };
            pStError = "";
            return 0;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            RequireLogin();
            return pDataIN.Length;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            RequireLogin();
            pDataOUT = pArrPrograma.Select(p => (object)(company + "/" + pStTipUsua + "/" + pStCodUsua + "/" + p + "?" + pStParams)).ToArray();
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            RequireLogin();
            Console.WriteLine("Salida del programa " + pStCodProg + " (usuario " + user + ")");
        }

        public DateTime BuscarFechaServidor()
        {
            RequireLogin();
            return DateTime.Now;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Keep(ProviderName, Delta);
            ErrorCount = 0;
            return null;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Keep(ProviderName, Params);
            OwnerData = CommandText;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object packet = Packet(ProviderName);
            RecsOut = Count;
            // OwnerData tells the caller what the provider was asked.
            OwnerData = CommandText.Trim() + "(" + string.Join(",", Params) + ")";
            return packet;
        }

        public object AS_GetProviderNames()
        {
            RequireLogin();
            lock (providers)
                return string.Join(",", providers.Keys.OrderBy(k => k));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Packet(ProviderName);
            return ProviderName + ":" + OwnerData;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Packet(ProviderName);
            OwnerData = RequestType;
            return Row;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Packet(ProviderName);
            return string.Join(",", Data);
        }
    }
}
