using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

// The settings files, the singletons and the Redis channels are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HAUtility.Tests
{
    internal static class TestSupport
    {
        // The Redis server that .ci/run starts on this machine.
        public const string REDIS_HOST = "127.0.0.1";
        public const int REDIS_PORT = 6379;

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static bool WaitUntil(Func<bool> condition, int timeoutMs = 5000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeoutMs)
                {
                    return false;
                }
                Thread.Sleep(50);
            }
            return true;
        }
    }
}
