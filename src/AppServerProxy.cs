/*
 * Exposes a COM object whose calls are forwarded to a session-based WCF service channel, with WCF
 * failures turned into COMException for the COM caller. Set_Appserver has to be called first: it
 * stores the two connection values and builds the channel. ProgramLogin then logs in on that
 * session and keeps its input. When a call hits a communication error, and for some calls a
 * timeout, InicializaServer rebuilds the channel from the stored values and logs in again with the
 * stored input. Read-style calls then send the request once more, while the others only reconnect
 * or simply fail. Dispose releases the current channel.
 */
namespace ProxyBridge
{
	using Midas;
	using System;
	using System.ServiceModel;
	using System.Runtime.InteropServices;
	using KactusDiscovery;

	/// <summary>
	/// AutoDual gives COM clients a dual class interface, so they can bind early or late; the
	/// ProgId is the name they use to create the object.
	/// </summary>
	[ComVisible(true),
	Guid("F85ACE1C-E5E9-4CAC-B025-65D2EB7EDC82"),
	ClassInterface(ClassInterfaceType.AutoDual),
	ProgId("KGnVadhuBD.KGnVadhu")]
	public class AppServerProxy: IAppServerProxy, IAppServer, IDisposable
	{
		#region IAppServer Members

        /// <summary>
        /// Replaced on every Set_Appserver and reconnect. The old channel is aborted, and only the
        /// current one is closed by Dispose.
        /// </summary>
        private ServiceReference.IAppServerWcf com;
        /// <summary>
        /// Input of the latest ProgramLogin call. InicializaServer sends it again to log in on a
        /// rebuilt channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receives the output of the re-login done by InicializaServer.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Error text from that re-login; it becomes the COMException message when the re-login
        /// returns 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Connection values from the latest Set_Appserver, which InicializaServer reuses to
        /// rebuild the channel.
        /// </summary>
        private string g_valueA;
        private string g_valueB;


