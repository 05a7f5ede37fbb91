/*
 * Runs a TCP server that accepts many clients on one port, gives each a random decimal ID kept in
 * a dictionary, and passes each chunk read from a client to the receive callback along with that
 * ID. StartServer begins an accept; DoAcceptCallback registers the client, starts its first read
 * and begins the next accept; DoRecvCallback delivers the data and starts the next read. Every
 * failure goes through Disconnect, which closes the client and removes it from the map, and then
 * OnDisconnected is called with the shared error value. m_lock guards the listener and the accept
 * path, and m_lockSession guards the client map.
 */
using System;
using System.Net.Sockets;
using HAUtility.DataDefinition;
using System.Collections.Generic;
using System.Net;
using log4net;
using System.Reflection;

namespace HAUtility.Network
{
    public class HASockServer
    {
        /// <summary>
        /// Created in HASockServer's own initializer, so subclasses log under this class's name as
        /// well.
        /// </summary>
        protected readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// One read delivers at most 4096 bytes, and TCP can split or merge sends, so a single
        /// message may reach OnReceived over several calls.
        /// </summary>
        protected const int MAX_BUFFER_SIZE = 4096;

        /// <summary>
        /// 0 means no port has been chosen yet, and StartServer then falls back to the default
        /// port.
        /// </summary>
        protected int m_nPort = 0;
        protected TcpListener m_tcpListener = null;

		protected deleOnReceivedWithClientID OnReceived = null;
		protected deleOnDisconnected OnDisconnected = null;
		protected ErrorCallback OnError = null;

		/// <summary>
		/// Shared by all clients and passed to OnDisconnected, so it reports whatever failure set
		/// it most recently.
		/// </summary>
		protected HASockError m_enSockError = HASockError.SOCK_ERROR_NULL;
        protected object m_lock = new object();
        protected bool m_bStarted = false;

		/// <summary>
		/// Per-client read state that is carried through BeginRead; the same object and buffer are
		/// reused for every read from that client.
		/// </summary>
		public class AsyncStateData
		{
			public string strClientID;
			public byte[] Buffer;
            public TcpClient client;
		}

        /// <summary>
        /// The seed is a millisecond value, 0 to 999; IDs stay unique only because AddClient
        /// retries until the ID is not already in the map.
        /// </summary>
        Random m_random = new Random(DateTime.Now.Millisecond);

        protected object m_lockSession = new object();
        protected Dictionary<string, TcpClient> m_listClients = new Dictionary<string, TcpClient>();

        /// <summary>
        /// Only stores the port and callbacks; nothing listens until StartServer is called.
        /// </summary>
        public HASockServer(int nPort, deleOnReceivedWithClientID onReceiveMessage, ErrorCallback onErrorStatus)
        {
            m_nPort = nPort;

			SetCallback(onReceiveMessage, onErrorStatus);
        }

		/// <summary>
		/// Calls StopServer first, so a second call restarts the listener. For example, after a
		/// constructor port of 0, StartServer() uses the default port, while StartServer(9000)
		/// listens on 9000 and remembers it for a later call with no argument.
		/// </summary>
		public bool StartServer(int nPort = 0)
		{
			StopServer();

            // With no port given here or to the constructor, the default server port is used.
            if (nPort == 0 && m_nPort == 0)
                nPort = DefaultServerConfig.SERVER_PORT;
            if (nPort != 0)
			    m_nPort = nPort;

			try
			{
				lock (m_lock)
				{
					// IPAddress.Any binds every local interface.
					m_tcpListener = new TcpListener(IPAddress.Any, m_nPort);
					log.Debug(string.Format("[HASockServer] StartServer : TcpListener Start - {0}", m_nPort));
					m_tcpListener.Start();
					// The listener is passed as the async state, so that DoAcceptCallback ends the
					// accept on the listener that began it, even after a restart replaced it.
					m_tcpListener.BeginAcceptTcpClient(new AsyncCallback(DoAcceptCallback), m_tcpListener);
				}
			}
			catch (Exception e)
			{
				log.Error(string.Format("[HASockServer] StartServer : TcpListener Exception - {0}", e.Message));
				// Clears the partly created listener and leaves m_bStarted false before reporting
				// failure.
				StopServer();
				return false;
			}

			m_bStarted = true;
			return true;
		}

