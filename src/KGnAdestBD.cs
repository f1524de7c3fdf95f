/*
 * Exposes a WCF service to COM clients. The COM-visible class takes Variant-style object
 * arguments, turns them into object[] where the service contract expects arrays, and forwards each
 * call over a channel built by Set_Appserver. Callers must call Set_Appserver first and then
 * ProgramLogin, whose input is kept so that InicializaServer can rebuild the channel and log in
 * again. AS_ApplyUpdates, AS_GetRecords and EjecutarSQL rebuild and repeat the call once after a
 * communication or timeout failure. AS_DataRequest, AS_GetProviderNames, AS_GetParams and
 * AS_RowRequest do this only after a communication failure, and the other methods never retry.
 * Service faults and unexpected errors are rethrown as COMException, and Dispose closes or aborts
 * the channel depending on its state.
 */
namespace KGnAdestBD
{
    using System;
    using System.Runtime.InteropServices;
    using KactusDiscovery;
    using System.ServiceModel;


    /// <summary>
    /// COM-facing contract: array arguments are typed as object so a COM caller can pass a Variant,
    /// and the class casts them to object[] before calling the service.
    /// </summary>
    [ComVisible(true)]
    [Guid("473263D9-A0C7-47AD-8822-F786456BDE31")]
    public interface IKGnAdest
    {
        /// <summary>
        /// Must run before any other call, because it creates the channel every other member uses;
        /// its two values are also kept for later rebuilds.
        /// </summary>
        void Set_Appserver(string pStServidor, string pStServicio);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }

    /// <summary>
    /// Creatable from COM through its ProgId; AutoDual exposes the class members, including the
    /// IAppServer ones, for both early and late binding.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("0FC7F4B0-50DC-42D1-8136-F36BD016ECD9")]
    [ProgId("KGnAdestBD.KGnAdest")]
    public class KGnAdest : IKGnAdest, Midas.IAppServer, IDisposable
    {

        /// <summary>
        /// Text put into COMException messages for communication and timeout failures, in place of
        /// the exception's own message.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Channel to the service; it is null until Set_Appserver runs and is replaced each time
        /// Set_Appserver or InicializaServer runs.
        /// </summary>
        ServiceReference.IKGnAdestWCF com;



        /// <summary>
        /// Last ProgramLogin input, replayed by InicializaServer on a rebuilt channel.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Receive the output and error text of the replayed login; g_Txterror becomes the
        /// exception message when that login returns 1.
        /// </summary>
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Endpoint arguments from the last Set_Appserver call, reused when the channel is rebuilt.
        /// </summary>
        string g_Servidor;
        string g_Servicio;

        /// <summary>
        /// Leaves the channel unset, so a call made before Set_Appserver dereferences null and
        /// reaches the caller as a COMException.
        /// </summary>
        public KGnAdest()
        {

        }


