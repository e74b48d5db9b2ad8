/*
 * Serves MIDAS IAppServer calls and the data-service calls to COM clients by forwarding each call
 * to a WCF channel. On the way it turns COM variants such as DBNull or single values into the
 * object arrays the contract takes, and it rethrows failures as COMException. Set_Appserver must
 * run first: it builds the channel and keeps the server and service arguments. ProgramLogin keeps
 * its input, and InicializaServer uses both saved values to rebuild the channel and replay the
 * login. Seven calls (the first five AS_ methods, AS_RowRequest and EjecutarSQL) do this after a
 * communication error and then retry once; three of them also do it after a timeout. Dispose
 * closes the channel, or aborts it if it has faulted.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;

namespace KNmZenvetiaBD
{
    /// <summary>
    /// AutoDual exposes a dual interface built from the class's public members, and the ProgId lets
    /// COM clients create the class by name.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("8E2CDBE0-75A3-4307-9B3C-4B8DC0CD9FE7")]

    [ProgId("KNmZenvetiaBD.KNmZenvetia")]
    public class KNmZenvetia : IKNmZenvetia, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Channel used by every forwarding method. It stays null until Set_Appserver runs, so an
        /// earlier call fails with a NullReferenceException, which the general catch turns into a
        /// COMException.
        /// </summary>
        private ServiceReference.IKNmZenvetiaWCF com;

        /// <summary>
        /// Login input saved by ProgramLogin, so that InicializaServer can repeat the same login on
        /// a new channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Outputs of a replayed login; g_Txterror becomes the COMException message when the replay
        /// returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;

        /// <summary>
        /// Endpoint arguments kept by Set_Appserver, so that InicializaServer can rebuild the
        /// channel the same way.
        /// </summary>
        private string g_server;
        private string g_service;

        /// <summary>
        /// Spanish text telling the user that the inactivity time ran out and to log in again. It
        /// is appended to the exception type name whenever a timeout or connection loss is reported
        /// instead of retried.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        #region Metodos de la interfaz
        /// <summary>
        /// Forwards the update delta. A null reply becomes DBNull.Value, which COM receives as a
        /// null variant rather than an empty one.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object retArreglo;
            
            try
            {
                retArreglo = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (retArreglo == null)
                    return DBNull.Value;

                return retArreglo;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException) {
                // Rebuild the channel, log in again and retry once. This second call sits outside
                // the try, so anything it throws reaches the caller unconverted.
                InicializaServer();

                retArreglo = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (retArreglo == null)
                    return DBNull.Value;

                return retArreglo;
            }
            catch (TimeoutException)
            {
                InicializaServer();

                retArreglo = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (retArreglo == null)
                    return DBNull.Value;

                return retArreglo;
            }
            catch (Exception ex)
            {
                // The type name and message are joined with no separator, for example the full
                // exception type name followed directly by its text.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Turns the COM arguments into what the contract takes: a null command becomes an empty
        /// string, and Params always travels as an object array.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null) 
                CommandText = "";

            // DBNull becomes an empty string, and the next step wraps it, so the service receives
            // a one-element array holding "".
            if (Params is DBNull)
                Params = "";

            object[] arrValues;

            // An array is passed through as it is; any other value is wrapped, so Params = 5 is
            // sent as { 5 }.
            if (Params is object[])
                arrValues = (object[])Params;
            else
            {
                arrValues = new object[] { Params };
            }

            object retConsulta;

            try
            {
                retConsulta = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrValues, ref OwnerData);
                // Params is reset to an empty string on return, so the caller never sees values
                // the service wrote back into arrValues.
                Params = "";
                return retConsulta;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException) {

                // Same reconnect and single retry as AS_ApplyUpdates, reusing the arrValues
                // already built.
                InicializaServer();

                retConsulta = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrValues, ref OwnerData);
                Params = "";
                return retConsulta;
            }
            catch (TimeoutException)
            {
                InicializaServer();

                retConsulta = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrValues, ref OwnerData);
                Params = "";
                return retConsulta;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Data must be DBNull or an object array. Any other value fails the cast, which runs
        /// before the try and so is not turned into a COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {

            object[] arrValues;

            if (!(Data is DBNull))
                arrValues = (object[])Data;
            else
            {
                // DBNull is sent as a one-element array holding an empty string.
                arrValues = new object[] { "" };
            }

            try
            {
                return com.AS_DataRequest(ProviderName, arrValues);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Only a communication error is retried here; a timeout is reported below with the
                // inactivity text.
                InicializaServer();

                return com.AS_DataRequest(ProviderName, arrValues);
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
        /// Retries once after a communication error, and reports a timeout with the inactivity
        /// text.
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
            catch (CommunicationException) {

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
        /// Same handling as AS_GetProviderNames; OwnerData is passed through by reference in both
        /// directions.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException) {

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
        /// Same handling as AS_GetParams: retry on a lost connection, report on a timeout.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException) {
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
        /// Has no retry: even a communication error is only reported, using its own message instead
        /// of the inactivity text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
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

        #region Metodos del Service
        /// <summary>
        /// The input is stored before the cast so that InicializaServer can replay this login. A
        /// non-array input still throws InvalidCastException here, which is reported as a
        /// COMException.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in; 
                object[] data_in = (object[])p_data_in; 
                object[] data_out;

                int retorno = com.ProgramLogin(data_in, out data_out, out p_txtError);
                p_data_out = data_out;
                return retorno;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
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
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// DBNull input is sent as { "" }; any other value must be an object array, and that cast
        /// runs before the try.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] data_in;

            if (pDataIN is DBNull)
            {
                data_in = new object[] { "" };
            }
            else
                data_in = (object[])pDataIN; 

            try
            {
                object[] data_out;

                int retorno = com.Generic(data_in, out data_out);
                pDataOUT = data_out;
                return retorno;

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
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
        /// Returns the server's DateTime. Failures are reported as the exception type name, two
        /// spaces, and then the inactivity text or the exception message; the calls down to
        /// AsignaEmpresa report failures the same way.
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

        /// <summary>
        /// Has no retry; failures use the two-space message format.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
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
        
        /// <summary>
        /// pArrPrograma must be an object array. The service fills the out array, which is handed
        /// back as a variant.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua,
            out object pDataOUT)
        {
            try
            {
                object[] data_in = (object[])pArrPrograma;
                object[] data_out;

                com.BuscarPathProgramaArreglo(data_in, pStParams, pStTipUsua, pStCodUsua, out data_out);
                pDataOUT = data_out;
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
        /// Returns the service's integer result unchanged, with no reconnect on failure.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] data_in = (object[])pDataIN;

                return com.GenerarRMT(data_in);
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
        /// Same reporting as GenerarRMT; the call returns nothing.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] data_in = (object[])pDataIN;

                com.AsignaEmpresa(data_in);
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
        /// Retries once after a communication error or a timeout, like AS_ApplyUpdates.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] data_in;
            object[] data_out;
            int retorno;

            try
            {
                data_in = (object[])pDataIN;               
                
                retorno = com.EjecutarSQL(data_in, out data_out, out pStError);
                pDataOUT = data_out;
                return retorno;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                // The cast is repeated because data_in, assigned inside the try, is not definitely
                // assigned in the catch under C# rules.
                data_in = (object[])pDataIN;

                retorno = com.EjecutarSQL(data_in, out data_out, out pStError);
                pDataOUT = data_out;
                return retorno;
            }
            catch (TimeoutException)
            {
                InicializaServer();

                data_in = (object[])pDataIN;

                retorno = com.EjecutarSQL(data_in, out data_out, out pStError);
                pDataOUT = data_out;
                return retorno;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Rebuilds the channel from the saved endpoint, then replays the saved login; the contract
        /// requires a session, and a new channel starts a new one. Only a login result of 1 stops
        /// the retry, with the service's error text. Any other result lets the caller retry,
        /// including the 0 that ProgramLogin returns when the connection fails again.
        /// </summary>
        private void InicializaServer() {
            Set_Appserver(g_server, g_service);

            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        #region Visual Studio
        /// <summary>
        /// Public parameterless constructor for COM creation through the ProgId. It does no setup,
        /// so Set_Appserver has to be called next.
        /// </summary>
        public KNmZenvetia()
        {
        }
        #endregion

        #region Manejo del Canal de Comunicación
        /// <summary>
        /// Stores server and service for later reconnects and builds a fresh typed channel through
        /// the service wrapper; calling it again replaces com.
        /// </summary>
        public void Set_Appserver(string server, string service)
        {
            g_server = server;
            g_service = service;

            com = new KactusDiscovery.ServiceWrapper<ServiceReference.IKNmZenvetiaWCF>(server, service).Channel;            
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Close throws on a faulted channel, so a faulted channel is aborted instead. The cast
        /// relies on com being a WCF client channel proxy. Does nothing if Set_Appserver never ran.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                IClientChannel channel = (IClientChannel)com;
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    channel.Close();
                }
            }
        }
        #endregion
    }
}
