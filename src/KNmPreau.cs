/*
 * Exposes to COM clients a proxy that forwards every IKNmPreau and IAppServer call to a WCF
 * service channel and turns WCF errors into COMException. Set_Appserver must run first, because it
 * creates the channel that every other method uses; ProgramLogin then records the login data. The
 * remembered endpoint and login data let InicializaServer rebuild the channel and log in again
 * after a lost connection. AS_ApplyUpdates, AS_GetRecords, EjecutarSQL, AS_DataRequest,
 * AS_GetProviderNames, AS_GetParams and AS_RowRequest retry once after such a reconnect, the first
 * three also after a timeout; the remaining calls report the failure instead. Dispose closes the
 * channel, or aborts it if it has faulted.
 */
using KactusDiscovery;
using Midas;
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
namespace KNmPreauBD
{
    /// <summary>
    /// AutoDual exposes the class's public members, including Set_Appserver and Dispose, directly
    /// in a dual COM interface alongside IKNmPreau and IAppServer.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmPreauBD.KNmPreau")]
    [ComVisible(true)]
    [Guid("BA949376-D564-4129-A33E-61492496A4A3")]
    public class KNmPreau : IKNmPreau, IAppServer, IDisposable
    {
        /// <summary>
        /// Proxy to the remote service; null until Set_Appserver runs, and replaced by each later
        /// Set_Appserver call, including the one made during a reconnect.
        /// </summary>
        private ServiceReference.IAppServerWcf canal;
        /// <summary>
        /// Login data from the last ProgramLogin call, replayed by InicializaServer so a rebuilt
        /// channel logs in with the same values.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receive the output of the login repeated by InicializaServer; g_Txterror becomes the
        /// COMException message when that login fails.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Endpoint values from Set_Appserver, kept so InicializaServer can build the channel
        /// again.
        /// </summary>
        private string g_servidor;
        private string g_puerto;
        /// <summary>
        /// Text sent to the COM caller after a timeout or, in the calls that do not retry, a lost
        /// connection; the exception type name is put in front of it.
        /// </summary>
        private string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Creates no channel; until Set_Appserver is called canal is null, so any remote call
        /// fails with a NullReferenceException wrapped in a COMException.
        /// </summary>
        public KNmPreau()
        {
        }
        /// <summary>
        /// Reconnects after a communication failure: rebuilds the channel to the stored endpoint,
        /// then repeats the login with the stored data, so the retried call runs on a logged-in
        /// channel.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);
            // A result of 1 counts as failure; ProgramLogin also returns 1 when the service cannot
            // be reached or times out, so a reconnect that cannot connect ends here with that
            // exception's message.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }
        #region IAppServer Members

