using System;
using System.Runtime.InteropServices;
using System.ServiceModel;


namespace KNmRtranBD.ServiceReference
{
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmRtranWCF", SessionMode=SessionMode.Required)]
    public interface IKNmRtranWCF
    {
        
        [OperationContract(Action = "http://kactus/IKNmRtranWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmRtranWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        [OperationContract(Action = "http://kactus/IKNmRtranWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmRtranWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        [OperationContract(Action = "http://kactus/IKNmRtranWCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmRtranWCF/AS_DataRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [OperationContract(Action = "http://kactus/IKNmRtranWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmRtranWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        
        [OperationContract(Action = "http://kactus/IKNmRtranWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmRtranWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [OperationContract(Action = "http://kactus/IKNmRtranWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmRtranWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        [OperationContract(Action = "http://kactus/IKNmRtranWCF/AS_Execute", ReplyAction = "http://kactus/IKNmRtranWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        [OperationContract(Action = "http://kactus/IKNmRtranWCF/ProgramLogin", ReplyAction = "http://kactus/IKNmRtranWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [OperationContract(Action = "http://kactus/IKNmRtranWCF/Generic", ReplyAction = "http://kactus/IKNmRtranWCF/GenericResponse")]
        [ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        [OperationContract(Action = "http://kactus/IKNmRtranWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKNmRtranWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        [OperationContract(Action = "http://kactus/IKNmRtranWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKNmRtranWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [OperationContract(Action = "http://kactus/IKNmRtranWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKNmRtranWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [OperationContract(Action = "http://kactus/IKNmRtranWCF/GenerarRMT", ReplyAction = "http://kactus/IKNmRtranWCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);


        [OperationContract(Action = "http://kactus/IKNmRtranWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmRtranWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);


        [OperationContract(Action = "http://kactus/IKNmRtranWCF/EjecutarSQL", ReplyAction = "http://kactus/IKNmRtranWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);        
    }
}

namespace KNmRtranBD
{
    [ComVisible(true)]
    [Guid("74A88C72-8B0F-436E-A69C-37936FD3B4B4")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmRtranBD.KNmRtran")]
    public class KNmRtran : IKNmRtran, Midas.IAppServer, IDisposable
    {
        private KNmRtranBD.ServiceReference.IKNmRtranWCF com;

        object g_data_in;
        object g_data_out;
        string g_Txterror;
        string g_Servidor;
        string g_Servicio;
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        // Constructor
        public KNmRtran()
        {

        }

        private void InicializaServer()
        {
            Set_Appserver(g_Servidor, g_Servicio);

            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        public void Set_Appserver(string valueA, string valueB)
        {
            g_Servidor = valueA;
            g_Servicio = valueB;
            if (com != null)
                ((IClientChannel)com).Abort();
            com = new KactusDiscovery.ServiceWrapper<KNmRtranBD.ServiceReference.IKNmRtranWCF>(valueA, valueB).Channel;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try{    
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return result == null ? DBNull.Value : result;
            }
            
            catch (FaultException e)
                { throw new COMException(e.Message); }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return result == null ? DBNull.Value : result;
            }
            catch (TimeoutException e)
            {
                InicializaServer();
                
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
                { throw new COMException(e.GetType().FullName + e.Message); }

        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {

            if (CommandText == null) CommandText = "";
            if (Params is DBNull) Params = "";
            object[] tmpParams;
            if ((Params is object[]) && !(Params is DBNull))
                tmpParams = (object[])Params;
            else
            {
                tmpParams = new object[] { Params };
            }
            
            try
            {
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref tmpParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (FaultException e)
                { throw new COMException(e.Message); }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref tmpParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref tmpParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception e)
                { throw new COMException(e.GetType().FullName + e.Message); }


        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] tmpData;
            if (!(Data is DBNull))
                tmpData = (object[])Data;
            else
            {
                tmpData = new object[] { "" };
            }
            
            try
            {
                return com.AS_DataRequest(ProviderName, tmpData);
            }
            catch (FaultException e)
                { throw new COMException(e.Message); }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();

                return com.AS_DataRequest(ProviderName, tmpData);
            }
            catch (TimeoutException e)
                { throw new COMException(e.GetType().FullName + Message); }
            catch (Exception e)
                { throw new COMException(e.GetType().FullName + e.Message); }


        }

        public object AS_GetProviderNames()
        {
            
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException e)
                { throw new COMException(e.Message); }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();

                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
                { throw new COMException(e.GetType().FullName + Message); }
            catch (Exception e)
                { throw new COMException(e.GetType().FullName + e.Message); }

        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
                { throw new COMException(e.Message); }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();

                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
                { throw new COMException(e.GetType().FullName + Message); }
            catch (Exception e)
                { throw new COMException(e.GetType().FullName + e.Message); }

        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
                { throw new COMException(e.Message); }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();

                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
                { throw new COMException(e.GetType().FullName + Message); }
            catch (Exception e)
                { throw new COMException(e.GetType().FullName + e.Message); }

        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {

            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
                return;
            }
            catch (FaultException e)
                { throw new COMException(e.Message); }
            catch (System.ServiceModel.CommunicationException e)
                { throw new COMException(e.Message); }
            catch (TimeoutException e)
                { throw new COMException(e.GetType().FullName + Message); }
            catch (Exception e)
                { throw new COMException(e.GetType().FullName + e.Message); }

        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] lvObjIn = (object[])p_data_in;
                object[] lvObjOut;
                int lnResult;
                lnResult = com.ProgramLogin(lvObjIn, out lvObjOut, out p_txtError);
                   
                p_data_out = lvObjOut;

                return lnResult;

            }

            catch (FaultException e)
                { throw new COMException(e.Message); }
            catch (System.ServiceModel.CommunicationException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (Exception e)
                { throw new COMException(e.Message); }

        }
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pdto;
            if (pDataIN is DBNull)
                pdto = new object[] { "" };
            else
                pdto = (object[])pDataIN;

            try
            {
                object[] lvpdtoOut;
                int lnResult;
                lnResult = com.Generic(pdto, out lvpdtoOut);

                pDataOUT = lvpdtoOut;

                return lnResult;

            }

            catch (FaultException e)
                { throw new COMException(e.Message); }
            catch (System.ServiceModel.CommunicationException e)
                { throw new COMException(e.GetType().FullName + Message); }
            catch (TimeoutException e)
                { throw new COMException(e.GetType().FullName + Message); }
            catch (Exception e)
                { throw new COMException(e.GetType().FullName + e.Message); }

        }
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
                { throw new COMException(e.Message); }
            catch (System.ServiceModel.CommunicationException e)
                { throw new COMException(e.GetType().FullName + "  " + Message); }
            catch (TimeoutException e)
                { throw new COMException(e.GetType().FullName + "  " + Message); }
            catch (Exception e)
                { throw new COMException(e.GetType().FullName + "  " + e.Message); }
        }
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
                { throw new COMException(e.Message); }
            catch (System.ServiceModel.CommunicationException e)
                { throw new COMException(e.GetType().FullName + "  " + Message); }
            catch (TimeoutException e)
                { throw new COMException(e.GetType().FullName + "  " + Message); }
            catch (Exception e)
                { throw new COMException(e.GetType().FullName + "  " + e.Message); }
        }
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] lvpArrPrograma = (object[])pArrPrograma;
                object[] lvpdtoOut;

                com.BuscarPathProgramaArreglo(lvpArrPrograma, pStParams, pStTipUsua, pStCodUsua, out lvpdtoOut);

                pDataOUT = lvpdtoOut;
            }
            catch (FaultException e)
                { throw new COMException(e.Message); }
            catch (System.ServiceModel.CommunicationException e)
                { throw new COMException(e.GetType().FullName + "  " + Message); }
            catch (TimeoutException e)
                { throw new COMException(e.GetType().FullName + "  " + Message); }
            catch (Exception e)
                { throw new COMException(e.GetType().FullName + "  " + e.Message); }

        }
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] lvpData = (object[])pDataIN;
                return com.GenerarRMT(lvpData);
            }
            catch (FaultException e)
                { throw new COMException(e.Message); }
            catch (System.ServiceModel.CommunicationException e)
                { throw new COMException(e.GetType().FullName + "  " + Message); }
            catch (TimeoutException e)
                { throw new COMException(e.GetType().FullName + "  " + Message); }
            catch (Exception e)
                { throw new COMException(e.GetType().FullName + "  " + e.Message); }
        }
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] lvpData = (object[])pDataIN;
                com.AsignaEmpresa(lvpData);
            }
            catch (FaultException e)
                { throw new COMException(e.Message); }
            catch (System.ServiceModel.CommunicationException e)
                { throw new COMException(e.GetType().FullName + "  " + Message); }
            catch (TimeoutException e)
                { throw new COMException(e.GetType().FullName + "  " + Message); }
            catch (Exception e)
                { throw new COMException(e.GetType().FullName + "  " + e.Message); }
        }


        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] lvpData = (object[])pDataIN;

                int lnResult;
                object[] lvpdtoOut;

                lnResult = com.EjecutarSQL(lvpData, out lvpdtoOut, out pStError);

                pDataOUT = lvpdtoOut;

                return lnResult;
            }
            catch (FaultException e)
            { throw new COMException(e.Message); }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();

                object[] lvpData = (object[])pDataIN;
                int lnResult;
                object[] lvpdtoOut;

                lnResult = com.EjecutarSQL(lvpData, out lvpdtoOut, out pStError);

                pDataOUT = lvpdtoOut;

                return lnResult;
            }
            catch (TimeoutException e)
            {
                InicializaServer();

                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
                { throw new COMException(e.GetType().FullName + "  " + e.Message); }
        }
        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }

        #region IDisposable Members

        public void Dispose()
        {
            if (this.com != null)
            {
                if (((IClientChannel)this.com).State == System.ServiceModel.CommunicationState.Faulted)
                    ((IClientChannel)this.com).Abort();
                else
                    ((IClientChannel)this.com).Close();
            }


        }

        #endregion

     }
    #region Client_Edition

    [ComVisible(true)]
    [Guid("C98C4F04-9FD2-41B1-A4F7-17C497AB543E")]
    public interface IKNmRtran
    {
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
#endregion