		/// <summary>
		/// Stopping the listener makes its pending accept complete, and DoAcceptCallback treats
		/// that as shutdown. Connected clients are not closed here; each one is closed when its
		/// next read completes and DoRecvCallback sees m_bStarted is false.
		/// </summary>
		public void StopServer()
		{
			lock (m_lock)
			{
				if(m_tcpListener != null)
				{
					m_tcpListener.Stop();
					m_tcpListener = null;
				}
				m_bStarted = false;
			}
		}

		public bool IsStarted()
		{
			return m_bStarted;
		}

		public void SetCallback(deleOnReceivedWithClientID onReceiveMessage, ErrorCallback onErrorStatus)
		{
			OnReceived = onReceiveMessage;
			OnError = onErrorStatus;
		}

		// Process the Server async call.
        public void DoAcceptCallback(IAsyncResult ar)
		{
			// Get the listener that handles the client request.
			TcpListener listener = (TcpListener)ar.AsyncState;
			if (listener == null) return;

			// Stays null if EndAcceptTcpClient throws or AddClient refuses the client, and
			// Disconnect does nothing with a null ID.
			string strClientID = null;

			lock (m_lock)
			{
                // StopServer clears or closes the listener, but a pending accept still completes.
                // A null, unbound or replaced listener is treated as shutdown, and no new accept is
                // started on it.
                if (m_tcpListener != listener || listener.Server == null || !listener.Server.IsBound)
                {
                    Console.WriteLine("Client disconnected completed");
					if (OnDisconnected != null)
						OnDisconnected(m_enSockError);
                    return;
                }


				// End the pending asynchronous accept.
				try
				{
					// Throws SocketException or ObjectDisposedException, which are handled by the
					// catches below.
					TcpClient client = listener.EndAcceptTcpClient(ar);
					if (client != null)
					{
						// The ID comes back null when the server is not marked started, so that
						// client never enters the map.
						AddClient(client, out strClientID);
                        NetworkStream tcpStream = null;

                        try
                        {
                            tcpStream = client.GetStream();
                        }
                        catch
                        {
                            // The client is removed before OnDisconnected runs, so the callback no
                            // longer finds it through GetClient.
                            Disconnect(strClientID);
                            Console.WriteLine("Sorry.  You cannot read from this NetworkStream.");
                            m_enSockError = HASockError.SOCK_ERROR_DISCONNECTED_REMOTE_CLOSE;
                            if (OnDisconnected != null)
                                OnDisconnected(m_enSockError);
                            // The next accept must be started before returning, or the server
                            // would stop taking connections.
                            listener.BeginAcceptTcpClient(new AsyncCallback(DoAcceptCallback), listener);
                            return;
                        }
                        if (tcpStream.CanRead)
                        {
		                    // Each client gets its own buffer, so reads from different clients
		                    // never overwrite each other.
		                    byte[] buffer = new byte[MAX_BUFFER_SIZE];

	                        AsyncStateData stateData = new AsyncStateData();
	                        stateData.Buffer = buffer;
	                        stateData.client = client;
	                        stateData.strClientID = strClientID;
                            try
                            {
                                // Only the first read starts here; DoRecvCallback starts each
                                // later read itself.
                                tcpStream.BeginRead(
                                    buffer, 0, buffer.Length,
                                    new AsyncCallback(DoRecvCallback), stateData);
                            }
                            catch
                            {
                                Disconnect(strClientID);
                                Console.WriteLine("Sorry.  You cannot read from this NetworkStream.");
                                m_enSockError = HASockError.SOCK_ERROR_DISCONNECTED_REMOTE_CLOSE;
                                if (OnDisconnected != null)
                                    OnDisconnected(m_enSockError);
                                listener.BeginAcceptTcpClient(new AsyncCallback(DoAcceptCallback), listener);
                                return;
                            }
                        }
                        else
                        {
                            Disconnect(strClientID);
                            Console.WriteLine("Sorry.  You cannot read from this NetworkStream.");
                            m_enSockError = HASockError.SOCK_ERROR_DISCONNECTED_REMOTE_CLOSE;
                            if (OnDisconnected != null)
                                OnDisconnected(m_enSockError);
                            listener.BeginAcceptTcpClient(new AsyncCallback(DoAcceptCallback), listener);
                            return;
                        }
					}
				}
				catch(SocketException e)
				{
					// When EndAcceptTcpClient throws, strClientID is still null and this call does
					// nothing; the next accept is still started.
					Disconnect(strClientID);
					log.Error(string.Format("[HASockServer] DoAcceptCallback : TcpListener Exception - {0}", e.Message));
					m_enSockError = HASockError.SOCK_ERROR_DISCONNECTED_CLIENT_CORRUPT;
					if(OnDisconnected != null)
						OnDisconnected(m_enSockError);
					listener.BeginAcceptTcpClient(new AsyncCallback(DoAcceptCallback), listener);
					return;
				}
                catch(ObjectDisposedException)
                {
                    // No new accept is started here, so this listener stops accepting.
                    return;
                }


				Console.WriteLine("Client connected completed");

	            // A new accept is started after every client, whether it connected or failed above.
	            // Only a stopped or replaced listener ends accepting.
	            listener.BeginAcceptTcpClient(
		            new AsyncCallback(DoAcceptCallback), listener);
			}
		}

