using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using AlsaVia.Common.FileTransfer;
using AlsaVia.Common.Remote;
using AlsaVia.RPC;
using AlsaVia.Server.RPC;
using NLog;
using VelnoRa.Common.IO;
using Xunit;

namespace AlsaVia.Tests
{
    /// <summary>
    /// The PC's RPCHost and ServerDeviceHost joined as Program.ConfigureRpcHost joins them, with
    /// the legacy iPad stand-in as the peer, on loopback: the port the PC's announce carries is
    /// read from its listener.
    /// </summary>
    public sealed class RpcTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "alsavia-rpc-" + Guid.NewGuid());
        private readonly RPCHost rpcHost = new RPCHost("RemoteFormControl", 10000);
        private readonly ServerDeviceHost serverHost;
        private readonly RpcIPad.RpcIPad iPad;

        public RpcTests()
        {
            serverHost = new ServerDeviceHost(rpcHost, new FileSystem(), LogManager.GetLogger("Server Host"));
            rpcHost.Start();
            iPad = new RpcIPad.RpcIPad("iPad 2", Path.Combine(folder, "ipad"));
        }

        public void Dispose()
        {
            iPad.Dispose();
            serverHost.Dispose();
            rpcHost.Dispose();
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        private static int PortOf(RPCHost host)
        {
            var property = typeof(RPCHost).GetProperty("LocalPort", BindingFlags.NonPublic | BindingFlags.Instance);
            StubServer.WaitFor(() => (int)property.GetValue(host) != 0);
            return (int)property.GetValue(host);
        }

        private IRemoteDevice WaitForIPad()
        {
            StubServer.WaitFor(() => serverHost.GetDevices().Count == 1 && iPad.Client.Session != null);
            return serverHost.GetDevices().Single();
        }

        [Fact]
        public async Task TheIPadConnectingToThePCIsOfferedAPrintJob()
        {
            iPad.Start();
            await iPad.ConnectAsync("127.0.0.1", PortOf(rpcHost));
            var device = WaitForIPad();
            Assert.Equal("iPad 2", device.Name);

            Directory.CreateDirectory(folder);
            var pdf = Path.Combine(folder, "form.pdf");
            File.WriteAllBytes(pdf, new byte[] { 37, 80, 68, 70 });
            await device.SendFileAsync(pdf, FileType.Print, new Progress<int>(), CancellationToken.None);

            Assert.Equal(new byte[] { 37, 80, 68, 70 }, File.ReadAllBytes(Path.Combine(folder, "ipad", "form.pdf")));
        }

        [Fact]
        public async Task ThePCConnectingToTheIPadGetsPatientDataAndDocumentsFromIt()
        {
            var iPadHost = (RPCHost)typeof(RpcIPad.RpcIPad).GetField("host", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(iPad);
            iPad.Start();
            await rpcHost.ConnectAsync("127.0.0.1", PortOf(iPadHost));
            WaitForIPad();
            var patient = new TaskCompletionSource<PatientEventArgs>();
            var document = new TaskCompletionSource<DocumentEventArgs>();
            serverHost.PatientDataReceived += (s, e) => patient.TrySetResult(e);
            serverHost.DocumentReceived += (s, e) => document.TrySetResult(e);

            await iPad.Client.SendPatientAsync("Ann Lee", "{\"name\":\"Ann Lee\"}");
            Directory.CreateDirectory(folder);
            var pdf = Path.Combine(folder, "consent.pdf");
            File.WriteAllBytes(pdf, new byte[] { 1, 2, 3 });
            await iPad.Client.SendDocumentToServerAsync(pdf);

            var patientData = await StubServer.Within(patient.Task);
            Assert.Equal("Ann Lee", patientData.PatientName);
            Assert.Equal("{\"name\":\"Ann Lee\"}", File.ReadAllText(patientData.FilePath));
            var received = await StubServer.Within(document.Task);
            Assert.Equal("consent.pdf", received.DocumentName);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(received.FilePath));
        }

        [Fact]
        public async Task AnUnknownMethodComesBackAsARemoteException()
        {
            iPad.Start();
            await iPad.ConnectAsync("127.0.0.1", PortOf(rpcHost));
            WaitForIPad();

            var error = await Assert.ThrowsAsync<RemoteException>(() => iPad.Client.Session.CallRemoteMethod(iPad.Client.Session.GetRemoteObjects().Result.First(o => o.Item2 == "Server").Item1, "Format"));
            Assert.Contains("Format", error.Message);
        }

        /// <summary>
        /// A session over a connection whose other end reads but never answers.
        /// </summary>
        [Fact]
        public async Task ACallWithoutAnswerTimesOutAndADroppedConnectionCanBeReplaced()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Task<IConnection> Connect() => Task.Run<IConnection>(() =>
            {
                var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                socket.Connect(IPAddress.Loopback, port);
                return new SocketConnection(socket, LogManager.GetLogger("Connection"));
            });
            var session = new RPCSession(Guid.NewGuid(), Guid.NewGuid(), await Connect(), 500);
            var peer = listener.AcceptSocket();
            var disconnected = new TaskCompletionSource<bool>();
            var disposed = false;
            session.Disconnected += (s, e) => disconnected.TrySetResult(true);
            session.Disposed += (s, e) => disposed = true;
            session.Start(CancellationToken.None);

            var started = DateTime.UtcNow;
            await Assert.ThrowsAsync<TimeoutException>(() => session.GetRemoteObjects());
            Assert.InRange((DateTime.UtcNow - started).TotalMilliseconds, 400, 3000);

            peer.Close();
            await StubServer.Within(disconnected.Task);
            Assert.False(session.IsConnected);
            session.SetConnection(await Connect());
            Assert.True(session.IsConnected);
            Assert.Throws<InvalidOperationException>(() => session.SetConnection(null));

            session.Dispose();
            Assert.True(disposed);
            Assert.True(session.IsDisposed);
            listener.Stop();
        }
    }
}
