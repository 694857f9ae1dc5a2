using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace VelnoRa.Common.AppService
{
    /// <summary>
    /// Hosts one service instance for other local processes of the same user, over TCP on the
    /// loopback address. The port is published in a file named after the service in the user's
    /// local application data, where VelnoRaAppServiceFinder looks for it.
    /// </summary>
    public sealed class VelnoRaAppServiceHost : IDisposable
    {
        private readonly ServiceHost serviceHost;
        private readonly string portFilePath;
        private readonly int port;

        private VelnoRaAppServiceHost(ServiceHost serviceHost, string portFilePath, int port)
        {
            this.serviceHost = serviceHost;
            this.portFilePath = portFilePath;
            this.port = port;
        }

        /// <summary>
        /// With concurrent set, calls run in parallel (ConcurrencyMode.Multiple), so a long call
        /// does not hold up Ping; otherwise one call runs at a time. The name defaults to the
        /// running executable's name.
        /// </summary>
        public static VelnoRaAppServiceHost Create<TService>(TService service, bool concurrent, string name = null)
            where TService : IVelnoRaAppService
        {
            name = name ?? Path.GetFileNameWithoutExtension(ApplicationInfo.Location);
            var port = GetFreePort();
            var serviceHost = new ServiceHost(service);
            var behavior = serviceHost.Description.Behaviors.Find<ServiceBehaviorAttribute>();
            behavior.InstanceContextMode = InstanceContextMode.Single;
            behavior.ConcurrencyMode = concurrent ? ConcurrencyMode.Multiple : ConcurrencyMode.Single;
            serviceHost.AddServiceEndpoint(typeof(TService), CreateBinding(), GetAddress(port, name));
            return new VelnoRaAppServiceHost(serviceHost, GetPortFilePath(name), port);
        }

        public void Start()
        {
            serviceHost.Open();
            Directory.CreateDirectory(Path.GetDirectoryName(portFilePath));
            File.WriteAllText(portFilePath, port.ToString());
        }

        public void Dispose()
        {
            File.Delete(portFilePath);
            try
            {
                serviceHost.Close();
            }
            catch (Exception)
            {
                serviceHost.Abort();
            }
        }

        internal static NetTcpBinding CreateBinding()
        {
            return new NetTcpBinding(SecurityMode.None);
        }

        internal static string GetAddress(int port, string name)
        {
            return $"net.tcp://localhost:{port}/{name}";
        }

        internal static string GetPortFilePath(string name)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VelnoRa", "AppServices", name + ".port");
        }

        private static int GetFreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
