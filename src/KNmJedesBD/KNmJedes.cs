/*
 * Exposes to COM clients a proxy that forwards each provider-style data call and each application
 * call to a session-based WCF service, converting COM variants into the object arrays the service
 * contract expects. Set_Appserver builds the channel from a server and port, and ProgramLogin
 * stores the login payload that InicializaServer replays, along with the saved endpoint, to
 * rebuild the session after a lost connection. Some methods retry once after that rebuild. Other
 * failures reach the COM caller as COMException, mostly carrying the exception type name or a
 * fixed inactivity notice.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using KactusDiscovery;
using KNmJedesBD.ServiceReference;

namespace KNmJedesBD
{
    /// <summary>
    /// AutoDual exposes every public member, including the IAppServer methods, on a COM class
    /// interface, and the ProgId lets COM clients create the object by name.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("428AF956-A034-4982-8E17-140C7A3930F4")]
    [ProgId("KNmJedesBD.KNmJedes")]
    public class KNmJedes : IKNmJedes, Midas.IAppServer, IDisposable {

        /// <summary>
        /// WCF channel proxy created by Set_Appserver and replaced on every reconnect; it stays
        /// null until Set_Appserver runs, so a call made before then fails inside its try block and
        /// reaches the caller as a COMException.
        /// </summary>
        private IAppServerService      com;

        /// <summary>
        /// Fixed user-facing text about session inactivity, appended to the exception type name
        /// when a method gives up on a communication or timeout failure instead of reconnecting.
        /// </summary>
        private string Message="El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Creates no channel; Set_Appserver must run before any service call, and ProgramLogin
        /// before a reconnect has a login to replay.
        /// </summary>
        public KNmJedes() {
        }

        /// <summary>
        /// Rebuilds the session: a new channel from the saved server and port, then a repeat of the
        /// last ProgramLogin payload. ProgramLogin turns a communication or timeout failure into
        /// return code 1, so a login that cannot reach the server surfaces here as a COMException
        /// carrying its message, and the caller's retry is never attempted.
        /// </summary>
        private void InicializaServer() {        
              this.Set_Appserver(g_servidor, g_puerto);
              if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror)==1) {
                   throw new COMException(g_Txterror);              
              }     
        }

        /// <summary>
        /// Login payload saved by ProgramLogin so InicializaServer can replay it; the two out
        /// fields below only receive the replayed login's results.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        private string g_servidor;
        private string g_puerto;
        /// <summary>
        /// Stores the endpoint so InicializaServer can reconnect to it, and replaces com with a
        /// channel built by ServiceWrapper for that server and port.
        /// </summary>
        public void Set_Appserver(string pStServidor, string pStPuerto) {
            g_servidor = pStServidor;
            g_puerto = pStPuerto;
            com = new ServiceWrapper<KNmJedesBD.ServiceReference.IAppServerService>(pStServidor, pStPuerto).Channel;
        }

        #region Servidor de datos Datasnap
        /*LONG __stdcall AS_ApplyUpdates (BSTR ProviderName, OLEVariant Delta, 
          LONG MaxErrors,LONG * ErrorCount,OLEVariant & OwnerData, OLEVariant & Get_AS_ApplyUpdates); */
        public object AS_ApplyUpdates(string ProviderName,  object Delta,  int MaxErrors, out int ErrorCount, ref object OwnerData){
            // FaultException derives from CommunicationException, so it must be caught first;
            // otherwise an error reported by the service would trigger a reconnect and a second
            // submission of the same delta.
            try {
              object rc1= com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
              // A null result is returned as DBNull so the COM caller receives a Null variant
              // rather than an Empty one.
              if (rc1==null) {
                 return DBNull.Value;
              }
              return rc1;
            }
            catch (FaultException exception) {
              throw new COMException(exception.Message);
            }
            catch (CommunicationException exception) {
               // One retry after rebuilding the session; the retry sits outside any try block, so
               // a second failure reaches the COM caller as the unwrapped WCF exception.
               InicializaServer();
               object rc2= com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
               if (rc2==null) {
                 return DBNull.Value;
               }
               return rc2;
            }
            catch (TimeoutException exception) {
               // TimeoutException is not a CommunicationException, so it needs its own handler; it
               // takes the same reconnect-and-retry path.
               InicializaServer();
               object rc2= com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
               if (rc2==null) {
                 return DBNull.Value;
               }
               return rc2;
            }
            catch (Exception exception) {
              // Any other failure, such as a cast or argument error, is reported with its full
              // type name prefixed directly to the message, with no separator.
              throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        /*LONG __stdcall AS_GetRecords (BSTR ProviderName, LONG Count, LONG * RecsOut, LONG Options,
              BSTR CommandText, OLEVariant & Params, OLEVariant & OwnerData ,
             OLEVariant &AS_GetRecords);*/
        public object AS_GetRecords(string ProviderName,  int Count,  out int RecsOut,  int Options,  string CommandText, 
                                    ref object Params,  ref object OwnerData){
            // Normalizes COM inputs so the service gets a non-null command; a DBNull parameter set
            // becomes an empty string, which the next step wraps.
            if (CommandText==null) {
                CommandText="";
            }
            if (Params is DBNull) {
                Params="";
            }

            object[] parametros;
            // An incoming object array is sent as is; any other single value is wrapped in a
            // one-element array. For example, DBNull becomes [""] and an integer 5 becomes [5].
            if (Params is object[] && !(Params is DBNull)) {   
                parametros=(object[]) Params;
            }
            else {   
                parametros=new object[1];
                parametros[0]=Params;
            }  
            try {
              object rc1= com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
              // On success the ref Params handed back to the COM caller is reset to an empty
              // string, so any parameter values the service returns in parametros are not passed
              // on.
              Params=""; 
              return rc1;
            }
            catch (FaultException exception) {
              throw new COMException(exception.Message);
            }
            catch (CommunicationException exception) {
               // Reconnects and retries once with the same parameter array; a failure of the retry
               // is not caught here.
               InicializaServer();
               object rc2= com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
               Params=""; 
               return rc2;
            }
            catch (TimeoutException exception) {
               InicializaServer();
               object rc2= com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
               Params=""; 
               return rc2;
            }
            catch (Exception exception) {
              throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        /* 
           OLEVariant __stdcall AS_DataRequest (BSTR ProviderName, 
                                       OLEVariant  Data, OLEVariant & Get_AS_DataRequest);
        */
        public object AS_DataRequest(string ProviderName, object Data) {
            // The cast happens before the try block, so Data that is neither DBNull nor an object
            // array escapes as an InvalidCastException rather than a COMException; DBNull becomes
            // the one-element array [""].
            object[] parametros;
            if (!(Data is DBNull)) {
                parametros=(object[]) Data;   
            } 
            else {
                parametros=new object[1];
                parametros[0]="";     
            }
            try {
              return com.AS_DataRequest(ProviderName, parametros);
            }
            catch (FaultException exception) {
              throw new COMException(exception.Message);
            }
            catch (CommunicationException exception) {
              // Only communication failures are retried here; a timeout is reported with the
              // inactivity notice instead.
              InicializaServer();
              return com.AS_DataRequest(ProviderName, parametros);
            }
            catch (TimeoutException exception) {
              throw new COMException(exception.GetType().FullName+ Message);
            }
            catch (Exception exception) {
              throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }      
        /* LONG __stdcall AS_GetProviderNames (OLEVariant & Get_AS_GetProviderNames);        */
        public object AS_GetProviderNames() {
            try {
              return com.AS_GetProviderNames();
            }
            catch (FaultException exception) {
              throw new COMException(exception.Message);
            }
            catch (CommunicationException exception) {
               // Same single reconnect-and-retry as AS_DataRequest; the provider list comes from
               // the rebuilt session.
               InicializaServer();
               return com.AS_GetProviderNames();
            }
            catch (TimeoutException exception) {
              throw new COMException(exception.GetType().FullName+ Message);
            }
            catch (Exception exception) {
              throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        /* LONG __stdcall AS_GetParams (BSTR ProviderName, OLEVariant & OwnerData, 
               OLEVariant & Get_AS_GetParams); */
        public object AS_GetParams(string ProviderName,  ref object OwnerData) {
            try {
              return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException exception) {
              throw new COMException(exception.Message);
            }
            catch (CommunicationException exception) {
               InicializaServer();
               return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException exception) {
              throw new COMException(exception.GetType().FullName+ Message);
            }
            catch (Exception exception) {
              throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }
        
        /* LONG  __stdcall AS_RowRequest (BSTR ProviderName, OLEVariant Row, 
               LONG RequestType, OLEVariant & OwnerData, OLEVariant & Get_AS_RowRequest); */
        public object AS_RowRequest(string ProviderName,  object Row,  int RequestType, 
                                    ref object OwnerData)  {    
            try {
              return com.AS_RowRequest(ProviderName,Row, RequestType, ref OwnerData);
            }
            catch (FaultException exception) {
              throw new COMException(exception.Message);
            }
            catch (CommunicationException exception) {
               InicializaServer();
               return com.AS_RowRequest(ProviderName,Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException exception) {
              throw new COMException(exception.GetType().FullName+ Message);
            }
            catch (Exception exception) {
              throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }
        
        /* void __stdcall AS_Execute (BSTR ProviderName, BSTR CommandText, 
                                   OLEVariant & Params, OLEVariant & OwnerData); */
        public void AS_Execute(string ProviderName, string CommandText,
                               ref object Params,ref object OwnerData) {
            try {
              com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException exception) {
              throw new COMException(exception.Message);
            }
            catch (CommunicationException exception) {
               // Unlike the other provider calls, a communication failure is not retried here but
               // passed on with its own message.
               throw new COMException(exception.Message);
            }
            catch (TimeoutException exception) {
              throw new COMException(exception.GetType().FullName+ Message);
            }
            catch (Exception exception) {
              throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }
        #endregion

        /* int _stdcall ProgramLogin (OLEVariant p_data_in, OLEVariant * p_data_out, BSTR string & p_txtError); */
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError) {  
            try {
              // g_data_in is saved before the cast and the call, so even a login that fails
              // becomes what InicializaServer replays later.
              g_data_in=p_data_in;
              object[] P_data_in=(object[]) p_data_in;
              object[] P_data_out;
              // Returns the service's code unchanged; InicializaServer treats 1 as a failed login.
              int rc= com.ProgramLogin(P_data_in, out P_data_out, out p_txtError);
              p_data_out=P_data_out;        
              return rc;
            }
            catch (FaultException exception) {
              throw new COMException(exception.Message);
            }
            catch (CommunicationException exception) {
              // Transport failures do not throw: they return 1 with a boxed 0 as output and the
              // exception message as error text, which is the shape InicializaServer checks for.
              p_data_out=0; 
              p_txtError=exception.Message; 
              return 1;    
            }
            catch (TimeoutException exception) {
              p_data_out=0; 
              p_txtError=exception.Message; 
              return 1;    
            }
            catch (Exception exception) {
               // Unlike most methods, the type name is not included in this message.
               throw new COMException(exception.Message);
            }
        }

        /* int _stdcall Generic (OLEVariant  pDataIN,OLEVariant * pDataOUT); */
        public int Generic(object pDataIN,out object pDataOUT) {
            object [] dato;
            // A DBNull input is sent as [""]; any other non-array value fails the cast before the
            // try block and escapes as InvalidCastException.
            if ((pDataIN is DBNull)) {
               dato=new object [1];
               dato[0]="";
            } else {
               dato=(object[])pDataIN;
            }
            try {
              object[] P_dataOut;
              int rc=com.Generic(dato,out P_dataOut);  
              pDataOUT=P_dataOut;        
              return rc;
            }
            catch (FaultException exception) {
              throw new COMException(exception.Message); 
            }
            catch (CommunicationException exception) {
              // Generic does not reconnect; a transport failure or timeout is reported as the type
              // name followed by the inactivity notice.
              throw new COMException(exception.GetType().FullName+ Message);
            }
            catch (TimeoutException exception) {
              throw new COMException(exception.GetType().FullName+ Message);
            }
            catch (Exception exception) {
              throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        /* DATE _stdcall BuscarFechaServidor (); */
        public DateTime BuscarFechaServidor() {
            // Returns the service's clock value; this and the later methods separate the type name
            // from the text with two spaces, unlike the provider calls above.
            try {
              return com.BuscarFechaServidor();
            }
            catch (FaultException exception) {
              throw new COMException(exception.Message); 
            }
            catch (CommunicationException exception) {
              throw new COMException(exception.GetType().FullName+  "  " + Message);
            }
            catch (TimeoutException exception) {
              throw new COMException(exception.GetType().FullName+  "  " + Message);
            }
            catch (Exception exception) {
              throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }
                
        /* void _stdcall ActualizarSalidas (BSTR pStCodProg); */
        public void ActualizarSalidas(string pStCodProg) {   
            try {
              com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException exception) {
              throw new COMException(exception.Message); 
            }
            catch (CommunicationException exception) {
              throw new COMException(exception.GetType().FullName+  "  " + Message);
            }
            catch (TimeoutException exception) {
              throw new COMException(exception.GetType().FullName+  "  " + Message);
            }
            catch (Exception exception) {
              throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        /* void _stdcall BuscarPathProgramaArreglo (OLEVariant pArrPrograma, BSTR pStParams, BSTR pStTipUsua, BSTR pStCodUsua, OLEVariant * pDataOUT);*/
        public void BuscarPathProgramaArreglo(object pArrPrograma,string pStParams,string pStTipUsua, string pStCodUsua,out object pDataOUT) {  
            try {
              // The cast is inside the try, so a non-array program list is reported as a
              // COMException naming InvalidCastException.
              object[] Parray=(object[]) pArrPrograma;
              object[] P_dataOut;
              com.BuscarPathProgramaArreglo(Parray, pStParams, pStTipUsua, pStCodUsua, out P_dataOut);   
              pDataOUT=P_dataOut;
            }
            catch (FaultException exception) {
              throw new COMException(exception.Message); 
            }
            catch (CommunicationException exception) {
              throw new COMException(exception.GetType().FullName+  "  " + Message);
            }
            catch (TimeoutException exception) {
              throw new COMException(exception.GetType().FullName+  "  " + Message);
            }
            catch (Exception exception) {
              throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }     

        /* int _stdcall GenerarRMT (OLEVariant  pDataIN); */  
        public int GenerarRMT(object pDataIN) {
             try {
               // Returns the service's result code unchanged; no reconnect is attempted on any
               // failure.
               object[] dato=(object[])pDataIN;
               int rc=com.GenerarRMT(dato);  
               return rc;
             }
             catch (FaultException exception) {
               throw new COMException(exception.Message); 
             }
             catch (CommunicationException exception) {
               throw new COMException(exception.GetType().FullName+  "  " + Message);
             }
             catch (TimeoutException exception) {
               throw new COMException(exception.GetType().FullName+  "  " + Message);
             }
             catch (Exception exception) {
               throw new COMException(exception.GetType().FullName + "  " + exception.Message);
             }
        }

        /* void _stdcall AsignaEmpresa (OLEVariant pDataIN);*/
        public void AsignaEmpresa(object pDataIN) {
            try {
               // No reconnect is attempted; the array is passed to the service as received.
               object [] parametros=(object[]) pDataIN;
               com.AsignaEmpresa(parametros);       
            }
            catch (FaultException exception) {
              throw new COMException(exception.Message); 
            }
            catch (CommunicationException exception) {
              throw new COMException(exception.GetType().FullName+  "  " + Message);
            }
            catch (TimeoutException exception) {
              throw new COMException(exception.GetType().FullName+  "  " + Message);
            }
            catch (Exception exception) {
              throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }        

        /* int _stdcall EjecutarSQL (OLEVariant pDataIN, OLEVariant * pDataOUT, BSTR string & pStError); */
        public int EjecutarSQL(object pDataIN,out object pDataOUT, out string pStError) {
              try {           
                 // The catch blocks below recast pDataIN because variables declared in a try block
                 // are not in scope in its catch blocks.
                 object [] parametros=(object[]) pDataIN;
                 object[] P_dataOut;
                 int rc=com.EjecutarSQL(parametros, out P_dataOut, out pStError);              
                 pDataOUT=P_dataOut;             
                 return rc;             
              }
              catch (FaultException exception) {
                throw new COMException(exception.Message); 
              }
              catch (CommunicationException exception) {
                  // Rebuilds the session and reruns the statement once, as AS_ApplyUpdates and
                  // AS_GetRecords do; a failure of the retry reaches the caller unwrapped.
                  InicializaServer();
                  object [] parametros2=(object[]) pDataIN;
                  object[] P_dataOut2;
                  int rc2=com.EjecutarSQL(parametros2, out P_dataOut2, out pStError);              
                  pDataOUT=P_dataOut2;             
                  return rc2;
              }
              catch (TimeoutException exception) {
                 InicializaServer();
                 object [] parametros3=(object[]) pDataIN;
                 object[] P_dataOut3;
                 int rc3=com.EjecutarSQL(parametros3, out P_dataOut3, out pStError);              
                 pDataOUT=P_dataOut3;             
                 return rc3;
              }
              catch (Exception exception) {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + exception.Message); 
              }
        }        

        #region Metodos COPIA CLIENTE       
        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Closes the channel when it is usable; a faulted WCF channel must be aborted instead,
        /// since Close on it throws.
        /// </summary>
        public void Dispose()  {
          if (com != null) {
             if (((IClientChannel)com).State==CommunicationState.Faulted) {
                ((IClientChannel)com).Abort();
             } else  {
                ((IClientChannel)com).Close();
             }
          }
        }
        #endregion
    } 
}
