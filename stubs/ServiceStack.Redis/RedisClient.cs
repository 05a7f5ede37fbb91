// Stand-in for ServiceStack.Redis, which no registry here serves: only the members that
// HAUtility's RedisPublisher and RedisConsumer call, handing the work on to StackExchange.Redis.
using System;
using System.Collections.Generic;
using StackExchange.Redis;

namespace ServiceStack.Redis
{
    /// <summary>
    /// Thrown when the server can't be reached or refuses the password.
    /// </summary>
    public class RedisException : Exception
    {
        public RedisException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public interface IRedisClient : IDisposable
    {
        string Password { get; set; }

        /// <summary>
        /// Returns how many subscribers received the message.
        /// </summary>
        long PublishMessage(string toChannel, string message);

        IRedisSubscription CreateSubscription();
    }

    public interface IRedisSubscription : IDisposable
    {
        Action<string> OnSubscribe { get; set; }
        Action<string> OnUnSubscribe { get; set; }
        Action<string, string> OnMessage { get; set; }
        long SubscriptionCount { get; }

        void SubscribeToChannels(params string[] channels);
        void UnSubscribeFromAllChannels();
    }

    public class RedisClientFactory
    {
        public static readonly RedisClientFactory Instance = new RedisClientFactory();

        /// <summary>
        /// The connection opens on first use, so Password can still be set.
        /// </summary>
        public IRedisClient CreateRedisClient(string host, int port)
        {
            return new RedisClient(host, port);
        }
    }

    internal sealed class RedisClient : IRedisClient
    {
        private readonly string host;
        private readonly int port;
        private readonly object connectLock = new object();
        private ConnectionMultiplexer connection;

        public string Password { get; set; }

        public RedisClient(string host, int port)
        {
            this.host = host;
            this.port = port;
        }

        internal ISubscriber Subscriber
        {
            get
            {
                lock (connectLock)
                {
                    if (connection == null)
                    {
                        ConfigurationOptions options = new ConfigurationOptions { Password = Password, AbortOnConnectFail = true, ConnectTimeout = 3000 };
                        options.EndPoints.Add(host, port);
                        connection = Call(() => ConnectionMultiplexer.Connect(options));
                    }
                    return connection.GetSubscriber();
                }
            }
        }

        internal static T Call<T>(Func<T> command)
        {
            try
            {
                return command();
            }
            catch (StackExchange.Redis.RedisException e)
            {
                throw new RedisException(e.Message, e);
            }
        }

        public long PublishMessage(string toChannel, string message)
        {
            ISubscriber subscriber = Subscriber;
            return Call(() => subscriber.Publish(RedisChannel.Literal(toChannel), message));
        }

        public IRedisSubscription CreateSubscription()
        {
            return new RedisSubscription(this);
        }

        public void Dispose()
        {
            lock (connectLock)
            {
                if (connection != null)
                {
                    connection.Dispose();
                    connection = null;
                }
            }
        }
    }

    internal sealed class RedisSubscription : IRedisSubscription
    {
        private readonly RedisClient client;
        private readonly List<string> channels = new List<string>();

        public Action<string> OnSubscribe { get; set; }
        public Action<string> OnUnSubscribe { get; set; }
        public Action<string, string> OnMessage { get; set; }

        public long SubscriptionCount
        {
            get { lock (channels) { return channels.Count; } }
        }

        public RedisSubscription(RedisClient client)
        {
            this.client = client;
        }

        /// <summary>
        /// Returns as soon as each channel is subscribed, and messages come in on
        /// StackExchange.Redis's own threads. ServiceStack.Redis's SubscribeToChannels instead
        /// blocks the calling thread, reading messages until every channel is unsubscribed.
        /// </summary>
        public void SubscribeToChannels(params string[] channelNames)
        {
            ISubscriber subscriber = client.Subscriber;
            foreach (string channel in channelNames)
            {
                RedisClient.Call(() => { subscriber.Subscribe(RedisChannel.Literal(channel), (ch, message) => OnMessage?.Invoke(channel, message)); return true; });
                lock (channels) { channels.Add(channel); }
                OnSubscribe?.Invoke(channel);
            }
        }

        public void UnSubscribeFromAllChannels()
        {
            ISubscriber subscriber = client.Subscriber;
            string[] subscribed;
            lock (channels) { subscribed = channels.ToArray(); }
            foreach (string channel in subscribed)
            {
                RedisClient.Call(() => { subscriber.Unsubscribe(RedisChannel.Literal(channel)); return true; });
                lock (channels) { channels.Remove(channel); }
                OnUnSubscribe?.Invoke(channel);
            }
        }

        /// <summary>
        /// Does nothing in this stub. ServiceStack.Redis's subscription unsubscribes from its
        /// channels when disposed.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
