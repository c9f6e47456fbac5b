/*
 * Exposes a remote application server to COM callers by forwarding every call to a session-based
 * WCF service through the channel held in com. Set_Appserver must run first, since it stores the
 * server and port and opens the channel. ProgramLogin then keeps its login data so that
 * InicializaServer can rebuild the channel and log in again. After a communication failure (and,
 * in some methods, a timeout) the call is repeated once on the new channel. Other failures reach
 * the COM caller as COMException, and Dispose closes or aborts the channel.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using Midas;

using KactusDiscovery;
using KNmDrasavanBD.ServiceReference;


namespace KNmDrasavanBD
{
    /// <summary>
    /// COM contract for the native operations; the IAppServer provider calls are exposed through
    /// the class's AutoDual interface and are not part of this interface.
    /// </summary>
    [ComVisible(true)]
    [Guid("DA58B323-D38B-4ADC-937C-BDC5F906149E")]
    public interface IKNmDrasavan
    {
        /// <summary>
        /// Must be called before any other member, because it creates the channel that every other
        /// member uses.
        /// </summary>
        void Set_Appserver(string servidor, string puerto);

        /// <summary>
        /// Returns 1 on failure with the reason in p_txtError; otherwise returns the service's own
        /// result.
        /// </summary>
        int ProgramLogin(object p_data_in
                        , out object p_data_out
                        , out string p_txtError);

        /// <summary>
        /// pDataIN is either DBNull or an object array; any other value fails the array cast.
        /// </summary>
        int Generic(object pDataIN
                   , out object pDataOUT);


        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);


        void BuscarPathProgramaArreglo(object pArrPrograma,
                                  string pStParams,
                                  string pStTipUsua,
                                  string pStCodUsua,
                                  out object pDataOUT);


        /// <summary>
        /// pDataIN must be an object array.
        /// </summary>
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN
                      , out object pDataOUT
                      , out string pStError);
    }

    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("9A964F6B-43A8-4EF6-A6A9-F4778DCED505"), ProgId("KNmDrasavanBD.KNmDrasavan")]
    public class KNmDrasavan : IKNmDrasavan, IAppServer, IDisposable
    {
        // COMPONENTE QUE MANEJA EL SERVIDOR WCF
        private IKNmDrasavanWCF com = null;
        /// <summary>
        /// Appended after the exception type name when a call fails with a timeout, and in some
        /// methods also with a communication failure.
        /// </summary>
        private string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        #region parametros de inicializacion
        /// <summary>
        /// Set by ProgramLogin and replayed by InicializaServer, so a reconnect logs in again with
        /// the same data the caller first supplied.
        /// </summary>
        private object g_data_in = null;
        private object g_data_out = null;
        private string g_Txterror = null;
        /// <summary>
        /// Kept only so InicializaServer can rebuild the channel to the same endpoint.
        /// </summary>
        private string g_servidor;
        private string g_puerto;
        #endregion

        /// <summary>
        /// Rebuilds the channel from the stored server and port, then logs in again with the stored
        /// login data. A login result of 1 becomes a COMException carrying the login's error text.
        /// ProgramLogin itself returns 1 on communication or timeout failures, so an unreachable
        /// server surfaces here as that exception. If ProgramLogin was never called, g_data_in is
        /// null and null is sent as the login data.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);

            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }

        }



        public void Set_Appserver(string servidor, string puerto)
        {
            g_servidor = servidor;
            g_puerto = puerto;

            // Replaces com, so every later call and every retry goes through this new channel.
            com = new ServiceWrapper<IKNmDrasavanWCF>(servidor, puerto).Channel;
        }

        #region implementacion de la interfaz IAppServer

        /// <summary>
        /// Forwards a delta to the service and turns a null reply into DBNull.Value, so the COM
        /// caller gets a database null instead of a null reference. ErrorCount and OwnerData come
        /// from whichever attempt finally succeeds.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object err;
                err = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (err == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return err;
                }

            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                // Reconnect and log in again, then repeat the call once. An exception from this
                // second attempt is raised inside the catch block, so it leaves the method as is
                // and is not wrapped in a COMException.
                InicializaServer();

                object Err;
                Err = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (Err == null)
                    return DBNull.Value;
                else
                    return Err;

            }
            catch (TimeoutException)
            {
                InicializaServer();

                object Err;
                Err = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (Err == null)
                    return DBNull.Value;
                else
                    return Err;
            }
            catch (Exception e)
            {
                // The full type name is put in front of the message, with no separator between
                // them.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Normalises Params into the object array the service contract expects. For example,
        /// DBNull becomes "" and then the one-element array [""]; an object array {1, 2} is passed
        /// unchanged; a single string "x" becomes ["x"].
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null)
            {
                CommandText = "";
            }
            if (Params == DBNull.Value) {
                Params = "";
            }
            object[] prams;

            if (Params is object[] && !(Params is DBNull))
            {
                prams = (object[])Params; 
            }
            else
            {
                prams = new object[1];
                prams[0] = Params;

            }
          
            try
            {
                object val;

                val = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref prams, ref OwnerData);
                // The caller always gets "" back in Params; any values the service returns in
                // prams are not copied back.
                Params = "";
                return val;
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
               
                object Err;
                Err = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref prams, ref OwnerData);
                Params = "";
                return Err;
            }
            catch (TimeoutException)
            {
                InicializaServer();

                object Err;
                Err = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref prams, ref OwnerData);
                Params = "";
                return Err;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
           
        }

        /// <summary>
        /// DBNull is sent as the one-element array [""]. Any other value must be an object array;
        /// the cast runs before the try block, so a wrong type raises InvalidCastException as is,
        /// not as a COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] dat;

            if (!(Data is DBNull))
            {
                dat = (object[])Data;
            }
            else
            {
                dat = new object[1];
                dat[0] = "";
            }


            try
            {
                return com.AS_DataRequest(ProviderName, dat);

            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                // Only a communication failure is retried here; a timeout is reported with the
                // inactivity message.
                InicializaServer();
               
                return com.AS_DataRequest(ProviderName, dat);
            }
            catch (TimeoutException e) {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }

        /// <summary>
        /// Retries once after a communication failure; a timeout is reported with the inactivity
        /// message.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();

            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException)
            {

                InicializaServer();
                
                return com.AS_GetProviderNames();
               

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
        /// Same retry rules as AS_GetProviderNames; OwnerData is passed through by reference to the
        /// service.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {

                return com.AS_GetParams(ProviderName, ref OwnerData);

            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }

            catch (TimeoutException e) {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }


        }

        /// <summary>
        /// Same retry rules as AS_GetProviderNames; Row is passed through unchanged.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {

                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);


            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                
                InicializaServer();

                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
                
            }


            catch (TimeoutException e) {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }



            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Makes no retry: a communication failure is reported with its own message, and a timeout
        /// with the inactivity message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);


            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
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

        #region Metodos de instancia COM

        /// <summary>
        /// Stores the raw login data before casting it, so InicializaServer can replay it later
        /// even if this attempt fails. Communication failures and timeouts do not throw: they
        /// return 1, with p_data_out set to 0 and the message in p_txtError. InicializaServer
        /// relies on this to detect a failed login again.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                // A value that is not an object array throws InvalidCastException, which the last
                // catch turns into a COMException with only the message.
                object[] dat = (object[])p_data_in;

                object[] dat_out;

                int result = com.ProgramLogin(dat, out dat_out, out p_txtError);
                p_data_out = dat_out;

                return result;
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException ce)
            {
                p_data_out = 0;
                p_txtError = ce.Message;

                return 1;
            }
            catch (TimeoutException ce)
            {
                p_data_out = 0;
                p_txtError = ce.Message;

                return 1;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        #endregion



        #region ejecuciones nativas

        /// <summary>
        /// DBNull is sent as [""]. Any other value must be an object array, and the cast runs
        /// outside the try block. Makes no retry: both communication failures and timeouts are
        /// reported with the inactivity message.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] dat;

            if (pDataIN is DBNull)
            {
                dat = new object[1];
                dat[0] = "";
            }
            else
            { 
                dat = (object[])pDataIN; 
            }
           


            try
            {
                object[] dat_out;

                int result = com.Generic(dat, out dat_out);
                pDataOUT = dat_out;

                return result;
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }

            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + MensajeInactividad);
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
        /// Makes no retry; failures carry the type name, two spaces, and then either the inactivity
        /// message or the original message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {

            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Same error handling as BuscarFechaServidor, with no retry.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }


        /// <summary>
        /// The cast runs inside the try block, so a value that is not an array becomes a
        /// COMException naming InvalidCastException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma
                                            , string pStParams
                                            , string pStTipUsua
                                            , string pStCodUsua
                                            , out object pDataOUT)
        {

            try
            {
                object[] dat_Programa = (object[])pArrPrograma;


                object[] dat_out;

                com.BuscarPathProgramaArreglo(dat_Programa, pStParams, pStTipUsua, pStCodUsua, out dat_out);
                pDataOUT = dat_out;

            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }


        /// <summary>
        /// Returns the service's integer result unchanged. The cast is inside the try block, so a
        /// wrong input type becomes a COMException.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] dat = (object[])pDataIN;

                return com.GenerarRMT(dat);
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Same error handling as GenerarRMT, with no return value.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] dat = (object[])pDataIN;

                com.AsignaEmpresa(dat);


            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + MensajeInactividad);
            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        /// <summary>
        /// Retries once after either a communication failure or a timeout, like AS_ApplyUpdates.
        /// pStError and pDataOUT come from the attempt that succeeds.
        /// </summary>
        public int EjecutarSQL(object pDataIN
                                            , out object pDataOUT
                                            , out string pStError)
        {

            try
            {
                object[] dat = (object[])pDataIN;
                object[] dat_out;

                int result = com.EjecutarSQL(dat, out dat_out, out pStError);
                pDataOUT = dat_out;

                return result;
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                // The input is cast again because the array from the try block is out of scope
                // here.
                object[] dat = (object[])pDataIN;
                object[] dat_out;

                int result = com.EjecutarSQL(dat, out dat_out, out pStError);
                pDataOUT = dat_out;

                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();

                object[] dat = (object[])pDataIN;
                object[] dat_out;

                int result = com.EjecutarSQL(dat, out dat_out, out pStError);
                pDataOUT = dat_out;

                return result;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        #endregion


        private void OnChannelFaulted(object sender, EventArgs e)
        {
            
        }


        #region finalize instancia
        /// <summary>
        /// A faulted channel is aborted instead of closed, because Close on a faulted WCF channel
        /// throws. Disposing before Set_Appserver does nothing, since com is still null.
        /// </summary>
        public void Dispose() { 
            if (com != null)
            {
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
        #endregion

    }
}
