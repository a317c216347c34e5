/*
 * Exposes a COM object that forwards each call to a WCF session service and turns service failures
 * into COMException for COM callers. Set_Appserver must run first: it builds the channel in com
 * and keeps the host and service so the channel can be rebuilt later. ProgramLogin keeps its input
 * in g_data_in, and InicializaServer replays that login on a fresh channel, because the contract
 * requires a session. Some methods answer a dropped connection by calling InicializaServer and
 * sending the same request once more; the rest report it as a COMException. Dispose closes or
 * aborts the channel.
 */
namespace KSoInfarBD
{
    using System;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using KactusDiscovery;
    using KSoInfarBD.ServiceReference;

    /// <summary>
    /// AutoDual publishes a class interface for both early and late binding, and the ProgId is the
    /// name COM clients use to create the object.
    /// </summary>
    [ComVisible(true)]
    [Guid("D5FAC5F3-53CB-4823-90D6-C75E8C045A3E")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KSoInfarBD.KSoInfar")]
    public class KSoInfar : IKSoInfar, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Session channel to the service. It is null until Set_Appserver runs and is replaced on
        /// every reconnect, so each call reads the field afresh.
        /// </summary>
        private KSoInfarBD.ServiceReference.IKSoInfarWCF com;

        /// <summary>
        /// Fixed text telling the user that the idle time was exceeded and asking them to sign in
        /// again. It is appended to the exception type name for timeouts and for most connection
        /// failures.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Last login input from ProgramLogin, which InicializaServer replays. It is stored before
        /// the service call, so a failed login still replaces it.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receive the output and error text of the replayed login. g_Txterror is read when that
        /// login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Kept by Set_Appserver so that InicializaServer can rebuild the channel with the same
        /// endpoint.
        /// </summary>
        private string g_hostPort;
        private string g_service;

        /// <summary>
        /// Sends a delta to the service. FaultException is caught first because it derives from
        /// CommunicationException. Its message, the server's own error text, is passed on
        /// unchanged, while other failures are prefixed with the exception type name.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object obj2 = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull, which COM interop marshals as a Null variant
                // rather than an empty one.
                if (obj2 == null)
                {
                    return Convert.DBNull;
                }
                return obj2;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                // After a dropped connection the channel is rebuilt and logged in again, and the
                // same delta is sent once more. An exception from this second attempt is not
                // caught by the sibling catch clauses, so it reaches the caller unwrapped.
                this.InicializaServer();
                object obj = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (obj == null)
                {
                    return Convert.DBNull;
                }
                return obj;
            }
            catch (TimeoutException exception2)
            {
                // The server may already have applied the delta, so it is not sent again; the
                // channel is rebuilt for the next call.
                this.InicializaServer();
                throw new COMException(exception2.GetType().FullName + this.Message);
            }
            catch (Exception exception2)
            {
                throw new COMException(exception2.GetType().FullName + exception2.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            // Declared outside the try so that the reconnect branch resends the same array.
            object[] inDataNew = null;
            try
            {
                // The contract takes object[], so a DBNull request is replaced by a one-element
                // array holding an empty string. Any other non-array value fails the cast and is
                // reported through the last catch as a COMException.
                if (!(Data is DBNull))
                {
                    inDataNew = (object[])Data;
                }
                else
                {
                    inDataNew = new object[1];
                    inDataNew[0] = "";
                }
                // Unlike AS_ApplyUpdates, a null result is returned as it is.
                return this.com.AS_DataRequest(ProviderName, inDataNew);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                return this.com.AS_DataRequest(ProviderName, inDataNew);
            }
            catch (TimeoutException exception2)
            {
                // A timeout here does not rebuild the channel, so the next call still uses the
                // same one.
                throw new COMException(exception2.GetType().FullName + this.Message);
            }
            catch (Exception exception3)
            {
                throw new COMException(exception3.GetType().FullName + exception3.Message);
            }
        }

        /// <summary>
        /// Aborts a faulted channel, because closing a channel in that state throws, and closes any
        /// other channel gracefully. Nothing happens if Set_Appserver never created a channel.
        /// </summary>
        public void Dispose()
        {
            if (this.com != null)
            {
                if (((IClientChannel)this.com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)this.com).Abort();
                }
                else
                {
                    ((IClientChannel)this.com).Close();
                }
            }
        }