        /// <summary>
        /// FaultException derives from CommunicationException and is caught first, so a fault
        /// raised by the service is reported to the caller rather than triggering a reconnect.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object vObjectToReturn = canal.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, which COM interop passes as a null
                // variant.
                if (vObjectToReturn == null)
                {
                    return DBNull.Value;
                }
                return vObjectToReturn;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Retried once on a fresh, logged-in channel; an exception thrown by this retry
                // leaves the method without the COMException wrapping.
                InicializaServer();
                var ObjectToReturn = canal.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (ObjectToReturn == null)
                {
                    return DBNull.Value;
                }
                return ObjectToReturn;
            }
            catch (TimeoutException)
            {
                // A timeout is treated like a lost connection here: reconnect, then one retry.
                InicializaServer();
                var ObjectToReturn = canal.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (ObjectToReturn == null)
                {
                    return DBNull.Value;
                }
                return ObjectToReturn;
            }
            catch (Exception e)
            {
                // Any other exception becomes a COMException whose message is the exception type
                // name directly followed by its message, with no separator.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null command text is sent as an empty string, and a DBNull parameter becomes an
            // empty string before the array step below.
            if (CommandText == null)
            {
                CommandText = "";
            }
            if (Params is DBNull)
            {
                Params = "";
            }
            Object[] ArrParams;
            // The contract takes an array: an array is passed through and any other value is
            // wrapped in a one-element array, so 5 becomes {5} and DBNull becomes {""}.
            if (Params is object[])
            {
                ArrParams = (Object[])Params;
            }
            else
            {
                ArrParams = new Object[1];
                ArrParams[0] = Params;
            }



            try
            {
                Object DataSetToReturn = canal.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ArrParams, ref OwnerData);
                // Params is reset to an empty string after the call, so whatever the service
                // returns through ArrParams is not passed back to the COM caller.
                Params = "";
                return DataSetToReturn;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Same reconnect and single retry as AS_ApplyUpdates; ArrParams is reused as
                // already built.
                InicializaServer();
                var ObjectToReturn = canal.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ArrParams, ref OwnerData);
                Params = "";
                return ObjectToReturn;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                var ObjectToReturn = canal.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ArrParams, ref OwnerData);
                Params = "";
                return ObjectToReturn;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Data must be DBNull, which is sent as {""}, or an object array; any other value fails
        /// the cast before the try block, so that InvalidCastException reaches the caller
        /// unwrapped.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            Object[] ObjArray;
            if (!(Data is DBNull))
            {
                ObjArray = (Object[])Data;
            }
            else
            {
                ObjArray = new Object[1];
                ObjArray[0] = "";
            }

            try
            {
                return canal.AS_DataRequest(ProviderName, ObjArray);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Retried once after a reconnect; a timeout is not retried but reported with the
                // inactivity message.
                InicializaServer();
                return canal.AS_DataRequest(ProviderName, ObjArray);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Uses the same error mapping as AS_DataRequest: one retry after a lost connection, the
        /// inactivity message on timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return canal.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return canal.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// OwnerData travels by reference in both directions, and the reconnect-once rule of
        /// AS_DataRequest applies.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return canal.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return canal.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// OwnerData returns through ref from whichever attempt succeeds; timeouts are not retried.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return canal.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return canal.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Unlike the other IAppServer calls, a lost connection is not retried: its message is
        /// passed to the caller as a COMException.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                canal.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        #endregion

        #region IKNmPreau Members

        /// <summary>
        /// The login data is stored before it is cast, so even a login that fails leaves it in
        /// place for later reconnects.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                this.g_data_in = p_data_in;
                // p_data_in must be an object array; any other type raises InvalidCastException,
                // reported through the final catch.
                var pDataIN = (object[])p_data_in;
                object[] pDataOUT;
                int vIntRespuesta = canal.ProgramLogin(pDataIN, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return vIntRespuesta;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Connection problems are returned as status 1, with the message in p_txtError and
                // 0 in p_data_out, instead of being thrown; InicializaServer turns that result
                // into a COMException.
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
            {
                // Other exceptions carry only their message, without the type name the other
                // methods add.
                throw new COMException(e.Message);
            }

        }

        /// <summary>
        /// DBNull input is sent as {""}; any other value must be an object array, and a failed cast
        /// is raised before the try block.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            Object[] pDataINarray;

            if (pDataIN is DBNull)
            {
                pDataINarray = new Object[1];
                pDataINarray[0] = "";
            }
            else
            {
                pDataINarray = (Object[])pDataIN;
            }


            try
            {
                object[] pDataOUTARRAY;
                int intReturn = canal.Generic(pDataINarray, out pDataOUTARRAY);
                pDataOUT = pDataOUTARRAY;
                return intReturn;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Neither a lost connection nor a timeout is retried; both are reported with the
                // inactivity message.
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// This and the following four calls share one mapping: no reconnect, communication
        /// failures and timeouts both give the inactivity message, and the type name is separated
        /// from the text by two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {

                return canal.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        public void ActualizarSalidas(string pStCodProg)
        {

            try
            {
                canal.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }

        }
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast runs inside the try block, so a non-array argument becomes a
                // COMException naming InvalidCastException.
                var pDataINarray = (Object[])pArrPrograma;
                object[] pDataOUTARRAY;
                canal.BuscarPathProgramaArreglo(pDataINarray, pStParams, pStTipUsua, pStCodUsua, out pDataOUTARRAY);
                pDataOUT = pDataOUTARRAY;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        public int GenerarRMT(object pDataIN)
        {

            try
            {
                var pDataINarray = (Object[])pDataIN;
                return canal.GenerarRMT(pDataINarray);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        public void AsignaEmpresa(object pDataIN)
        {

            try
            {
                var pDataINarray = (Object[])pDataIN;
                canal.AsignaEmpresa(pDataINarray);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        /// <summary>
        /// Returns the service's status, output array and error text; on a lost connection or a
        /// timeout it reconnects and repeats the call once.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                var pDataINarray = (Object[])pDataIN;
                object[] pDataOUTARRAY;
                int intRetorno = canal.EjecutarSQL(pDataINarray, out pDataOUTARRAY, out pStError);
                pDataOUT = pDataOUTARRAY;
                return intRetorno;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The input is cast again because the variable from the try block is out of scope
                // in this handler.
                var pDataINarray = (Object[])pDataIN;
                object[] pDataOUTARRAY;
                int intRetorno = canal.EjecutarSQL(pDataINarray, out pDataOUTARRAY, out pStError);
                pDataOUT = pDataOUTARRAY;
                return intRetorno;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                var pDataINarray = (Object[])pDataIN;
                object[] pDataOUTARRAY;
                int intRetorno = canal.EjecutarSQL(pDataINarray, out pDataOUTARRAY, out pStError);
                pDataOUT = pDataOUTARRAY;
                return intRetorno;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        #endregion

        /// <summary>
        /// Both values are kept so that a later reconnect rebuilds the channel to the same
        /// endpoint. The previous channel is aborted before it is replaced.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            this.g_servidor = valueA;
            this.g_puerto = valueB;
            if (canal != null)
            {
                ((IClientChannel)canal).Abort();
            }
            // Only the wrapper's Channel is kept; canal serves both as the service contract and,
            // through casts, as an IClientChannel.
            canal = new ServiceWrapper<ServiceReference.IAppServerWcf>(valueA, valueB).Channel;
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        public void Dispose()
        {
            if (canal != null)
            {
                // A faulted WCF channel is aborted because Close on a faulted channel throws; a
                // healthy channel is closed normally.
                if (((IClientChannel)canal).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)canal).Abort();

                }
                else
                {
                    ((IClientChannel)canal).Close();
                }
            }
        }
    }
}
