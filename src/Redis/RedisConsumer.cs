/*
 * Listens on Redis pub/sub channels through ServiceStack and passes each message, deserialized to
 * the type registered for its channel, to that channel's callback. AddSubscription registers
 * channels while the consumer is not running. Start creates the client and subscription, then
 * subscribes on a background task. Stop unsubscribes, releases the client and drops every
 * registration on another task, so channels must be added again before the next Start. Start and
 * Stop return before the state settles: OnSubscribe sets Started, and OnUnSubscribe sets Stopped.
 * Successes and failures both go to the constructor's ErrorCallback.
 */
using HAUtility.DataDefinition;
using ServiceStack.Redis;
using ServiceStack.Text;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;


namespace HAUtility.Redis
{
    public sealed class RedisConsumer
    {
        private readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private ModuleStatus _status { get; set; }
        /// <summary>
        /// lockStatus is held only for a single read or write, with nothing else locked inside it,
        /// so it never nests with listenerLocker in the opposite order.
        /// </summary>
        private ModuleStatus Status { get { lock (lockStatus) { return _status; } } set { lock (lockStatus) { _status = value; } } }
        /// <summary>
        /// Callers read this to follow progress, because Start and Stop return before the status
        /// settles.
        /// </summary>
        public ModuleStatus GetStatus { get { lock (lockStatus) { return _status; } } }

        private object lockStatus = new object();
        private readonly int port;

        private readonly string host;

        /// <summary>
        /// Receives failures, and also subscription success as ERROR_0000. It is invoked on
        /// whichever thread detects the event.
        /// </summary>
        private readonly ErrorCallback OnErrorStatus;

        /// <summary>
        /// Serializes AddSubscription, Start, Stop's cleanup task, Dispose and the listener lookup
        /// in OnMessage, and guards listenersDB.
        /// </summary>
        private Object listenerLocker;

        private object consumerLocker;
        private IRedisClient consumer;
        private IRedisSubscription subscription;
        /// <summary>
        /// Maps a channel name to a MessageListener&lt;T&gt; stored as object, since each channel
        /// can have its own T.
        /// </summary>
        private Dictionary<string, object> listenersDB;

        public RedisConsumer(string host, int port, ErrorCallback onErrorStatus)
        {
            this.host = host;
            this.port = port;

            OnErrorStatus = onErrorStatus;

            listenerLocker = new Object();
            consumerLocker = new object();
            Status = ModuleStatus.Stopped;
            listenersDB = new Dictionary<string, object>();
        }

        /// <summary>
        /// While Status is Starting or Started, the call is only logged and the callback is not
        /// registered. A channel that is already present throws, so each channel has exactly one
        /// listener.
        /// </summary>
        public void AddSubscription<T>(string channel, MessageCallback<T> messageCallback)
        {
            lock (listenerLocker)
            {
                if (Status == ModuleStatus.Starting || Status == ModuleStatus.Started)
                {
                    log.Debug(string.Format("[RedisConsumer] AddSubscription : Already Subscription Started ... Ch - {0}", channel));
                    return;
                }

                if (listenersDB.ContainsKey(channel))
                {
                    log.Error(string.Format("[RedisConsumer] AddSubscription : Subscription Channel [{0}] is enrolled, but Not Started", channel));
                    throw new Exception("[RedisConsumer] AddSubscription : Subscription Channel [" + channel + "] is enrolled, but Not Started");
                }

                try
                {
                    listenersDB.Add(channel, new MessageListener<T>(messageCallback));
                    log.Debug(string.Format("[RedisConsumer] AddSubscription :  Subscription Started Ch - {0}", channel));
                }
                catch (Exception ex)
                {
                    log.Error(string.Format("[RedisConsumer] AddSubscription : AddSubscription Exception - {0}", ex.Message));
                    return;
                }
            }
        }

