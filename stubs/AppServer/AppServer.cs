// Stand-in for the application server that KNmRtranBD.KNmRtran calls: a plain WCF host of the contract
// IKNmRtranWCF on net.tcp, with its providers in memory and an in-memory SQLite database, so that every
// call of the client can run here. It is not the real server and does none of its business.
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.Threading;
using KNmRtranBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KNmRtranBD.Stubs
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmRtranService : IKNmRtranWCF
    {
        // Shared by all sessions
        static readonly Dictionary<string, List<object>> g_providers = new Dictionary<string, List<object>>();
        static readonly Dictionary<string, object> g_params = new Dictionary<string, object>();
        static SqliteConnection g_db;

        string g_user;
        string g_session = Guid.NewGuid().ToString();
        string g_empresa;

        private void Verificar()
        {
            if (g_user == null)
                throw new FaultException("La sesión no ha iniciado sesión en el servidor");
        }

        private List<object> Proveedor(string ProviderName)
        {
            Verificar();
            List<object> lvRecords;
            if (!g_providers.TryGetValue(ProviderName, out lvRecords))
                throw new FaultException("El proveedor " + ProviderName + " no existe");
            return lvRecords;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string lvUser = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as string : null;
            if (string.IsNullOrEmpty(lvUser))
            {
                pDataOUT = new object[0];
                pStError = "Falta el usuario";
                return 1;
            }
            g_user = lvUser;
            pDataOUT = new object[] { g_user, g_session };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Verificar();
            lock (g_providers)
            {
                if (!g_providers.ContainsKey(ProviderName))
                    g_providers[ProviderName] = new List<object>();
                g_providers[ProviderName].Add(Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            lock (g_providers)
            {
                List<object> lvRecords = Proveedor(ProviderName);
                RecsOut = Count == -1 ? lvRecords.Count : Math.Min(Count, lvRecords.Count);
                return string.Join("\n", lvRecords.GetRange(0, RecsOut));
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Verificar();
            return string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            Verificar();
            lock (g_providers)
                return string.Join(",", g_providers.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Verificar();
            object lvParams;
            lock (g_providers)
                return g_params.TryGetValue(ProviderName, out lvParams) ? lvParams : null;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            lock (g_providers)
            {
                List<object> lvRecords = Proveedor(ProviderName);
                int lnRow = Convert.ToInt32(Row);
                return lnRow < lvRecords.Count ? lvRecords[lnRow] : null;
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Verificar();
            lock (g_providers)
                g_params[ProviderName] = Params;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Verificar();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Verificar();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Verificar();
            Console.WriteLine("ActualizarSalidas: " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Verificar();
            pDataOUT = new object[pArrPrograma.Length];
            for (int i = 0; i < pArrPrograma.Length; i++)
                pDataOUT[i] = Path.Combine(Directory.GetCurrentDirectory(), pArrPrograma[i] + ".exe");
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Verificar();
            Console.WriteLine("GenerarRMT: " + string.Join(",", pDataIN));
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Verificar();
            Console.WriteLine("AsignaEmpresa: " + string.Join(",", pDataIN));
            g_empresa = pDataIN[0] as string;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Verificar();
            List<object> lvValues = new List<object>();
            lock (g_providers)
            {
                try
                {
                    if (g_db == null)
                    {
                        g_db = new SqliteConnection("Data Source=:memory:");
                        g_db.Open();
                    }
                    using (SqliteCommand lvCmd = new SqliteCommand((string)pDataIN[0], g_db))
                    {
                        for (int i = 1; i < pDataIN.Length; i++)
                            lvCmd.Parameters.AddWithValue("@p" + i, pDataIN[i]);
                        using (SqliteDataReader lvReader = lvCmd.ExecuteReader())
                            while (lvReader.Read())
                                for (int i = 0; i < lvReader.FieldCount; i++)
                                    lvValues.Add(lvReader.IsDBNull(i) ? null : lvReader.GetValue(i));
                    }
                }
                catch (SqliteException e)
                {
                    pDataOUT = new object[0];
                    pStError = e.Message;
                    return 1;
                }
            }
            pDataOUT = lvValues.ToArray();
            pStError = "";
            return 0;
        }
    }

    public static class AppServer
    {
        public static ServiceHost Start(int port, string service)
        {
            ServiceHost lvHost = new ServiceHost(typeof(KNmRtranService));
            lvHost.AddServiceEndpoint(typeof(IKNmRtranWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://127.0.0.1:" + port + "/" + service);
            lvHost.Open();
            return lvHost;
        }

        public static void Main(string[] args)
        {
            int lnPort = args.Length > 0 ? int.Parse(args[0]) : 8733;
            string lvService = args.Length > 1 ? args[1] : "KNmRtranWCF";
            Start(lnPort, lvService);
            Console.WriteLine("Escuchando en net.tcp://127.0.0.1:" + lnPort + "/" + lvService);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
