/*
 * Runs the web-services host inside the test process for one test. The constructor writes the
 * given records to a temporary registry file, finds a free loopback port and starts ServiceHost on
 * it. Url prefixes the host's base address, and Dispose stops the host and deletes the file.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using EkycServices;

namespace Ekyc.Tests
{
    /// <summary>The web-services stand-in, started in-process on a free port with a registry the test writes.</summary>
    internal sealed class Services : IDisposable
    {
        private readonly ServiceHost host;
        private readonly string registry = Path.GetTempFileName();

        public Services(params string[] records)
        {
            File.WriteAllLines(registry, records);
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            host = new ServiceHost(port, registry);
            host.Start();
        }

        public string Url(string path) { return host.BaseUrl + path; }

        public void Dispose()
        {
            host.Dispose();
            File.Delete(registry);
        }
    }
}
