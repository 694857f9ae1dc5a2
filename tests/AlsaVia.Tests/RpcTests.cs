/*
 * Runs the PC's RPCHost and ServerDeviceHost in-process against IPadProgram, a separate program in
 * its own network namespace, so the two reach each other only over a virtual link. A test either
 * starts the host, so its announce brings the peer in, or hears the peer's announce with
 * AnnouncedPortAsync and connects to it directly. WaitForIPad then blocks until ServerDeviceHost
 * lists the peer. The peer can be paused and resumed with Signal or driven with Command. The tests
 * use these to check transfers in both directions, remote calls and their errors, call timeouts,
 * and reconnection after a dropped session.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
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
    /// The PC's RPCHost and ServerDeviceHost joined as Program.ConfigureRpcHost joins them, on this
    /// machine, with the legacy iPad stand-in running as its own program in the network namespace
    /// that stubs/ipad-network.sh makes (.ci/run makes it before the tests): the two find each
    /// other by their multicast announces across the veth pair.
    /// </summary>
    public sealed class RpcTests : IDisposable
    {
        private const string PCAddress = "10.213.7.1";
        private const string IPadAddress = "10.213.7.2";

        private readonly string folder = Path.Combine(Path.GetTempPath(), "alsavia-rpc-" + Guid.NewGuid());
        /// <summary>
        /// The name must match the announce header that AnnouncedPortAsync looks for.
        /// </summary>
        private readonly RPCHost rpcHost = new RPCHost("RemoteFormControl", 10000);
        private readonly ServerDeviceHost serverHost;
        private readonly IPadProgram iPad;

        public RpcTests()
        {
            // Fails fast with a setup hint when the namespace's handle file is absent, before any
            // host is built.
            Assert.True(File.Exists("/run/netns/alsavia-ipad"), "The iPad's network namespace is missing: run stubs/ipad-network.sh as root.");
            serverHost = new ServerDeviceHost(rpcHost, new FileSystem(), LogManager.GetLogger("Server Host"));
            iPad = new IPadProgram("iPad 2", Path.Combine(folder, "ipad"));
        }

        public void Dispose()
        {
            // The peer goes first, then the device host, then the RPC host that it is built on.
            iPad.Dispose();
            serverHost.Dispose();
            rpcHost.Dispose();
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        private IRemoteDevice WaitForIPad()
        {
            // Polls until exactly one device is listed, then returns it.
            StubServer.WaitFor(() => serverHost.GetDevices().Count == 1);
            return serverHost.GetDevices().Single();
        }

        /// <summary>
        /// The port in the announce ("RPCHOST:RemoteFormControl", host ID, port) that the address
        /// sends, heard as a PC on Windows hears it.
        /// </summary>
        private static async Task<int> AnnouncedPortAsync(string address)
        {
            var header = Encoding.UTF8.GetBytes("RPCHOST:RemoteFormControl");
            using (var udpClient = new UdpClient())
            {
                // ReuseAddress lets this socket bind the announce port even when other listeners
                // on the machine have bound it too.
                udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                udpClient.Client.Bind(new IPEndPoint(IPAddress.Any, 3702));
                // Joins the multicast group on the PC's side of the link, so announces sent from
                // the peer's namespace arrive here.
                udpClient.JoinMulticastGroup(IPAddress.Parse("239.255.255.250"), IPAddress.Parse(PCAddress));
                while (true)
                {
                    var result = await StubServer.Within(udpClient.ReceiveAsync());
                    // Only packets from the given address that are exactly the header plus 20
                    // bytes count. The header is 25 bytes, so such a packet is 45 bytes and the
                    // port is the Int32 at offset 41, just after the 16-byte host ID. It is read
                    // in the machine's byte order.
                    if (result.RemoteEndPoint.Address.ToString() == address && result.Buffer.Length == header.Length + 20)
                        return BitConverter.ToInt32(result.Buffer, header.Length + 16);
                }
            }
        }

        [Fact]
        public async Task TheIPadHearingThePCsAnnounceConnectsAndIsOfferedAPrintJob()
        {
            // Starting the host sends the PC's announce, which the peer hears and answers by
            // connecting.
            rpcHost.Start();
            var device = WaitForIPad();
            Assert.Equal("iPad 2", device.Name);

            Directory.CreateDirectory(folder);
            var pdf = Path.Combine(folder, "form.pdf");
            // Four fixed bytes are enough to compare with what arrives in the peer's folder.
            File.WriteAllBytes(pdf, new byte[] { 37, 80, 68, 70 });
            await device.SendFileAsync(pdf, FileType.Print, new Progress<int>(), CancellationToken.None);

            // The peer saves a received file under its own folder with the file's original name.
            Assert.Equal(new byte[] { 37, 80, 68, 70 }, File.ReadAllBytes(Path.Combine(folder, "ipad", "form.pdf")));
        }

        /// <summary>
        /// The PC's host is not started here: its own announce would bring the iPad to it first.
        /// </summary>
        [Fact]
        public async Task ThePCHearingTheIPadsAnnounceConnectsAndGetsPatientDataAndDocumentsFromIt()
        {
            // Connects to the port the peer announced, read from its announce, rather than to a
            // fixed one.
            await rpcHost.ConnectAsync(IPadAddress, await AnnouncedPortAsync(IPadAddress));
            WaitForIPad();
            var patient = new TaskCompletionSource<PatientEventArgs>();
            var document = new TaskCompletionSource<DocumentEventArgs>();
            serverHost.PatientDataReceived += (s, e) => patient.TrySetResult(e);
            serverHost.DocumentReceived += (s, e) => document.TrySetResult(e);

            Directory.CreateDirectory(folder);
            var json = Path.Combine(folder, "ann.json");
            File.WriteAllText(json, "{\"name\":\"Ann Lee\"}");
            var pdf = Path.Combine(folder, "consent.pdf");
            File.WriteAllBytes(pdf, new byte[] { 1, 2, 3 });
            // Each command replies with text starting with done on success. The word after patient
            // becomes the PatientName that the PC reports.
            Assert.StartsWith("done", iPad.Command("patient Ann " + json));
            Assert.StartsWith("done", iPad.Command("document " + pdf));

            var patientData = await StubServer.Within(patient.Task);
            Assert.Equal("Ann", patientData.PatientName);
            Assert.Equal("{\"name\":\"Ann Lee\"}", File.ReadAllText(patientData.FilePath));
            var received = await StubServer.Within(document.Task);
            Assert.Equal("consent.pdf", received.DocumentName);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(received.FilePath));
        }

        /// <summary>
        /// The iPad stops answering and its end of the PC's connection is reset: the PC's first
        /// reconnect is taken by the iPad's system but not answered within the timeout, so the PC
        /// tries again, and the iPad answers once it goes on.
        /// </summary>
        [Fact]
        public async Task AnOutgoingSessionIsRestoredAfterAReconnectThatTimesOut()
        {
            var established = new TaskCompletionSource<RPCSession>();
            rpcHost.SessionEstablished += (s, e) => established.TrySetResult(e.Session);
            await rpcHost.ConnectAsync(IPadAddress, await AnnouncedPortAsync(IPadAddress));
            var session = await StubServer.Within(established.Task);
            var disconnected = new TaskCompletionSource<bool>();
            session.Disconnected += (s, e) => disconnected.TrySetResult(true);

            // STOP pauses the peer process so it neither answers nor closes. ss -K, run inside its
            // namespace, then kills its TCP sockets to the PC, which the PC sees as a disconnect.
            iPad.Signal("STOP");
            System.Diagnostics.Process.Start("ip", $"netns exec alsavia-ipad ss -K -t dst {PCAddress}").WaitForExit();
            await StubServer.Within(disconnected.Task);
            // During this pause the PC's reconnect goes unanswered past its timeout, so the
            // session must still be down afterwards.
            await Task.Delay(12000);
            Assert.False(session.IsConnected);
            iPad.Signal("CONT");

            // A longer bound of 30 is passed to WaitFor so the retry has time to succeed after
            // CONT resumes the peer.
            StubServer.WaitFor(() => session.IsConnected, 30);
            Assert.True(session.IsConnected);
        }

        /// <summary>
        /// Calls from the PC's session to the iPad's "Client" object.
        /// </summary>
        [Fact]
        public async Task CallsAreAnsweredFailRemotelyOrTimeOutAndADroppedSessionIsRestored()
        {
            var established = new TaskCompletionSource<RPCSession>();
            rpcHost.SessionEstablished += (s, e) =>
            {
                // Filtered by address, so only the session to the peer completes the source.
                if (e.Session.Address == IPadAddress)
                    established.TrySetResult(e.Session);
            };
            rpcHost.Start();
            var session = await StubServer.Within(established.Task);
            WaitForIPad();
            // GetRemoteObjects returns pairs of handle and name; the handle of the one named
            // Client is the target of all later calls.
            var client = (await session.GetRemoteObjects()).Single(o => o.Item2 == "Client").Item1;
            // The call's result is disposable and is released right after it is read.
            using (var name = await session.CallRemoteMethod(client, "GetName"))
                Assert.Equal("iPad 2", name.GetString());

            // Format fails on the peer's side and comes back as RemoteException whose message
            // names the method.
            var error = await Assert.ThrowsAsync<RemoteException>(() => session.CallRemoteMethod(client, "Format"));
            Assert.Contains("Format", error.Message);

            iPad.Signal("STOP");
            var started = DateTime.UtcNow;
            // With the peer paused, the call gets no answer and must time out between 14.5 and 20
            // seconds after it was made.
            await Assert.ThrowsAsync<TimeoutException>(() => session.CallRemoteMethod(client, "GetName"));
            Assert.InRange((DateTime.UtcNow - started).TotalSeconds, 14.5, 20);
            iPad.Signal("CONT");

            var disconnected = new TaskCompletionSource<bool>();
            session.Disconnected += (s, e) => disconnected.TrySetResult(true);
            // drop makes the peer close the session. The same session object must reconnect, and
            // the client handle obtained earlier must still work afterwards.
            iPad.Command("drop");
            await StubServer.Within(disconnected.Task);
            StubServer.WaitFor(() => session.IsConnected);
            using (var name = await session.CallRemoteMethod(client, "GetName"))
                Assert.Equal("iPad 2", name.GetString());

            var disposed = false;
            session.Disposed += (s, e) => disposed = true;
            // Disposing the host disposes its sessions before Dispose returns: by then the
            // Disposed event has fired and IsDisposed is set.
            rpcHost.Dispose();
            Assert.True(disposed);
            Assert.True(session.IsDisposed);
        }
    }
}