		// Receive the response from the remote device.
        public void DoRecvCallback(IAsyncResult ar)
		{
			AsyncStateData stateData = (AsyncStateData)ar.AsyncState;
			if (stateData == null) return;

			byte[] buffer = stateData.Buffer;
            TcpClient client = stateData.client;
			string strClientID = stateData.strClientID;

            // After StopServer, each completed read closes its client instead of starting another
            // read.
            if (!m_bStarted)
            {
                Disconnect(strClientID);
                Console.WriteLine("Disconnected!!!");
                if (OnDisconnected != null)
                    OnDisconnected(m_enSockError);
                return;
            }
            NetworkStream stream = null;

            try
            {
                stream = client.GetStream();
            }
            catch (Exception e)
            {
				Disconnect(strClientID);
				log.Error(string.Format("[HASockServer] DoRecvCallback : TcpListener Exception - {0}", e.Message));
				m_enSockError = HASockError.SOCK_ERROR_DISCONNECTED_CLIENT_CORRUPT;
                Console.WriteLine("Disconnected: Error {0}", e.ToString());
                if (OnDisconnected != null)
                    OnDisconnected(m_enSockError);
                return;
            }

			int read = 0;
            try
            {
                // EndRead returns the byte count; 0 means the remote side closed the connection in
                // an orderly way.
                read = stream.EndRead(ar);
            }
            catch (Exception e)
            {
				Disconnect(strClientID);
				log.Error(string.Format("[HASockServer] DoRecvCallback : TcpListener Exception - {0}", e.Message));
				m_enSockError = HASockError.SOCK_ERROR_DISCONNECTED_CLIENT_CORRUPT;
                Console.WriteLine("Disconnected: Error {0}", e.ToString());
                if (OnDisconnected != null)
                    OnDisconnected(m_enSockError);
                return;
            }


            if (read == 0)
            {
                Disconnect(strClientID);
                Console.WriteLine("Disconnected!!!");

                if (OnDisconnected != null)
                    OnDisconnected(m_enSockError);
                return;
            }

            // Only the first read bytes are valid. For example, if 10 bytes arrive after an
            // earlier 100-byte read, bytes 10 to 99 still hold the old data. The buffer is reused
            // as soon as this returns, so a callback that keeps the data must copy it, and a slow
            // callback delays this client's next read.
            if (OnReceived != null)
                OnReceived(strClientID, buffer, read);

            if (stream.CanRead)
            {
                try
                {
                    // Starting the next read with the same state keeps the loop going until the
                    // client closes or an error occurs.
                    stream.BeginRead(buffer, 0, buffer.Length,
                                    new AsyncCallback(DoRecvCallback), stateData);
                }
                catch (Exception e)
                {
					log.Error(string.Format("[HASockServer] DoRecvCallback : TcpListener Exception - {0}", e.Message));

					Disconnect(strClientID);
                    Console.WriteLine("Server: BeginRead Error: {0}", e.ToString());
                    if (OnDisconnected != null)
                        OnDisconnected(m_enSockError);
                }
            }
            else
            {
                Disconnect(strClientID);
                Console.WriteLine("Server: BeginRead Error");
                if (OnDisconnected != null)
                    OnDisconnected(m_enSockError);
            }
        }

