// Mono's configuration and WCF are not safe to start from two test classes at once.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace KSoInfarBD.Tests
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.ServiceModel;
    using Xunit;

    /// <summary>The stand-in application server, hosted in-process on a free loopback port.</summary>
    public class Server : IDisposable
    {
        public readonly string Address;
        private ServiceHost host;

        public Server()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            this.Address = "localhost:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            this.Start();
        }

        public void Start()
        {
            this.host = AppServer.KSoInfarWCF.Start(this.Address, "KSoInfarWCF");
        }

        public void Stop()
        {
            this.host.Abort();
        }

        public void Restart()
        {
            this.Stop();
            this.Start();
        }

        /// <summary>A KSoInfar connected to this server and logged in as ana.</summary>
        public KSoInfar Login()
        {
            var kso = new KSoInfar();
            kso.Set_Appserver(this.Address, "KSoInfarWCF");
            object data;
            string error;
            Assert.Equal(0, kso.ProgramLogin(new object[] { "ana", "secreto" }, out data, out error));
            return kso;
        }

        public void Dispose()
        {
            this.Stop();
        }
    }
}
