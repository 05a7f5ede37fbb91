/*
 * Exercises the network helpers against real Linux interfaces and sockets. A veth pair created
 * with the ip command drives the adapter monitor and the MAC lookup, and a loopback TCP client
 * talks to HASockServer. The pair must be created as root, and WithVethPair removes it even when a
 * test fails. The monitor test relies on a veth end going down when its peer is set down.
 */
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using HAUtility.Configuration;
using HAUtility.Network;
using Xunit;

namespace HAUtility.Tests
{
    public class NetworkTests
    {
        /// <summary>
        /// The address given to the veth at creation, in the colon-free form that
        /// ClientNetworkCardMAC returns.
        /// </summary>
        private const string VETH = "havethA";
        private const string PEER = "havethB";
        private const string VETH_MAC = "021122334455";

        /// <summary>
        /// Runs ip with the given arguments, waits for it to exit, and fails the test with the
        /// command text when it exits non-zero.
        /// </summary>
        private static void Ip(string arguments)
        {
            using (Process ip = Process.Start(new ProcessStartInfo("ip", arguments) { UseShellExecute = false }))
            {
                ip.WaitForExit();
                Assert.True(ip.ExitCode == 0, "ip " + arguments);
            }
        }

        // A veth pair made as root for the test, and removed whatever happens.
        private static void WithVethPair(Action test)
        {
            // Setting the MAC here lets ClientNetworkCardMAC be checked against a known value.
            Ip("link add " + VETH + " address 02:11:22:33:44:55 type veth peer name " + PEER);
            try
            {
                Ip("link set " + VETH + " up");
                Ip("link set " + PEER + " up");
                // Links come up asynchronously, so the test waits until GetNICStatusFromOneNIC
                // reports VETH up before running.
                Assert.True(TestSupport.WaitUntil(() => NetworkConfigurator.GetNICStatusFromOneNIC(VETH) == NetworkConfigurator.NIC_STATUS.UP));
                test();
            }
            finally
            {
                // Deleting one end of a veth pair removes its peer too.
                Ip("link del " + VETH);
            }
        }

        [Fact]
        public void NICMonitorReportsAnAdapterThatGoesDown()
        {
            WithVethPair(() =>
            {
                NetworkStatusMonitor monitor = new NetworkStatusMonitor();
                NetworkConfigurator.NIC_STATUS? reported = null;
                ManualResetEvent changed = new ManualResetEvent(false);
                monitor.OnNICStatusChange += status => { reported = status; changed.Set(); };

                // The monitor takes several cards joined by the delimiter; only VETH changes here.
                Assert.True(monitor.StartNICMonitorThread("lo" + HAUtility.HAEnvironment.DELIMITER + VETH));
                // Gives the monitor thread time to start before the state changes.
                Thread.Sleep(1000);
                // Taking the peer down drops VETH's carrier, which the monitor must report as DOWN
                // within five seconds.
                Ip("link set " + PEER + " down");

                Assert.True(changed.WaitOne(5000));
                Assert.Equal(NetworkConfigurator.NIC_STATUS.DOWN, reported);
                // Stopping returns false and the started flag is already cleared, because the
                // thread ended after its report.
                Assert.False(monitor.StopNICMonitorThread());
                Assert.False(monitor.isNICMonitorThreadStart);

                // The thread has ended: the adapter coming back up is no longer reported.
                changed.Reset();
                Ip("link set " + PEER + " up");
                Assert.False(changed.WaitOne(1500));
            });
        }

        [Fact]
        public void ClientNetworkCardFillsItsMAC()
        {
            WithVethPair(() =>
            {
                ClientConfigurations config = ClientConfigurations.GetInstance();
                // Setting the card name fills its MAC; an unknown name leaves the MAC null.
                config.ClientNetworkCard = VETH;
                Assert.Equal(VETH_MAC, config.ClientNetworkCardMAC);

                config.ClientNetworkCard = "no-such-nic";
                Assert.Null(config.ClientNetworkCardMAC);
            });
        }

        [Fact]
        public void SockServerReceivesAndSendsByClientID()
        {
            string receivedID = null;
            string receivedText = null;
            ManualResetEvent received = new ManualResetEvent(false);
            // FreePort returns a port the system has just released, so the server can bind it.
            int port = TestSupport.FreePort();
            // The receive callback gets the client ID, the buffer and the count of bytes read.
            HASockServer server = new HASockServer(port, (id, buffer, length) =>
            {
                receivedID = id;
                receivedText = Encoding.ASCII.GetString(buffer, 0, length);
                received.Set();
            }, error => { });

            // The port given to the constructor is the one listened on.
            Assert.True(server.StartServer());
            try
            {
                using (TcpClient client = new TcpClient("127.0.0.1", port))
                {
                    NetworkStream stream = client.GetStream();
                    stream.Write(Encoding.ASCII.GetBytes("hello"), 0, 5);
                    Assert.True(received.WaitOne(5000));
                    Assert.Equal("hello", receivedText);

                    // Replies are addressed by the ID the receive callback reported; an unknown ID
                    // makes Send return false.
                    Assert.True(server.Send(receivedID, Encoding.ASCII.GetBytes("back")));
                    byte[] reply = new byte[4];
                    stream.ReadTimeout = 5000;
                    Assert.Equal(4, stream.Read(reply, 0, 4));
                    Assert.Equal("back", Encoding.ASCII.GetString(reply));

                    Assert.False(server.Send("no-such-client", reply));
                }

                // Restarted on another port, the server takes clients there.
                int otherPort = TestSupport.FreePort();
                // StartServer with a port moves the listener to that port.
                Assert.True(server.StartServer(otherPort));
                received.Reset();
                using (TcpClient client = new TcpClient("127.0.0.1", otherPort))
                {
                    client.GetStream().Write(Encoding.ASCII.GetBytes("again"), 0, 5);
                    Assert.True(received.WaitOne(5000));
                    Assert.Equal("again", receivedText);
                }
            }
            finally
            {
                // Stopped in finally so the listener never outlives the test; IsStarted then
                // reports false.
                server.StopServer();
            }
            Assert.False(server.IsStarted());
        }
    }
}
