/*
 * Runs the HA utility pieces once from a console. It loads the server settings and stores a new
 * password handed over in AES-encrypted form, printing the resulting code with its translated
 * text. It then subscribes a RedisConsumer to one channel on the local Redis server and publishes
 * a single CHECK_CONNECTION message there through a RedisPublishManager. Two ManualResetEvents
 * carry the order across threads: the consumer's error callback sets the first and the message
 * handler sets the second. Each wait is capped at five seconds, after which publisher and consumer
 * are stopped.
 */
using System;
using System.Threading;
using HAUtility;
using HAUtility.Configuration;
using HAUtility.DataDefinition;
using HAUtility.Encryption;
using HAUtility.LangLib;
using HAUtility.Redis;

namespace HAUtility.Example
{
    /// <summary>
    /// Loads the server settings, changes the password, and sends one message over the local
    /// Redis server, as the HA services do.
    /// </summary>
    public class Program
    {
        private const string REDIS_HOST = "127.0.0.1";
        private const int REDIS_PORT = 6379;
        private const string CHANNEL = "HAExample";

        public static void Main(string[] args)
        {
            // Writes HAServer.ini beside the program on the first run.
            ServerConfigurationHandler settings = ServerConfigurationHandler.GetInstance();
            Console.WriteLine("Settings: " + HAEnvironment.SERVER_CONFIGURATION_PATH + " server " + settings.ServerAddress + ":" + settings.ServerPort);

            // The new password is encrypted under the same shared key before it is handed over, so
            // the settings handler receives only ciphertext.
            ERROR_CODE code = settings.ChangePasswordFromEncryptedStr(AES256Cipher.Encrypt("Ha#Pair!9275", HAEnvironment.AES256_CIPHER_KEY));
            Console.WriteLine("Password change: " + code + " " + LangManager.TransLanguage((int)code));

            ManualResetEvent subscribed = new ManualResetEvent(false);
            ManualResetEvent arrived = new ManualResetEvent(false);
            // Shared by consumer and publisher so that every Redis report is printed in the same
            // form.
            ErrorCallback report = error => Console.WriteLine("Redis: " + error.GetErrorMessage());
            RedisConsumer consumer = new RedisConsumer(REDIS_HOST, REDIS_PORT, error =>
            {
                report(error);
                // Only a report whose errorType is ERROR_0000 releases the wait after Start; any
                // other report is just printed.
                if (error.errorType == ERROR_CODE.ERROR_0000) { subscribed.Set(); }
            });
            consumer.AddSubscription<REDIS_MESSAGE>(CHANNEL, message =>
            {
                Console.WriteLine("Arrived: " + message.MessageType + " from " + message.PublisherAddress + " to " + message.ConsumerAddress + " (" + message.Id + ")");
                arrived.Set();
            });
            consumer.Start();
            // Redis pub/sub does not keep a message for a subscriber that joins later, so
            // publishing waits here for the subscription. The wait returns after five seconds
            // either way, and its result is not checked.
            subscribed.WaitOne(5000);

            RedisPublishManager manager = new RedisPublishManager(settings.ServerAddress, CHANNEL, report);
            manager.Start(REDIS_HOST, REDIS_PORT);
            // A new REDIS_MESSAGE already carries a fresh Id from its constructor, and the handler
            // above prints that Id when the message comes back in.
            manager.PublishOnly(CHANNEL, new REDIS_MESSAGE { MessageType = REDIS_MESSAGE_TYPE.CHECK_CONNECTION, PublisherAddress = settings.ServerAddress, ConsumerAddress = "HAClient" });

            // False means the handler never ran within five seconds; the program still goes on to
            // stop both sides.
            if (!arrived.WaitOne(5000))
            {
                Console.WriteLine("Nothing arrived: is redis-server running?");
            }
            manager.Stop();
            consumer.Stop();
        }
    }
}
