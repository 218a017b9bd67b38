// Stand-in for the application server (not rebuilt): one object per session. Its answers are
// computed from what arrived: the logged-in user, the company and the items sent.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.ServiceModel;
using KNmTraslBD.ServiceReference;

namespace AppServer
{
    public class KNmTraslService : IKNmTraslWCF
    {
        readonly ConcurrentDictionary<string, object> providers;
        string company;

        public KNmTraslService(ConcurrentDictionary<string, object> providers)
        {
            this.providers = providers;
        }

        public string User { get; private set; }

        void CheckSession()
        {
            if (User == null) throw new FaultException("Sesión no iniciada");
        }

        object[] Answer(object[] items) => new object[] { User, company }.Concat(items ?? new object[0]).ToArray();

        int Answer(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            CheckSession();
            pDataOUT = Answer(pDataIN);
            pStError = "";
            return pDataIN?.Length ?? 0;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string user = pDataIN?.Length > 0 ? pDataIN[0] as string : null;
            pDataOUT = null;
            if (string.IsNullOrEmpty(user))
            {
                pStError = "Usuario no válido: ingrese el usuario";
                return 1;
            }
            User = user;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            CheckSession();
            company = pDataIN?.Length > 0 ? pDataIN[0] as string : null;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT) => Answer(pDataIN, out pDataOUT, out _);

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError) => Answer(pDataIN, out pDataOUT, out pStError);

        public int Procesar(object[] pDataIn, out object[] pDataOut, out string pStError) => Answer(pDataIn, out pDataOut, out pStError);

        public int Progreso(object[] pDataIn, out object[] pDataOut, out string pStError) => Answer(pDataIn, out pDataOut, out pStError);

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT) =>
            Answer(pArrPrograma, out pDataOUT, out _);

        public int GenerarRMT(object[] pDataIN)
        {
            CheckSession();
            return pDataIN?.Length ?? 0;
        }

        public void ActualizarSalidas(string pStCodProg) => CheckSession();

        public DateTime BuscarFechaServidor()
        {
            CheckSession();
            return DateTime.Now;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            CheckSession();
            providers[ProviderName] = Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            CheckSession();
            RecsOut = Count;
            return providers.TryGetValue(ProviderName, out object data) ? data : null;
        }

        public object AS_GetProviderNames()
        {
            CheckSession();
            return string.Join(";", providers.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            CheckSession();
            return new object[] { ProviderName, OwnerData };
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            CheckSession();
            return new object[] { ProviderName, Row, RequestType, OwnerData };
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            CheckSession();
            return new object[] { ProviderName }.Concat(Data ?? new object[0]).ToArray();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            CheckSession();
            Params = new object[] { ProviderName, CommandText, Params };
        }
    }
}