        #region "IAppserver"
        /// <summary>
        /// Battery of IAppServer Interface methods. 
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object AS_ApplyUpdatesValue;
            // FaultException derives from CommunicationException, so its handler must come first;
            // otherwise a service-side fault would trigger a reconnect and a resend.
            try
            {
                AS_ApplyUpdatesValue = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, which COM interop marshals as a Null
                // Variant instead of an Empty one.
                if (AS_ApplyUpdatesValue == null) return DBNull.Value;
                else return AS_ApplyUpdatesValue;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Rebuilds the channel, logs in again and sends the same delta once more; an
                // exception from this second call is not caught by the sibling handlers and leaves
                // the method unwrapped.
                InicializaServer();
                AS_ApplyUpdatesValue = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (AS_ApplyUpdatesValue == null) return DBNull.Value;
                else return AS_ApplyUpdatesValue;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                AS_ApplyUpdatesValue = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (AS_ApplyUpdatesValue == null) return DBNull.Value;
                else return AS_ApplyUpdatesValue;
            }
            catch (Exception ex)
            {
                // Any other error, such as a call on an unset channel, is reported as its type
                // name directly followed by its message.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Retrieve the resulting data after execution as a recordset
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // Turns COM Nulls into usable values before the call: a null command becomes empty,
            // and a DBNull Params becomes an empty string that is wrapped below.
            if (CommandText == null) CommandText = "";
            if (Params is DBNull) Params = "";
            object[] _Params;
            // The contract needs object[]: an array is passed as is and any single value is
            // wrapped. For example, DBNull becomes "" and then [""], and 5 becomes [5].
            if (Params is object[] && !(Params is DBNull))
                _Params = (object[])Params;
            else
            {
                _Params = new object[1];
                _Params[0] = Params;
            }

            object AS_GetRecordsVal;
            try
            {
                AS_GetRecordsVal = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref _Params, ref OwnerData);
                // Params is reset to an empty string, so parameter values the service returns in
                // _Params are not passed back to the COM caller; only RecsOut and OwnerData come
                // back.
                Params = "";
                return AS_GetRecordsVal;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Uses the same single rebuild-and-retry as AS_ApplyUpdates and reuses the array
                // built above.
                InicializaServer();
                AS_GetRecordsVal = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref _Params, ref OwnerData);
                Params = "";
                return AS_GetRecordsVal;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                AS_GetRecordsVal = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref _Params, ref OwnerData);
                Params = "";
                return AS_GetRecordsVal;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Pass DataInput information and retrieve the resulting data from the query as a Variant
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] _Data;

            // This cast runs before the try, so a non-array Data escapes as an
            // InvalidCastException instead of a COMException; a DBNull is replaced by [""].
            if (!(Data is DBNull)) _Data = (object[])Data;
            else
            {
                _Data = new object[1];
                _Data[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, _Data);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Only communication failures rebuild and retry here; a timeout is reported with
                // the inactivity text instead.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, _Data);
            }
            catch (TimeoutException ex)
            {
                // The message is the type name directly followed by Message with no separator,
                // e.g. "System.TimeoutException" and then the inactivity sentence.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Retrieve the list of logical names that are valid as a value for ProviderName
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Takes no arguments, so the retry just repeats the call on the rebuilt, logged-in
                // channel.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Retrieve the parameters defined in a query.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            // Uses the AS_DataRequest pattern: one retry after a rebuild on a communication
            // failure, and none on a timeout.
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Refresh a single row given its position and dataset values.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // Row is forwarded unchanged, with no conversion to an array.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Executes a SQL query and display output parameters with data
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // Never retries; even a communication failure is rethrown at once with its own
                // message, so this method never resends a command.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion
        #region "IKGnAdest"

        /// <summary>
        /// Conecta y validates users
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast and the call, so InicializaServer replays exactly what
                // the caller passed, even an input that fails here.
                g_data_in = p_data_in;

                object[] _pDataIN = (object[])p_data_in;
                object[] _pDataOUT;
                // The service fills the output array and error text, and its status code is
                // returned unchanged.
                int ProgramLoginVal = com.ProgramLogin(_pDataIN, out _pDataOUT, out p_txtError);
                p_data_out = _pDataOUT;

                return ProgramLoginVal;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {

                // Communication and timeout failures do not throw here: the caller gets 0, the
                // output set to 0 and the failure message in p_txtError.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                // This covers a failed cast of a non-array input and an unset channel; only the
                // message is passed on, without the type name.
                throw new COMException(ex.Message);
            }
        }


        /// <summary>
        /// Generic method for executing any procedure in the web service server.
        /// Method for programs that do not have a method defined in the WCF Service
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] _pDataIN;
            // A COM Null becomes [""]. The cast in the other branch is outside the try, so a
            // non-array input escapes as an InvalidCastException.
            if (pDataIN is DBNull)
            {
                _pDataIN = new object[1];
                _pDataIN[0] = "";
            }
            else
            {
                _pDataIN = (object[])pDataIN;
            }
            try
            {
                object[] _pDataOUT;
                int GenericVal = com.Generic(_pDataIN, out _pDataOUT);
                pDataOUT = _pDataOUT;
                return GenericVal;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // No retry here: both communication and timeout failures report the inactivity
                // text, which asks the user to sign in again.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the DateTime the service sends back, with no retry; this and the wrappers after
        /// it join the type name and message with two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // Nothing is returned, so the caller learns of a failure only through a
                // COMException; there is no retry.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array argument becomes a COMException
                // naming System.InvalidCastException.
                object[] _pArrPrograma = (object[])pArrPrograma;
                object[] _pDataOUT;
                com.BuscarPathProgramaArreglo(_pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out _pDataOUT);
                pDataOUT = _pDataOUT;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] _pDataIN = (object[])pDataIN;
                // Returns the service's integer result unchanged; a non-array input is reported
                // the same way as in BuscarPathProgramaArreglo.
                return com.GenerarRMT(_pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Sets the session
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] _pDataIN = (object[])pDataIN;
                // InicializaServer replays only the login, not this call, so what this call sends
                // is not sent again on a rebuilt channel.
                com.AsignaEmpresa(_pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Esta function ejecuta una SQL
        /// </summary>
        /// <param name="pDataIN">[0]:CodProg |[1]:Filtro |[2]:Fields |[3]:Parametros |[4]:Orden</param>
        /// <param name="pDataOUT">DataSet</param>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                // The cast is inside the try, so a non-array input is reported by the last handler
                // together with its type name.
                object[] _pDataIN = (object[])pDataIN;
                object[] _pDataOUT;
                int EjecutarSQLVal = com.EjecutarSQL(_pDataIN, out _pDataOUT, out pStError);
                pDataOUT = _pDataOUT;
                return EjecutarSQLVal;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The try block's locals are out of scope here, so the input is cast again before
                // the single retry on the rebuilt channel.
                object[] _pDataIN = (object[])pDataIN;
                object[] _pDataOUT;
                int EjecutarSQLVal = com.EjecutarSQL(_pDataIN, out _pDataOUT, out pStError);
                pDataOUT = _pDataOUT;
                return EjecutarSQLVal;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] _pDataIN = (object[])pDataIN;
                object[] _pDataOUT;
                int EjecutarSQLVal = com.EjecutarSQL(_pDataIN, out _pDataOUT, out pStError);
                pDataOUT = _pDataOUT;
                return EjecutarSQLVal;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        #endregion

        #region "Drivers"
        /// <summary>
        /// Initializes the server again, it is recommended when it is not possible to communicate with the server after a certain period of time.
        /// </summary>
        private void InicializaServer()
        {
            // Builds a fresh channel from the stored endpoint arguments; the contract requires a
            // session, so the stored login input is replayed on it before the caller retries.
            Set_Appserver(g_Servidor, g_Servicio);
            // Only a return of 1 counts as a failed login and is thrown with the service's error
            // text. A communication or timeout failure during this login comes back as 0, so the
            // caller's retry still goes ahead.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }
        #endregion

        public void Set_Appserver(string pStServidor, string pStServicio)
        {
            // Stored first so InicializaServer can rebuild the channel with the same arguments.
            this.g_Servidor = pStServidor;
            this.g_Servicio = pStServicio;

            // ServiceWrapper builds the typed channel from the two arguments, and every proxy
            // method calls the service through it.
            com = new ServiceWrapper<ServiceReference.IKGnAdestWCF>(pStServidor, pStServicio).Channel;
        }
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public void Dispose()
        {
            // There is nothing to release when Set_Appserver was never called.
            if (com != null)
            {
                // A faulted channel is aborted because Close on a faulted WCF channel throws; any
                // other channel is closed normally.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }



    }
}
