/*
 * Manages one ServiceStack Redis client that publishes type-serialized messages to channels,
 * tracked by a status of Starting, Started, Stopping, Stopped or Error. Start creates the client
 * from RedisClientFactory and sets its decrypted password. The publish methods refuse to run
 * unless Status is Started. Publish, on an exception, calls Stop, marks Error and reports through
 * the ErrorCallback, so the caller must Start again. IsServerOnline probes the host with a ping
 * and a TCP connect, independent of the client.
 */
using System;

namespace HAUtility.Redis {
	using System;
	using System.Net.Sockets;
	using log4net;
	using ServiceStack.Redis;
	using ServiceStack.Text;
	using HAUtility.DataDefinition;
	using HAUtility.LangLib;
	using HAUtility.Encryption;
	using System.Reflection;

	/// <summary>
	/// Pairs a publish error code with a received-client count; the one-argument constructor sets
	/// the count to 0.
	/// </summary>
	public struct PUBLISH_RESULT
	{
		public REDIS_PUBLISH_ERROR	publish_error;
		public int					receivedClientCount;

		public PUBLISH_RESULT(REDIS_PUBLISH_ERROR error, int count)
		{
			publish_error		= error;
			receivedClientCount	= count;
		}

		public PUBLISH_RESULT(REDIS_PUBLISH_ERROR error)
		{
			publish_error		= error;
			receivedClientCount	= 0;
		}
	}

	/// <summary>
	/// Wraps one broker client. Every method runs under redisLockObj, so Start, Stop and publishes
	/// never overlap.
	/// </summary>
	public sealed class RedisPublisher
	{
		#region [Variable]
		private readonly ILog	log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private readonly string	host;
		private readonly int	port;
		
		private IRedisClient	publisher;

		private readonly ErrorCallback	OnErrorStatus;

		private object			redisLockObj;
		/// <summary>
		/// Kept separate from redisLockObj so Status and GetStatus can be read without waiting for
		/// a publish or a Start in progress.
		/// </summary>
		private object			lockStatus = new object();
		#endregion

		#region [Status]
		private ModuleStatus _status { get; set; }
		private ModuleStatus Status
		{
			get
			{
				lock( lockStatus )
				{
					return _status;
				}
			} 
			set
			{
				lock( lockStatus )
				{
					_status = value;
				}
			}
		}

		/// <summary>
		/// Read-only view of the same value for callers; only this class changes it.
		/// </summary>
		public ModuleStatus GetStatus
		{
			get
			{
				lock( lockStatus )
				{
					return _status;
				}
			} 
		}
		#endregion

		public RedisPublisher(string host, int port, ErrorCallback onErrorStatus)
		{
			this.host = host;
			this.port = port;
			this.OnErrorStatus = onErrorStatus;

			this.redisLockObj = new object();
		}

		/// <summary>
		/// Needs no Start: a ping to host with a 120 ms timeout must succeed before a TCP connect
		/// to port is tried, and any failure returns false without changing Status.
		/// </summary>
		public bool IsServerOnline()
		{
			lock(this.redisLockObj)
			{
				bool retVal = false;

				try
				{
					if(this.PingTest(this.host, 120))
					{
						if(this.ConnectTest(this.host, this.port))
						{
							retVal = true;
						}
						else
						{
							log.Debug("[RedisPublisher] IsServerOnline : Server port is close, End IsServerOnline ");
							retVal = false;
						}
					}
					else
					{
						log.Debug("[RedisPublisher] IsServerOnline : Server is offline, End IsServerOnline ");
						retVal = false;
					}
				}
				catch(Exception e)
				{
					log.Error(string.Format("[RedisPublish] IsServerOnline : Server Connection Failed - {0}", e.Message));
					retVal = false;
				}

				return retVal;
			}
		}