        // Send a command to the remote device.
		public bool Send(string strClientID, byte[] sendBytes)
        {
			if (strClientID == null || sendBytes == null) return false;

            TcpClient client = GetClient(strClientID);
            if (client == null) return false;

			NetworkStream stream = null;

			try
			{
                stream = client.GetStream();

                if (stream.CanWrite)
                {
                    try
                    {
                        stream.Write(sendBytes, 0, sendBytes.Length);
                    }
                    catch (Exception e)
                    {
                        m_enSockError = HASockError.SOCK_ERROR_DISCONNECTED_REMOTE_CLOSE;
                        Disconnect(strClientID);
                        log.Error(string.Format("[HASockClient] Send : m_tcpClient Exception - {0}", e.Message));
                        if (OnDisconnected != null)
                            OnDisconnected(m_enSockError);
                        return false;
                    }
                }
                else
                {
                    m_enSockError = HASockError.SOCK_ERROR_DISCONNECTED_REMOTE_CLOSE;
                    Disconnect(strClientID);
                    Console.WriteLine("Disconnected!!!");
                    if (OnDisconnected != null)
                        OnDisconnected(m_enSockError);
                    return false;
                }
			}
			catch(Exception e)
			{
				log.Error(string.Format("[HASockServer] SendToResponse : TcpListener Exception - {0}", e.Message));
				m_enSockError = HASockError.SOCK_ERROR_DISCONNECTED_REMOTE_CLOSE;
				Disconnect(strClientID);
				Console.WriteLine("Disconnected!!!");
				if (OnDisconnected != null)
					OnDisconnected(m_enSockError);
				return false;
			}
			return true;
		}

		/// <summary>
		/// The finally block removes the client from the map even if closing it throws; a null or
		/// unknown ID does nothing.
		/// </summary>
		private void Disconnect(string strClientID)
		{
            TcpClient client = GetClient(strClientID);
            if (client != null)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    if (stream != null)
                        stream.Close();
                    client.Close();
                }
                catch(Exception e)
				{
					log.Error(string.Format("[HASockServer] Disconnect : TcpListener Exception - {0}", e.Message));
				}
				finally
				{
					RemoveClient(strClientID);
				}
            }
		}

        /// <summary>
        /// The loop repeats until it draws an ID not already in the map, so the new entry is always
        /// added without a duplicate key.
        /// </summary>
        public void AddClient(TcpClient client, out string strClientID)
        {
            strClientID = null;

            if (!m_bStarted)
                return;

            if (client == null)
                return;

            lock (m_lockSession)
            {
                do
                {
                    strClientID = GetNewClientID();
                } while (m_listClients.ContainsKey(strClientID));
                m_listClients.Add(strClientID, client);
            }
        }

        /// <summary>
        /// Returns null for a null or empty ID or an ID not in the map; the lookup runs under the
        /// session lock.
        /// </summary>
        public TcpClient GetClient(string strClientID)
        {
            if (string.IsNullOrEmpty(strClientID))
                return null;

            TcpClient client = null;
            lock (m_lockSession)
            {
                m_listClients.TryGetValue(strClientID, out client);
            }

            return client;
        }

        public void RemoveClient(string strClientID)
        {
            if (string.IsNullOrEmpty(strClientID))
                return;

            lock (m_lockSession)
            {
                m_listClients.Remove(strClientID);
            }
        }

        /// <summary>
        /// Only empties the map; the connections themselves are not closed.
        /// </summary>
        public void RemoveAllClients()
        {
            lock (m_lockSession)
            {
                m_listClients.Clear();
            }
        }

        private string GetNewClientID()
        {
            // The upper bound is exclusive, so IDs range from "1" to "2147483646".
            int n = m_random.Next(1, Int32.MaxValue);
            return Convert.ToString(n);
        }

    }

}