		public object AS_ApplyUpdates(string ProviderName, object Delta,
			int MaxErrors, out int ErrorCount, ref object OwnerData)
		{

            object _returnValue;
            try
            {
                // After a communication or timeout error this call reconnects and logs in again, but
                // unlike the data provider calls that read, it does not resend.
                _returnValue = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is swapped for DBNull.Value, so the COM caller gets a Null variant
                // instead of an Empty one.
                if (_returnValue == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return _returnValue;
                }
            }
            catch (FaultException ex)
            {
                // For a service fault only its message reaches the COM caller.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex1)
            {
                // If the reconnect or its login throws, that exception leaves the method in place
                // of the one below.
                InicializaServer();

                // The same Delta is not resent. If the first attempt reached the server before the
                // channel broke, the updates would be applied twice.
                throw new System.Runtime.InteropServices.COMException(ex1.Message);
            }
            catch (TimeoutException ex2)
            {
                InicializaServer();
                // The timeout message is the exception type name joined directly to the inactivity
                // text in Message, not to the timeout's own message.
                throw new System.Runtime.InteropServices.COMException(ex2.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
		}

		public object AS_GetRecords(string ProviderName, int Count,
			out int RecsOut, int Options, string CommandText, ref object Params,
			ref object OwnerData)
		{
            // For example, Params = DBNull becomes "" here and then { "" } below, so the service
            // always gets an array.
            if (CommandText == null)
                CommandText = "";
            if (Params is System.DBNull)
                Params = "";

            object[] MyParams;
            // Any non-array value, for example a single string, is wrapped as { value }.
            if(Params is object[])
                MyParams = (object[])Params;
            else
                MyParams = new object[] { Params };


            object _returnValue;
            try
            {
                _returnValue = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref MyParams, ref OwnerData);
                // On success the caller's Params comes back as "", and any values the service
                // wrote into MyParams are not passed back.
                Params = "";
                return _returnValue;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex1)
            {
                InicializaServer();
                // This resend sits inside the catch block, so if it fails too, its exception
                // reaches the caller unwrapped rather than as a COMException.
                _returnValue = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref  MyParams, ref OwnerData);
                Params = "";
                return _returnValue;
            }
            catch (TimeoutException ex2)
            {
                InicializaServer();
                // Unlike most calls, AS_GetRecords also reconnects and resends after a timeout.
                _returnValue = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref MyParams, ref OwnerData);
                Params = "";
                return _returnValue;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

		public object AS_DataRequest(string ProviderName, object Data)
		{
            object[] PData;
            // The cast runs outside the try block, so a non-array Data that is not DBNull fails
            // with an unwrapped InvalidCastException.
            if (Data is System.DBNull)
                PData = new object[] { "" };
            else
                PData = (object[])Data;

            
            try
            { 
                return this.com.AS_DataRequest(ProviderName, PData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex1)
            {
                InicializaServer();
                // The same PData is sent again on the rebuilt and logged-in channel.
                return this.com.AS_DataRequest(ProviderName, PData);
            }
            catch (TimeoutException ex2)
            {
                // A timeout here does not reconnect; the COMException carries the inactivity text.
                throw new System.Runtime.InteropServices.COMException(ex2.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

		public object AS_GetProviderNames()
		{
            try{
                // Takes no input, so after a communication error it is simply asked again once the
                // channel is rebuilt.
                return this.com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex1)
            {
                InicializaServer();
                return this.com.AS_GetProviderNames();
            }
            catch (TimeoutException ex2)
            {
                throw new System.Runtime.InteropServices.COMException(ex2.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

		public object AS_GetParams(string ProviderName, ref object OwnerData)
		{
            try
            {
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex1)
            {
                InicializaServer();
                // Resent with the same OwnerData reference after the reconnect.
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex2)
            {
                throw new System.Runtime.InteropServices.COMException(ex2.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

		public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
		{
            try{
                // Row is passed as given, without the DBNull or array handling used by
                // AS_DataRequest.
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex1)
            {
                InicializaServer();
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex2)
            {
                throw new System.Runtime.InteropServices.COMException(ex2.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

		public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
		{
            try{
                // Params and OwnerData are passed by reference, so the values the service sends
                // back replace the caller's.
                this.com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex1)
            {
                // Unlike the other IAppServer calls, a communication error here neither reconnects
                // nor resends.
                throw new System.Runtime.InteropServices.COMException(ex1.Message);
            }
            catch (TimeoutException ex2)
            {
                throw new System.Runtime.InteropServices.COMException(ex2.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        #endregion
        #region "Metodos Kactus"
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {

            try
            {
                // The input is stored before the call, so it is kept for later reconnects even
                // when this login fails.
                g_data_in = p_data_in;
                object[] lstData_out;

                // A p_data_in that is not an object[] fails here, and the general catch turns it
                // into a COMException.
                int WiRes = this.com.ProgramLogin((object[])p_data_in, out lstData_out, out p_txtError);
                p_data_out = lstData_out;
                return WiRes;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex1)
            {
                // Communication and timeout errors are not thrown: the caller gets 0, the error
                // text, and a boxed 0 in place of the output array. InicializaServer therefore
                // does not stop on them.
                p_data_out = 0;
                p_txtError = ex1.Message;
                return 0;
            }
            catch (TimeoutException ex2)
            {
                p_data_out = 0;
                p_txtError = ex2.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }

        #endregion
        #region "Interfaz IAppServerProxy"
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] PDataIN;
            // Same input handling as AS_DataRequest: DBNull becomes { "" }, and the cast runs
            // before the try block.
            if (pDataIN is System.DBNull)
                PDataIN = new object[] { "" };
            else
                PDataIN = (object[])pDataIN;

            try
            { 
                object[] lstData_out;

                int WiRes = this.com.Generic(PDataIN, out lstData_out);
                pDataOUT = lstData_out;

                return WiRes;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex1)
            {
                // No reconnect is tried; the caller sees the exception type name and the
                // inactivity text.
                throw new System.Runtime.InteropServices.COMException(ex1.GetType().FullName + this.Message);
            }
            catch (TimeoutException ex2)
            {
                throw new System.Runtime.InteropServices.COMException(ex2.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                // The server's DateTime is returned as is; errors are not retried.
                return this.com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex1)
            {
                // In these methods the type name and the text are separated by two spaces.
                throw new System.Runtime.InteropServices.COMException(ex1.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException ex2)
            {
                throw new System.Runtime.InteropServices.COMException(ex2.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            
            try
            { 
                // Pass-through call; no reconnect on any error.
                this.com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex1)
            {
                throw new System.Runtime.InteropServices.COMException(ex1.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException ex2)
            {
                throw new System.Runtime.InteropServices.COMException(ex2.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            
            try
            { 
                object[] ObjetoRetorno;
                // The array from the service is handed back boxed as object.
                this.com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out ObjetoRetorno);
                pDataOUT = ObjetoRetorno;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex1)
            {
                throw new System.Runtime.InteropServices.COMException(ex1.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException ex2)
            {
                throw new System.Runtime.InteropServices.COMException(ex2.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            { 
                // The cast is inside the try block, so a non-array input becomes a COMException
                // through the general catch.
                return this.com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex1)
            {
                throw new System.Runtime.InteropServices.COMException(ex1.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException ex2)
            {
                throw new System.Runtime.InteropServices.COMException(ex2.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            { 
                // Same cast rule as GenerarRMT; nothing is returned.
                this.com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex1)
            {
                throw new System.Runtime.InteropServices.COMException(ex1.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException ex2)
            {
                throw new System.Runtime.InteropServices.COMException(ex2.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            { 
                // After a communication or timeout error EjecutarSQL reconnects but does not send
                // the statement again, since it may already have run on the server.
                object[] ObjetoRetorno;
                int res = this.com.EjecutarSQL((object[])pDataIN, out ObjetoRetorno, out pStError);
                pDataOUT = ObjetoRetorno;
                return res;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex1)
            {
                // Reconnecting before the throw means the next call from the COM client uses a
                // fresh, logged-in session.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(ex1.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException ex2)
            {
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(ex2.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #endregion

        /// <summary>
        /// Fixed text about exceeded inactivity asking the user to log in again; used as the
        /// COMException message after timeouts and some communication errors.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// com stays null until Set_Appserver. Any call before that fails with a
        /// NullReferenceException, which the general catch of each call turns into a COMException.
        /// </summary>
        public AppServerProxy()
		{
		}
        /// <summary>
        /// The order matters: Set_Appserver opens a new channel and session, and only then can
        /// ProgramLogin log in on it with the stored input.
        /// </summary>
        private void InicializaServer()
        {
            
            Set_Appserver(this.g_valueA, this.g_valueB);
            // A login result of 1 is treated as failure and thrown with the returned error text. A
            // result of 0 from a swallowed communication or timeout error passes through.
            if (this.ProgramLogin(
                		this.g_data_in, out this.g_data_out, out this.g_Txterror)==1)
                throw new System.Runtime.InteropServices.COMException(this.g_Txterror);
        }

        public void Set_Appserver(string valueA,string valueB)
        {
            this.g_valueA=valueA;
            this.g_valueB=valueB;
            // Creating a new channel starts a new session. This contract requires sessions, so a
            // login has to follow before session-bound calls. The previous channel is aborted so that
            // its session is released.
            if (com != null)
                ((IClientChannel)com).Abort();
            // The stored values are passed to ServiceWrapper unchanged, and its Channel becomes
            // the new com.
            com  = new ServiceWrapper<ProxyBridge.ServiceReference.IAppServerWcf>(valueA, valueB).Channel;
        }
        
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        #region IDisposable Members

		/// <summary>
		/// Does nothing when Set_Appserver was never called.
		/// </summary>
		public void Dispose()
		{
            // A faulted channel must be aborted, because Close on it throws. Other states are
            // closed gracefully; when that Close throws, the channel is aborted before the
            // exception goes on.
            if (this.com != null)
            {
                IClientChannel channel = (IClientChannel)this.com;
                if (channel.State == System.ServiceModel.CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    try
                    {
                        channel.Close();
                    }
                    catch (Exception)
                    {
                        channel.Abort();
                        throw;
                    }
                }
            }
		}
		#endregion
    }
}