		/// <summary>
		/// Uses a real publish as a probe: true means the call did not throw, whatever the
		/// subscriber count, and a failure leaves Status and the client untouched.
		/// </summary>
		public bool IsServerAlive<T>(string channel, T message)
		{
			lock(this.redisLockObj)
			{
				if(this.Status != ModuleStatus.Started)
				{
					log.Debug("[RedisPublisher] IsServerAlive : RedisPublisher is not started, End IsServerAlive ");
					return false;
				}

				try
				{
					log.Debug("[RedisPublisher] IsServerAlive : Check Service Alive... ");
					this.publisher.PublishMessage(channel, TypeSerializer.SerializeToString<T>(message));					
				}
				catch(Exception e)
				{
					log.Error(string.Format("[RedisPublish] IsServerAlive : Server Connection Failed - {0}", e.Message));
					return false;
				}

				return true;
			}
		}

		/// <summary>
		/// Returns true when at least one subscriber received the message. On failure it does not
		/// stop the publisher or raise the error callback.
		/// </summary>
		public bool PublishOnly<T>(string channel, T message) {
			lock(this.redisLockObj)
			{
				if(this.Status != ModuleStatus.Started)
				{
					log.Debug("[RedisPublisher] PublishOnly : RedisPublisher is not started, End Publish ");
					return false;
				}

				try
				{	
					return this.publisher.PublishMessage(channel, TypeSerializer.SerializeToString<T>(message)) > 0;
				}
				catch(Exception e)
				{
					log.Error(string.Format("[RedisPublish] createPublisher : exception - e1 {0}\n{1}", e.Message, e.StackTrace));
					return false;
				}
			}
		}

		/// <summary>
		/// Succeeds only when exactly one subscriber received the message, so with two subscribers
		/// this returns false where PublishOnly returns true. Unlike PublishOnly, it reports a call
		/// made before Start through ERROR_0006.
		/// </summary>
		public bool Publish<T>(string channel, T message)
		{
			lock(this.redisLockObj)
			{
				if(this.Status != ModuleStatus.Started)
				{
					log.Debug("[RedisPublisher] Publish : RedisPublisher is not started, End Publish ");
					this.OnErrorStatus(new ErrorInfo(ERROR_CODE.ERROR_0006, ErrorMessageType.STRING, LangManager.TransLanguage((int)ERROR_CODE.ERROR_0006)));
					return false;
				}

				try
				{
					return this.publisher.PublishMessage(channel, TypeSerializer.SerializeToString<T>(message)) == 1;
				}
				catch(Exception e)
				{
					log.Error(string.Format("[RedisPublish] Publish : exception - e1 {0}\n{1}", e.Message, e.StackTrace));

					// Stop takes redisLockObj again on this same thread; C# locks are re-entrant,
					// so this does not deadlock. Status is set to Error after Stop because Stop
					// ends in Stopped, and Error lets a later Start run.
					this.Stop();

					this.Status = ModuleStatus.Error;

					this.OnErrorStatus(new ErrorInfo(ERROR_CODE.ERROR_0019, ErrorMessageType.STRING, e.Message));

					return false;
				}
			}
		}

		/// <summary>
		/// Does nothing while Starting or Started. From any other status it builds a new client and
		/// sets its password by decrypting HAEnvironment.REDIS_PASSWORD on every call.
		/// </summary>
		public void Start()
		{
			lock(this.redisLockObj)
			{
				if(this.Status == ModuleStatus.Starting || this.Status == ModuleStatus.Started)
				{
					log.Debug("[RedisPublisher] Start : Already RedisPublisher Started");
					return;
				}

				try
				{
					this.Status = ModuleStatus.Starting;

					this.publisher = RedisClientFactory.Instance.CreateRedisClient(this.host, this.port);

					this.publisher.Password = AES256Cipher.Decrypt(HAEnvironment.REDIS_PASSWORD, HAEnvironment.AES256_CIPHER_KEY);

					this.Status = ModuleStatus.Started;

					log.Debug(string.Format("[RedisPublisher] Start : RedisPublisher Started Host - {0}:{1}", this.host, this.port));
				}
				catch(Exception e)
				{
					log.Error(string.Format("[RedisPublish] createPublisher : exception e1- {0}", e.Message));
					this.OnErrorStatus(new ErrorInfo(ERROR_CODE.ERROR_0007, ErrorMessageType.STRING, e.Message));

					// Stop sees Starting and disposes any client created before the failure; Error
					// is set afterwards so it replaces the Stopped that Stop leaves. If that
					// Dispose throws, ERROR_0008 is reported as well.
					this.Stop();

					this.Status = ModuleStatus.Error;
				}
			}
		}