        /// <summary>
        /// Returns once the client exists and the subscribe task is queued; Started is reached
        /// later, in OnSubscribe.
        /// </summary>
        public void Start()
        {
            lock (listenerLocker)
            {
                try
                {
                    if (Status == ModuleStatus.Starting || Status == ModuleStatus.Started)
                    {
                        log.Debug("[RedisConsumer] Start : Already RedisConsumer is Started");
                        return;
                    }
                    // Set before connecting, so a second Start or an AddSubscription made
                    // meanwhile is turned away.
                    Status = ModuleStatus.Starting;

                    log.Error(string.Format("//////////////[RedisConsumer] Start : RedisClientFactory.Instance.CreateRedisClient - ServerAddress:{0}, Port{1}", host, port));
                    // The client and subscription are created under the lock, so Stop's cleanup,
                    // which takes the same lock, cannot release them half-built.
                    consumer = RedisClientFactory.Instance.CreateRedisClient(host, port);
                    //pwd 입력
                    consumer.Password = Encryption.AES256Cipher.Decrypt(HAEnvironment.REDIS_PASSWORD, HAEnvironment.AES256_CIPHER_KEY);
                    subscription = consumer.CreateSubscription();
                }
                catch (RedisException ex)
                {
                    // Error is neither Starting nor Started, so AddSubscription and Start can be
                    // called again after this report.
                    Status = ModuleStatus.Error;
                    log.Error(string.Format("[RedisConsumer] Start : CreateRedisClient RedisException - {0}", ex.Message));
                    OnErrorStatus.Invoke(new ErrorInfo(ERROR_CODE.ERROR_0020, ErrorMessageType.STRING, ex.Message + "\n" + ex.StackTrace));
                    return;
                }
                catch (Exception ex)
                {
                    Status = ModuleStatus.Error;
                    log.Error(string.Format("[RedisConsumer] Start : CreateRedisClient Exception - {0}", ex.Message));
                    OnErrorStatus.Invoke(new ErrorInfo(ERROR_CODE.ERROR_0020, ErrorMessageType.STRING, ex.Message + "\n" + ex.StackTrace));
                    return;
                }

                try
                {
                    // The callbacks are assigned before SubscribeToChannels so the first
                    // confirmation and the first messages reach them. The subscribe itself runs on
                    // the task, outside listenerLocker.
                    Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            // add subscription delegates ...
                            subscription.OnSubscribe = (subscribedChannel) =>
                            {
                                OnSubscribe(subscribedChannel);
                            };
                            subscription.OnUnSubscribe = (unSubscribedChannel) =>
                            {
                                OnUnSubscribe(unSubscribedChannel);
                            };
                            subscription.OnMessage = (receivedChannel, receivedMessage) =>
                            {
                                OnMessage(receivedChannel, receivedMessage);
                            };
                            // Subscribes to the channels registered at this moment;
                            // AddSubscription refuses new ones while the consumer is Starting or
                            // Started.
                            subscription.SubscribeToChannels(listenersDB.Keys.ToArray());
                        }
                        catch (Exception ex)
                        {
                            // The server can't be reached or refuses the password: reported like a
                            // failed Start, so a later Start tries again.
                            Status = ModuleStatus.Error;
                            log.Error(string.Format("[RedisConsumer] Start : SubscribeToChannels Exception - {0}", ex.Message));
                            OnErrorStatus.Invoke(new ErrorInfo(ERROR_CODE.ERROR_0020, ErrorMessageType.STRING, ex.Message + "\n" + ex.StackTrace));
                        }
                    });
                }
                catch (Exception ex)
                {
                    // Only a failure to queue the task lands here, because failures inside the
                    // task are caught within it.
                    log.Error(string.Format("[RedisConsumer] Start : Task.Factory.StartNew Exception - {0}", ex.Message));
                    OnErrorStatus.Invoke(new ErrorInfo(ERROR_CODE.ERROR_0020, ErrorMessageType.STRING, ex.Message + "\n" + ex.StackTrace));
                    return;
                }
            }
        }

        public void Stop()
        {
            lock (listenerLocker)
            {
                // Error and Starting still proceed, so a failed or unfinished start can also be
                // cleaned up.
                if (Status == ModuleStatus.Stopping || Status == ModuleStatus.Stopped)
                {
                    log.Debug("[RedisConsumer] Stop : Already RedisConsumer is Stopped");
                    return;
                }
                // Status stays Stopping until OnUnSubscribe sets Stopped. Start and
                // AddSubscription do not refuse Stopping.
                Status = ModuleStatus.Stopping;

                Task.Factory.StartNew(() =>
                {
                    // Under listenerLocker, so a restart by AddSubscription or Start waits until the
                    // old client is released and the listeners are deleted.
                    lock (listenerLocker)
                    {
                        // Each step has its own try, so a failure in one step is logged and the
                        // later steps still release the client and clear the listeners.
                        if (subscription != null)
                        {
                            try
                            {
                                subscription.UnSubscribeFromAllChannels();
                                subscription.Dispose();
                                subscription = null;
                                log.Debug("[RedisConsumer] Stop(1/4) : Consumer Subscription Stopped");
                            }
                            catch (Exception ex)
                            {
                                log.Error(string.Format("[RedisConsumer] Stop(1/4) : Consumer Subscription Stop Exception - {0}", ex.Message));
                            }
                        }

                        if (consumer != null)
                        {
                            try
                            {
                                consumer.Dispose();
                                consumer = null;
                                log.Debug("[RedisConsumer] Stop(2/4) : Consumer Stopped");
                            }
                            catch (Exception ex)
                            {
                                log.Error(string.Format("[RedisConsumer] Stop(2/4) : Consumer Stop Exception - {0}", ex.Message));
                            }
                        }

                        // The null check covers Dispose, which may already have set listenersDB to
                        // null before this task gets the lock.
                        if (listenersDB != null && listenersDB.Count > 0)
                        {
                            try
                            {
                                // Because the listeners are cleared here, every registration ends
                                // with Stop.
                                listenersDB.Clear();
                                log.Debug("[RedisConsumer] Stop(3/4) : Delete listeners");
                            }
                            catch (Exception ex)
                            {
                                log.Error(string.Format("[RedisConsumer] Stop(3/4) : Delete listeners Exception - {0}", ex.Message));
                            }
                        }
                        log.Debug("[RedisConsumer] Stop(4/4) : RedisConsumer is Stopped");
                    }
                });
            }
        }

        /// <summary>
        /// Binds a callback to its message type, so OnMessage can treat listeners of any T the same
        /// way.
        /// </summary>
        internal sealed class MessageListener<T>
        {
            private readonly MessageCallback<T> messageCallback;
            private readonly Type messageType;

            public MessageListener(MessageCallback<T> messageCallback)
            {
                this.messageCallback = messageCallback;
                messageType = typeof(T);
            }

            public void NotifyMessage(string message)
            {
                // Deserializes with ServiceStack's TypeSerializer, using the type captured at
                // construction.
                object deserializedMessage = TypeSerializer.DeserializeFromString(message, messageType);

                // A message that yields null or a different type is dropped without calling back
                // or reporting anything.
                if (deserializedMessage != null && deserializedMessage is T)
                {
                    messageCallback.Invoke((T)deserializedMessage);
                }
            }
        }

        /// <summary>
        /// Runs on the subscription's thread when Redis confirms a subscribe.
        /// </summary>
        void OnSubscribe(string channel)
        {
            log.Info(string.Format("////////////////////////OnSubscribe Is OK////////////////////////"));
            log.Info(string.Format("[RedisConsumer] OnSubscribe : {0} / subscriptionCount - {1}", channel, subscription.SubscriptionCount));
            Status = ModuleStatus.Started;  //Very Very Very Very Very Last change Status
            // ERROR_0000 with a text payload is how success reaches the same callback that reports
            // failures.
            OnErrorStatus.Invoke(new ErrorInfo(ERROR_CODE.ERROR_0000, ErrorMessageType.STRING, "Success Subscribe\n"));
        }

        void OnUnSubscribe(string channel)
        {
            log.Info(string.Format("////////////////////////OnUnSubscribe Is OK////////////////////////"));
            // Stop may already have released the subscription while this callback runs.
            IRedisSubscription current = subscription;
            log.Info(string.Format("[RedisConsumer] OnUnSubscribe: {0} / subscriptionCount - {1}", channel, current == null ? 0 : current.SubscriptionCount));
            // Setting Stopped here rather than in Stop marks the point where Redis has confirmed
            // the unsubscribe.
            Status = ModuleStatus.Stopped;  //Very Very Very Very Very Last change Status
        }

        void OnMessage(string channel, string message)
        {
            // The listener is looked up under listenerLocker, because Stop and Dispose clear the
            // listeners on another thread; a channel no longer listened to is passed over.
            object listener = null;
            lock (listenerLocker)
            {
                if (listenersDB != null) { listenersDB.TryGetValue(channel, out listener); }
            }
            // dynamic resolves NotifyMessage on the stored MessageListener<T> at run time. The
            // callback runs outside the lock, so a slow handler does not hold up Stop or
            // AddSubscription.
            if (listener != null) { ((dynamic)listener).NotifyMessage(message); }
        }

        /// <summary>
        /// Stop only queues its cleanup, so the lock below may be taken before or after that
        /// cleanup runs. Either order ends with the subscription released, the listeners cleared
        /// and listenersDB set to null.
        /// </summary>
        public void Dispose()
        {
            // A started consumer is stopped first, so its subscription and connection are released.
            Stop();
            lock (listenerLocker)
            {
                if (listenersDB != null)
                {
                    listenersDB.Clear();
                    listenersDB = null;
                }
            }
        }
    }
}