        /// <summary>
        /// Follows the same pattern: on a dropped connection it reconnects and resends once, and it
        /// does not retry on timeout.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException exception2)
            {
                throw new COMException(exception2.GetType().FullName + this.Message);
            }
            catch (Exception exception3)
            {
                throw new COMException(exception3.GetType().FullName + exception3.Message);
            }
        }

        /// <summary>
        /// Reconnects and asks again once on a dropped connection, as AS_GetParams does.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return this.com.AS_GetProviderNames();
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                return this.com.AS_GetProviderNames();
            }
            catch (TimeoutException exception2)
            {
                throw new COMException(exception2.GetType().FullName + this.Message);
            }
            catch (Exception exception3)
            {
                throw new COMException(exception3.GetType().FullName + exception3.Message);
            }
        }

        /// <summary>
        /// Normalises the COM arguments into what the contract accepts before calling: a null
        /// CommandText becomes an empty string, and Params always travels as an array.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            // Example: DBNull becomes an empty string here and then a one-element array holding
            // it. A single value such as 5 is wrapped as a one-element array holding 5, and an
            // array is passed as it is.
            if (Params is DBNull) Params = "";
            object[] ParamsNew;
            if ((Params is object[]) && !(Params is DBNull))
            {
                ParamsNew = (object[])Params;
            }
            else
            {
                ParamsNew = new object[1];
                ParamsNew[0] = Params;
            }
            try
            {
                object obj2 = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamsNew, ref OwnerData);
                // On success the caller's Params is reset to an empty string. Values the service
                // writes back into ParamsNew are not copied out.
                Params = "";
                return obj2;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                object obj = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamsNew, ref OwnerData);
                Params = "";
                return obj;
            }
            catch (TimeoutException)
            {
                // Unlike the other methods, a timeout here also rebuilds the channel and repeats
                // the read.
                this.InicializaServer();
                object obj2 = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamsNew, ref OwnerData);
                Params = "";
                return obj2;
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        /// <summary>
        /// Reconnects and resends once on a dropped connection, as AS_GetParams does.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException exception2)
            {
                throw new COMException(exception2.GetType().FullName + this.Message);
            }
            catch (Exception exception3)
            {
                throw new COMException(exception3.GetType().FullName + exception3.Message);
            }
        }
        
        /// <summary>
        /// No reconnect happens here. A dropped connection is reported with its own message, and
        /// the channel is left as it is.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                this.com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception2)
            {
                throw new COMException(exception2.Message);
            }
            catch (TimeoutException exception2)
            {
                throw new COMException(exception2.GetType().FullName + this.Message);
            }
            catch (Exception exception3)
            {
                throw new COMException(exception3.GetType().FullName + exception3.Message);
            }
        }

        /// <summary>
        /// Logs in with an array of login values. The input is kept in g_data_in so that
        /// InicializaServer can log in again later.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                this.g_data_in = p_data_in;
                object[] p_output;
                // A non-array input fails this cast with InvalidCastException, which the last
                // catch reports with its message only.
                Int32 retorno = this.com.ProgramLogin((object[])p_data_in, out p_output, out p_txtError);
                p_data_out = p_output;
                return retorno;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception2)
            {
                // Connection failures and timeouts do not throw. The caller gets 0 as the result,
                // a boxed 0 as output and the exception message as error text. InicializaServer
                // counts only a result of 1 as failure, so such a 0 lets the retried call go
                // ahead.
                p_data_out = 0;
                p_txtError = exception2.Message;
                return 0;
            }
            catch (TimeoutException exception3)
            {
                p_data_out = 0;
                p_txtError = exception3.Message;
                return 0;
            }
            catch (Exception exception4)
            {
                throw new COMException(exception4.Message);
            }
        }

        /// <summary>
        /// Sends a generic request, with DBNull turned into a one-element array holding an empty
        /// string, as in AS_DataRequest. Failures are not retried, and both connection failures and
        /// timeouts carry the inactivity text.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] inDataNew;
            if (pDataIN is DBNull)
            {
                inDataNew = new object[1];
                inDataNew[0] = "";
            }
            else
            {
                // This cast sits outside the try, so a non-array input throws InvalidCastException
                // to the caller without being turned into a COMException.
                inDataNew = (object[])pDataIN;
            }
            try
            {
                object[] outDataRef;
                Int32 retorno = this.com.Generic(inDataNew, out outDataRef);
                pDataOUT = outDataRef;
                return retorno;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception2)
            {
                throw new COMException(exception2.GetType().FullName + this.Message);
            }
            catch (TimeoutException exception3)
            {
                throw new COMException(exception3.GetType().FullName + this.Message);
            }
            catch (Exception exception4)
            {
                throw new COMException(exception4.GetType().FullName + exception4.Message);
            }
        }

        /// <summary>
        /// Returns the service's date and time. This method and the methods after it, up to
        /// AsignaEmpresa, do not reconnect. Each non-fault failure becomes a COMException whose
        /// text joins the type name and the message with two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return this.com.BuscarFechaServidor();
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception2)
            {
                throw new COMException(exception2.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException exception3)
            {
                throw new COMException(exception3.GetType().FullName + "  " + this.Message);
            }
            catch (Exception exception4)
            {
                throw new COMException(exception4.GetType().FullName + "  " + exception4.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                this.com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception2)
            {
                throw new COMException(exception2.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException exception3)
            {
                throw new COMException(exception3.GetType().FullName + "  " + this.Message);
            }
            catch (Exception exception4)
            {
                throw new COMException(exception4.GetType().FullName + "  " + exception4.Message);
            }
        }

        /// <summary>
        /// Casts the program array to object[] for the contract and passes the returned array back
        /// through pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] pDataNew;
                this.com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pDataNew);
                pDataOUT = pDataNew;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception2)
            {
                throw new COMException(exception2.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException exception3)
            {
                throw new COMException(exception3.GetType().FullName + "  " + this.Message);
            }
            catch (Exception exception4)
            {
                throw new COMException(exception4.GetType().FullName + "  " + exception4.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // Returns the service's result unchanged, with the input cast to object[] as the
                // contract requires.
                return this.com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception2)
            {
                throw new COMException(exception2.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException exception3)
            {
                throw new COMException(exception3.GetType().FullName + "  " + this.Message);
            }
            catch (Exception exception4)
            {
                throw new COMException(exception4.GetType().FullName + "  " + exception4.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                this.com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception2)
            {
                throw new COMException(exception2.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException exception3)
            {
                throw new COMException(exception3.GetType().FullName + "  " + this.Message);
            }
            catch (Exception exception4)
            {
                throw new COMException(exception4.GetType().FullName + "  " + exception4.Message);
            }
        }

        /// <summary>
        /// Runs a request through the service, and the service's error text comes back through
        /// pStError. A dropped connection triggers one reconnect and resend.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pDataNew;
                int retorno = this.com.EjecutarSQL((object[])pDataIN, out pDataNew, out pStError);
                pDataOUT = pDataNew;
                return retorno;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                object[] pDataNew;
                // An exception from this resend escapes the sibling catch clauses and reaches the
                // caller unwrapped.
                int retorno = this.com.EjecutarSQL((object[])pDataIN, out pDataNew, out pStError);
                pDataOUT = pDataNew;
                return retorno;
            }
            catch (TimeoutException exception3)
            {
                // The server may still be running the statement, so it is not sent again; the
                // channel is rebuilt for the next call.
                this.InicializaServer();
                throw new COMException(exception3.GetType().FullName + "  " + this.Message);
            }
            catch (Exception exception4)
            {
                throw new COMException(exception4.GetType().FullName + "  " + exception4.Message);
            }
        }

        /// <summary>
        /// Rebuilds the channel with the stored endpoint and replays the last login on it, because
        /// a new channel starts a new session, which the contract requires. It relies on
        /// ProgramLogin having run before, since the login it replays comes from g_data_in.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_hostPort, g_service);
            // Only a result of 1 counts as failure, and its error text is thrown. A 0 from a
            // caught connection failure or timeout lets the caller's retry proceed.
            if (this.ProgramLogin(this.g_data_in, out g_data_out, out this.g_Txterror) == 1)
            {
                throw new COMException(this.g_Txterror);
            }
        }
        
        /// <summary>
        /// Stores the endpoint for later reconnects and creates a new channel through
        /// ServiceWrapper, replacing the current one in com.
        /// </summary>
        public void Set_Appserver(string hostPort, string service)
        {
            g_hostPort = hostPort;
            g_service = service;

            com = new ServiceWrapper<IKSoInfarWCF>(hostPort, service).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }
    }
}