		public void Stop()
		{
			lock(this.redisLockObj)
			{
				// Any other status, including Error and Starting, goes on to release the client.
				if(this.Status == ModuleStatus.Stopping || this.Status == ModuleStatus.Stopped)
				{
					log.Debug("[RedisPublisher] Start : Already RedisPublisher Stopped");
					return;
				}

				this.Status = ModuleStatus.Stopping;

				if(this.publisher != null)
				{
					try
					{
						this.publisher.Dispose();
						this.publisher = null;

						this.Status = ModuleStatus.Stopped;
						log.Debug("[RedisPublisher] Stop : RedisPublisher Stopped / Publisher Disposed!");
					}
					catch(Exception e)
					{
						// The client reference is kept when Dispose throws, and because Error does
						// not end the next Stop early, that call tries to dispose it again.
						this.Status = ModuleStatus.Error;
						log.Error(string.Format("[RedisPublisher] Stop : Exception - {0}", e.Message));
						this.OnErrorStatus(new ErrorInfo(ERROR_CODE.ERROR_0008, ErrorMessageType.STRING, e.Message));
					}
				}
				else
				{
					this.Status = ModuleStatus.Stopped;
					log.Debug("[RedisPublisher] Stop : RedisPublisher Stopped / Publisher is null!");
				}
			}
		}

		/// <summary>
		/// Returns true only for an ICMP reply with Success within timeout ms; errors such as an
		/// unresolvable host name are logged and give false.
		/// </summary>
		private bool PingTest(string address, int timeout) {
			bool   retVal = false;
			System.Net.NetworkInformation.Ping pingSender = null;

			try {
				pingSender = new System.Net.NetworkInformation.Ping( );
				System.Net.NetworkInformation.PingReply reply = pingSender.Send( address, timeout );

				if( reply.Status == System.Net.NetworkInformation.IPStatus.Success ) {
					retVal = true;
				}
			} catch(Exception e) {
				log.Error( string.Format("[RedisPublish] PingTest : exception e - {0}", e.Message) );
			} finally {
				if( pingSender != null ) pingSender.Dispose( );
			}

			return retVal;
		}

		/// <summary>
		/// The socket is IPv4 (InterNetwork); exceptions from creating or connecting it are logged
		/// and give false.
		/// </summary>
		private bool ConnectTest(string ip, int port) {
			bool   retVal = false;
			Socket        tcpIp = null;
		
			try {
				tcpIp = new Socket( AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp );
				tcpIp.SetSocketOption( SocketOptionLevel.Socket, SocketOptionName.DontLinger, false );

				IAsyncResult asyncResult = tcpIp.BeginConnect( ip, port, null, null );
				// Waits at most 100 ms for the connect, which must have succeeded: a refused one
				// also ends the wait. The socket is closed right after either way, so this tests
				// the port and does not keep a connection.
				retVal = asyncResult.AsyncWaitHandle.WaitOne( 100, true ) && tcpIp.Connected;
			} catch(Exception e) {
				log.Error( string.Format("[RedisPublish] ConnectTest : exception e - {0}", e.Message) );
			} finally {
				if( tcpIp != null ) tcpIp.Close( );
			}

			return retVal;
		}
	}
}
