/*
 * Drives WebServiceClientRequest over local HTTP. One test sends events, round-trips a server
 * GUID, restarts and makes a license request against an SSMStandIn on a free port. One checks that
 * an event fails when nothing listens, and one pins the exact authorization header. The first test
 * depends on call order, because the event sent after the restart is counted with the earlier one.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using HAUtility.WebServiceClient;
using SSM;
using Xunit;

namespace HAUtility.Tests
{
    public class WebServiceTests
    {
        [Fact]
        public void EventsGuidAndRestartReachTheSSM()
        {
            int port = TestSupport.FreePort();
            using (SSMStandIn ssm = new SSMStandIn(port))
            {
                WebServiceClientRequest client = new WebServiceClientRequest("127.0.0.1", 7676, "127.0.0.1", port);

                // The occurrence time is in UTC seconds, whatever the local time zone.
                string zone = Environment.GetEnvironmentVariable("TZ");
                // Changing TZ and clearing cached zone data gives runtimes that read TZ a non-UTC
                // local zone, so a local-time timestamp would fall outside the ±60 second window
                // checked below.
                Environment.SetEnvironmentVariable("TZ", "Asia/Seoul");
                TimeZoneInfo.ClearCachedData();
                try
                {
                    Assert.True(client.ReqSSMEvent("7", "HAFailover", "server A is active"));
                }
                finally
                {
                    // Restored in finally so a failing call cannot leave later code running in the
                    // shifted zone.
                    Environment.SetEnvironmentVariable("TZ", zone);
                    TimeZoneInfo.ClearCachedData();
                }
                var stored = ssm.Events.Single();
                long utcSeconds = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                Assert.InRange(stored.OccurrenceTime, utcSeconds - 60, utcSeconds + 60);
                Assert.Equal(7L, stored.Type);
                Assert.Equal("HAFailover", stored.Classification);
                Assert.Equal("message", stored.Parameter.Single().Key);
                Assert.Equal("server A is active", stored.Parameter.Single().Value);

                string guid = Guid.NewGuid().ToString();
                string got = null;
                Assert.True(client.ReqSSMSetServerGuid(guid));
                Assert.True(client.ReqSSMGetServerGuid(ref got));
                Assert.Equal(guid, got);

                // The restarted SSM drops its sessions, so the next call must log in again.
                Assert.True(client.ReqSSMServerRestart());
                Assert.Equal(1, ssm.RestartCount);
                Assert.True(client.ReqSSMEvent("8", "HAFailback", "server B is active"));
                // A count of 2 means the event stored before the restart is still held, plus this
                // one.
                Assert.Equal(2, ssm.Events.Count);

                Assert.Null(client.LicenseRequest("127.0.0.1", port));
            }
        }

        [Fact]
        public void WithoutAnSSMTheEventFails()
        {
            WebServiceClientRequest client = new WebServiceClientRequest("127.0.0.1", 7676, "127.0.0.1", TestSupport.FreePort());
            // FreePort's port has no listener, so the client reports false instead of throwing.
            Assert.False(client.ReqSSMEvent("7", "HAFailover", "nobody listens"));
        }

        [Fact]
        public void AuthorizationIsTheHMACOfUrlAndTime()
        {
            string hex;
            using (HMACSHA256 hmac = new HMACSHA256(Encoding.Default.GetBytes("the-key")))
            {
                hex = string.Concat(hmac.ComputeHash(Encoding.Default.GetBytes("/V1/event:1700000000")).Select(b => b.ToString("x2")));
            }
            // The expected header is the HMAC-SHA256 hex of "/V1/event:1700000000", keyed with
            // "the-key". "12:" is put in front of that hex, the result is Base64-encoded, and "TSM
            // " is prefixed.
            string expected = "TSM " + Convert.ToBase64String(Encoding.UTF8.GetBytes("12:" + hex));

            Assert.Equal(expected, new WebServiceClientRequest("127.0.0.1", 7676, "127.0.0.1", 1).GenerateHttpAuthorization("TSM", "12", "/V1/event", "1700000000", "the-key"));
        }
    }
}
