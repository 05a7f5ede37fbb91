/*
 * Tests the Redis publisher, consumer and publish manager against the server at TestSupport's host
 * and port. StartConsumer blocks until the consumer signals ERROR_0000 through its error callback,
 * because Redis pub/sub delivers only to subscribers present when a message is published. Publish
 * results follow the count of receivers, so a channel with no subscriber gives false. The manager
 * test pairs two managers and two consumers, so a command sent by one side is answered by the
 * other. A command that nobody answers is reported after a timeout.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using HAUtility.DataDefinition;
using HAUtility.Redis;
using Xunit;

namespace HAUtility.Tests
{
    public class RedisTests
    {
        /// <summary>
        /// Creates, subscribes and starts a consumer, and returns only once its error callback has
        /// passed ERROR_0000; the callback ignores every other code.
        /// </summary>
        private static RedisConsumer StartConsumer<T>(string channel, MessageCallback<T> callback)
        {
            ManualResetEvent subscribed = new ManualResetEvent(false);
            RedisConsumer consumer = new RedisConsumer(TestSupport.REDIS_HOST, TestSupport.REDIS_PORT, error =>
            {
                if (error.errorType == ERROR_CODE.ERROR_0000) { subscribed.Set(); }
            });
            consumer.AddSubscription(channel, callback);
            consumer.Start();
            Assert.True(subscribed.WaitOne(5000), "the consumer reported no ERROR_0000");
            return consumer;
        }

        [Fact]
        public void PublisherCountsTheSubscribersThatReceived()
        {
            ConcurrentQueue<ErrorInfo> errors = new ConcurrentQueue<ErrorInfo>();
            RedisPublisher publisher = new RedisPublisher(TestSupport.REDIS_HOST, TestSupport.REDIS_PORT, errors.Enqueue);
            REDIS_MESSAGE message = new REDIS_MESSAGE { MessageType = REDIS_MESSAGE_TYPE.CHECK_CONNECTION };

            // Publishing before Start fails and reports ERROR_0006.
            Assert.False(publisher.Publish("ha-test-one", message));
            Assert.Contains(errors, e => e.errorType == ERROR_CODE.ERROR_0006);

            RedisConsumer consumer = StartConsumer<REDIS_MESSAGE>("ha-test-one", m => { });
            publisher.Start();
            try
            {
                Assert.Equal(ModuleStatus.Started, publisher.GetStatus);
                // After Start, Publish returns true only when a subscriber received the message,
                // and ha-test-none has none. PublishOnly gives the same results.
                Assert.True(publisher.Publish("ha-test-one", message));
                Assert.False(publisher.Publish("ha-test-none", message));
                Assert.True(publisher.PublishOnly("ha-test-one", message));
                Assert.False(publisher.PublishOnly("ha-test-none", message));
                // IsServerAlive is true even on a channel without subscribers, so it reflects the
                // server rather than the receivers.
                Assert.True(publisher.IsServerAlive("ha-test-none", message));
                Assert.True(publisher.IsServerOnline());
                // A publisher aimed at a free port, where nothing listens, reports the server
                // offline.
                Assert.False(new RedisPublisher(TestSupport.REDIS_HOST, TestSupport.FreePort(), errors.Enqueue).IsServerOnline());
            }
            finally
            {
                // Both are stopped in finally so that no connection outlives a failed assertion.
                publisher.Stop();
                consumer.Stop();
            }
            Assert.Equal(ModuleStatus.Stopped, publisher.GetStatus);
        }

        [Fact]
        public void ConsumerPassesOnAPublishedMessage()
        {
            ConcurrentQueue<REDIS_MESSAGE> received = new ConcurrentQueue<REDIS_MESSAGE>();
            RedisConsumer consumer = StartConsumer<REDIS_MESSAGE>("ha-test-consumer", received.Enqueue);
            RedisConsumer twice = new RedisConsumer(TestSupport.REDIS_HOST, TestSupport.REDIS_PORT, e => { });
            twice.AddSubscription<REDIS_MESSAGE>("ha-test-twice", m => { });
            // Adding the same channel twice throws, and the exact type thrown is Exception.
            Assert.Throws<Exception>(() => twice.AddSubscription<REDIS_MESSAGE>("ha-test-twice", m => { }));

            RedisPublisher publisher = new RedisPublisher(TestSupport.REDIS_HOST, TestSupport.REDIS_PORT, e => { });
            publisher.Start();
            REDIS_MESSAGE sent = new REDIS_MESSAGE { MessageType = REDIS_MESSAGE_TYPE.CLIENT_LOGIN_ACTIVE, PublisherAddress = "serverA", ConsumerAddress = "serverB" };
            // The nested response type is set as well, to show that nested fields survive the
            // trip.
            sent.MessageResponse.ResponseType = RESPONSE_TYPE.WAIT;
            Assert.True(publisher.Publish("ha-test-consumer", sent));
            publisher.Stop();

            // Delivery is asynchronous, so the test polls. Every field checked, Id included, must
            // arrive unchanged.
            Assert.True(TestSupport.WaitUntil(() => received.Count == 1));
            REDIS_MESSAGE got = received.Single();
            Assert.Equal(sent.Id, got.Id);
            Assert.Equal(REDIS_MESSAGE_TYPE.CLIENT_LOGIN_ACTIVE, got.MessageType);
            Assert.Equal("serverA", got.PublisherAddress);
            Assert.Equal("serverB", got.ConsumerAddress);
            Assert.Equal(RESPONSE_TYPE.WAIT, got.MessageResponse.ResponseType);

            consumer.Stop();
            // Stop finishes in the background, so the status is polled.
            Assert.True(TestSupport.WaitUntil(() => consumer.GetStatus == ModuleStatus.Stopped));

            // A stopped consumer takes its subscription again and restarts.
            consumer.AddSubscription<REDIS_MESSAGE>("ha-test-consumer", received.Enqueue);
            consumer.Start();
            Assert.True(TestSupport.WaitUntil(() => consumer.GetStatus == ModuleStatus.Started));
            publisher.Start();
            Assert.True(publisher.Publish("ha-test-consumer", sent));
            publisher.Stop();
            Assert.True(TestSupport.WaitUntil(() => received.Count == 2));
            consumer.Stop();

            // A server that can't be reached is reported, and leaves the consumer in Error.
            ConcurrentQueue<ErrorInfo> errors = new ConcurrentQueue<ErrorInfo>();
            RedisConsumer unreachable = new RedisConsumer(TestSupport.REDIS_HOST, TestSupport.FreePort(), errors.Enqueue);
            unreachable.AddSubscription<REDIS_MESSAGE>("ha-test-consumer", m => { });
            unreachable.Start();
            // Connection attempts to a free port fail: the consumer reports ERROR_0020 and ends in
            // Error within 15 seconds.
            Assert.True(TestSupport.WaitUntil(() => unreachable.GetStatus == ModuleStatus.Error, 15000));
            Assert.Contains(errors, e => e.errorType == ERROR_CODE.ERROR_0020);
        }

        [Fact]
        public void PublishManagerGetsItsReplyAndReportsAMessageWithout()
        {
            ConcurrentQueue<ErrorInfo> errors = new ConcurrentQueue<ErrorInfo>();
            ConcurrentQueue<REDIS_MESSAGE> replies = new ConcurrentQueue<REDIS_MESSAGE>();
            ConcurrentQueue<REDIS_MESSAGE> atB = new ConcurrentQueue<REDIS_MESSAGE>();
            // Each manager takes the name it publishes as and a second channel name: ha-test-B for
            // A, ha-test-A for B.
            RedisPublishManager managerA = new RedisPublishManager("serverA", "ha-test-B", errors.Enqueue);
            RedisPublishManager managerB = new RedisPublishManager("serverB", "ha-test-A", e => { });

            // A's consumer records each reply and passes it to PublishMessageClearOne; B's
            // consumer records each arrival and answers it with Respond.
            RedisConsumer consumerA = StartConsumer<REDIS_MESSAGE>("ha-test-A", m => { replies.Enqueue(m); managerA.PublishMessageClearOne(m); });
            RedisConsumer consumerB = StartConsumer<REDIS_MESSAGE>("ha-test-B", m => { atB.Enqueue(m); managerB.Respond(m); });
            managerA.Start(TestSupport.REDIS_HOST, TestSupport.REDIS_PORT);
            managerB.Start(TestSupport.REDIS_HOST, TestSupport.REDIS_PORT);
            try
            {
                REDIS_MESSAGE answered = new REDIS_MESSAGE { MessageType = REDIS_MESSAGE_TYPE.CMD_CLIENT_CHANGE_ACTIVE, PublisherAddress = "serverA", ConsumerAddress = "serverB" };
                answered.MessageResponse.ResponseType = RESPONSE_TYPE.SIGNAL;
                REDIS_MESSAGE unanswered = new REDIS_MESSAGE { MessageType = REDIS_MESSAGE_TYPE.CMD_CLIENT_CHANGE_STANDBY, PublisherAddress = "serverA", ConsumerAddress = "serverC" };
                REDIS_MESSAGE heartbeat = new REDIS_MESSAGE { MessageType = REDIS_MESSAGE_TYPE.HEARTBEAT_ACTIVE, PublisherAddress = "serverA" };

                // The answered command reaches B. The unanswered one goes to ha-test-C, where
                // nobody listens, so Publish returns false. The heartbeat also reaches B.
                Assert.True(managerA.Publish("ha-test-B", answered, false));
                Assert.False(managerA.Publish("ha-test-C", unanswered, false));
                Assert.True(managerA.Publish("ha-test-B", heartbeat, false));

                Assert.True(TestSupport.WaitUntil(() => replies.Count == 1));
                REDIS_MESSAGE reply = replies.Single();
                // The reply keeps the command's Id, swaps the two addresses and carries OK.
                Assert.Equal(answered.Id, reply.Id);
                Assert.Equal("serverB", reply.PublisherAddress);
                Assert.Equal("serverA", reply.ConsumerAddress);
                Assert.Equal(RESPONSE_TYPE.OK, reply.MessageResponse.ResponseType);
                Assert.True(TestSupport.WaitUntil(() => atB.Count == 2));

                // The unanswered command is reported as ERROR_0017 within seven seconds, and the
                // error carries the message itself.
                Assert.True(TestSupport.WaitUntil(() => errors.Any(e => e.errorType == ERROR_CODE.ERROR_0017), 7000));
                // The pause lets any further ERROR_0017 arrive, so Single proves that only the
                // unanswered command was reported.
                Thread.Sleep(500);
                ErrorInfo timeout = errors.Single(e => e.errorType == ERROR_CODE.ERROR_0017);
                Assert.Equal(unanswered.Id, ((REDIS_MESSAGE)timeout.errorMessage).Id);
            }
            finally
            {
                managerA.Stop();
                managerB.Stop();
                consumerA.Stop();
                consumerB.Stop();
            }
        }
    }
}
