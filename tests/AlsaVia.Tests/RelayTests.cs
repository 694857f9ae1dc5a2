/*
 * Sets up the PC's MessageChannel, Office and RelayHost against a relay-server script on loopback,
 * plus a RelayIPad peer that joins the same relay under the same account. ConnectAsync must run
 * before StartIPadAsync, because the peer only appears in RelayHost.GetDevices once the channel is
 * open. Each test then sends files one way or the other, or injects raw messages through iPad.PC,
 * and waits on TaskCompletionSources through StubServer.Within. The transfer settings given to
 * ConnectAsync set compression, the per-chunk timeout and how many failures end a transfer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using AlsaVia.Common.FileTransfer;
using AlsaVia.Common.Remote;
using AlsaVia.Server.Relay;
using NLog;
using VelnoRa.Common.IO;
using VelnoRa.Relay.Client.Devices;
using VelnoRa.Relay.Client.Messages;
using VelnoRa.Relay.Client.Network;
using VelnoRa.Relay.Client.Network.Local;
using VelnoRa.Relay.Client.Network.Relay;
using VelnoRa.Relay.Client.Util;
using VelnoRa.Relay.Shared.Devices;
using Xunit;

namespace AlsaVia.Tests
{
    /// <summary>
    /// The PC side joined as Program.RefreshRelayServerConnectionAsync joins it, the relay
    /// stand-in on loopback and the iPad stand-in. The PC listens for local messages on loopback;
    /// the iPad listens on none, so what the PC sends it goes through the relay.
    /// </summary>
    public sealed class RelayTests : IDisposable
    {
        private const string EMail = "desk@practice.example";

        private readonly StubServer relay = new StubServer("stubs/relay-server/relay_server.py", "");
        private readonly string folder = Path.Combine(Path.GetTempPath(), "alsavia-relay-" + Guid.NewGuid());
        /// <summary>
        /// Set by ConnectAsync. Dispose closes it but waits at most 3 seconds, so a close that
        /// never completes cannot hold up the test run.
        /// </summary>
        private MessageChannel messageChannel;
        private RelayHost relayHost;
        /// <summary>
        /// Null until StartIPadAsync runs. A test that disposes the peer early sets this back to
        /// null, so Dispose does not dispose it a second time.
        /// </summary>
        private RelayIPad.RelayIPad iPad;

        public void Dispose()
        {
            iPad?.Dispose();
            messageChannel?.CloseAsync(CancellationToken.None).Wait(3000);
            relay.Dispose();
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        private async Task ConnectAsync(bool useCompression = false, int chunkTimeoutSeconds = 30, int maxFailures = 5)
        {
            IRelayConnection relayConnection = new WebSocketPersistentConnection("127.0.0.1", relay.Port, false, LogManager.GetLogger("Relay Connection"));
            var localConnection = new LocalNetworkConnection(new DeviceID(Guid.NewGuid()), LogManager.GetLogger("Local Connection")) { Addresses = new[] { IPAddress.Loopback } };
            messageChannel = new MessageChannel(EMail, "PC", "pc", "ipad", relayConnection, localConnection, LogManager.GetLogger("Message Channel")) { Password = "secret" };
            // Arguments in order: the first entry of Data.EncodingAlgorithms, 1, the chunk
            // timeout, the failure limit and the compression flag. The tests vary only the last
            // three.
            var office = new Office(messageChannel, new OutgoingFileTransferSettings(Data.EncodingAlgorithms[0], 1, chunkTimeoutSeconds, maxFailures, useCompression), new FileSystem(), LogManager.GetLogger("Office"));
            // RelayHost wraps the office. The tests query it for devices and subscribe to it for
            // incoming transfers.
            relayHost = new RelayHost(office, new FileSystem(), LogManager.GetLogger("Relay Host"));
            await messageChannel.OpenAsync(CancellationToken.None);
        }

        private async Task<IRemoteDevice> StartIPadAsync()
        {
            // An empty address array means the peer accepts no local connections. Files it
            // receives are saved under folder/ipad.
            iPad = new RelayIPad.RelayIPad(new Uri("ws://127.0.0.1:" + relay.Port), EMail, "iPad 1", Path.Combine(folder, "ipad"), new IPAddress[0]);
            await iPad.StartAsync();
            // Waits until the PC lists exactly one device and the peer has learned of the PC, so
            // both directions are ready before any send.
            StubServer.WaitFor(() => Devices().Count == 1 && iPad.PC != null);
            return Devices().Single();
        }

        /// <summary>
        /// The office changes its online list on the relay connection's thread while GetDevices
        /// reads it, as in the program; a read that meets a change is made again.
        /// </summary>
        private IReadOnlyList<IRemoteDevice> Devices()
        {
            // Retries at once and without limit. It ends only when a GetDevices call returns
            // without InvalidOperationException.
            while (true)
            {
                try
                {
                    return relayHost.GetDevices();
                }
                catch (InvalidOperationException)
                {
                }
            }
        }

        private string CreateFile(string name, int size)
        {
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, name);
            // Byte i is i * 7 truncated to a byte, so the content varies and repeats only every
            // 256 bytes. For example, byte 37 is 259 truncated to 3. A shifted or repeated chunk
            // therefore shows up in the comparison.
            File.WriteAllBytes(path, Enumerable.Range(0, size).Select(i => (byte)(i * 7)).ToArray());
            return path;
        }

        [Fact]
        public async Task ThePCSeesTheIPadComeOnlineTurnBusyAndGoOffline()
        {
            await ConnectAsync();
            var device = await StartIPadAsync();
            Assert.Equal("iPad 1", device.Name);
            Assert.True(device.IsAvailable);

            // The busy state reaches the PC through the relay. WaitFor polls until the listed
            // device reports unavailable.
            await iPad.SetBusyAsync(true);
            StubServer.WaitFor(() => !Devices().Single().IsAvailable);
            Assert.False(Devices().Single().IsAvailable);

            // Disposing the peer disconnects it, and the PC must then drop it from its device
            // list.
            iPad.Dispose();
            iPad = null;
            StubServer.WaitFor(() => Devices().Count == 0);
            Assert.Empty(Devices());
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task AFileOfSeveralChunksReachesTheIPad(bool useCompression)
        {
            await ConnectAsync(useCompression);
            var device = await StartIPadAsync();
            var pdf = CreateFile("form.pdf", 5000);
            var received = new TaskCompletionSource<string>();
            // TrySetResult keeps a second FileReceived event from throwing.
            iPad.FileReceived += (s, path) => received.TrySetResult(path);

            await device.SendFileAsync(pdf, FileType.Print, new Progress<int>(), CancellationToken.None);

            var receivedPath = await StubServer.Within(received.Task);
            // With compression on, the received file is a zip archive whose single entry must hold
            // the original bytes. Without compression, the file itself must match.
            if (useCompression)
            {
                using (var archive = ZipFile.OpenRead(receivedPath))
                using (var entry = archive.Entries.Single().Open())
                using (var content = new MemoryStream())
                {
                    entry.CopyTo(content);
                    Assert.Equal(File.ReadAllBytes(pdf), content.ToArray());
                }
            }
            else
            {
                Assert.Equal(File.ReadAllBytes(pdf), File.ReadAllBytes(receivedPath));
            }
        }

        [Fact]
        public async Task APatientFileFromTheIPadIsReceivedWithTheSameBytes()
        {
            await ConnectAsync();
            await StartIPadAsync();
            var patient = CreateFile("Ann Lee.json", 3000);
            var received = new TaskCompletionSource<PatientEventArgs>();
            // The handler accepts the incoming request by calling ReceiveFileAsync.
            // PatientDataReceived then carries the path of the saved file.
            relayHost.TransferRequest += async (s, e) =>
            {
                Assert.Equal(FileType.Patient, e.FileType);
                await e.ReceiveFileAsync(new Progress<int>(), CancellationToken.None);
            };
            relayHost.PatientDataReceived += (s, e) => received.TrySetResult(e);

            await iPad.SendToPCAsync(patient, "patient");

            var patientData = await StubServer.Within(received.Task);
            Assert.Equal(File.ReadAllBytes(patient), File.ReadAllBytes(patientData.FilePath));
        }

        [Fact]
        public async Task ABusyIPadRefusesTheTransfer()
        {
            await ConnectAsync();
            var device = await StartIPadAsync();
            await iPad.SetBusyAsync(true);

            // The refusal comes from the peer and is raised as FileTransferRefusedException, with
            // the peer's reason as its message.
            var refused = await Assert.ThrowsAsync<FileTransferRefusedException>(() => device.SendFileAsync(CreateFile("form.pdf", 100), FileType.Print, new Progress<int>(), CancellationToken.None));
            Assert.Equal("Device is busy.", refused.Message);
        }

        [Fact]
        public async Task ACorruptedChunkFailsTheTransferOnBothSides()
        {
            await ConnectAsync();
            await StartIPadAsync();
            var receiving = new TaskCompletionSource<Exception>();
            relayHost.TransferRequest += async (s, e) =>
            {
                try
                {
                    await e.ReceiveFileAsync(new Progress<int>(), CancellationToken.None);
                    receiving.TrySetResult(null);
                }
                catch (Exception ex)
                {
                    receiving.TrySetResult(ex);
                }
            };
            var failed = new TaskCompletionSource<string>();
            // iPad.PC is the peer's handle to the PC. It is used here to send hand-built transfer
            // messages instead of going through the peer's normal send path.
            var pc = iPad.PC;
            pc.Messages.Subscribe(m => { if (m.MessageType == "transfer_failed") failed.TrySetResult(m.Get<string>("error")); });
            // The four bytes sent below are checked against the declared FileSize and Hash; the
            // test expects the hash check to fail.
            var request = new OutgoingFileTransferRequest { DestinationDevice = pc.Info.ID, FileName = "Ann Lee.json", FileType = "patient", FileSize = 4, Hash = "00000000" };
            pc.Messages.Subscribe(async m =>
            {
                // Chunk 0 is sent as Base64 only after the PC has accepted the request.
                if (m.MessageType == "transfer_accepted")
                    await pc.SendMessageAsync(new TransferDataMessage(request, 0, Data.Base64, Data.Encode(new byte[] { 1, 2, 3, 4 }, Data.Base64)), CancellationToken.None);
            });

            await pc.SendMessageAsync(new TransferRequestMessage(request), CancellationToken.None);

            // Both sides must see the failure: the PC's ReceiveFileAsync throws
            // FileTransferException, and the peer gets a transfer_failed message whose error
            // starts with Hash mismatch.
            Assert.IsType<FileTransferException>(await StubServer.Within(receiving.Task));
            Assert.StartsWith("Hash mismatch", await StubServer.Within(failed.Task));
        }

        [Fact]
        public async Task APeerThatStopsAnsweringFailsTheTransferAfterMaxFailures()
        {
            // A 1-second chunk timeout and 2 allowed failures bound the wait. The measured time
            // must fall between 2.5 and 10 seconds, which shows the transfer retried rather than
            // failing at once.
            await ConnectAsync(chunkTimeoutSeconds: 1, maxFailures: 2);
            var silentConnection = new WebSocketPersistentConnection("127.0.0.1", relay.Port, false, LogManager.GetLogger("Silent"));
            // A bare MessageChannel joins as a second device under the same account, with no local
            // addresses. Nothing handles its incoming messages, so transfer requests to it go
            // unanswered.
            using (var silent = new MessageChannel(EMail, "iPad 2", "ipad", "pc", silentConnection, new LocalNetworkConnection(new DeviceID(Guid.NewGuid()), LogManager.GetLogger("Silent")) { Addresses = new IPAddress[0] }, LogManager.GetLogger("Silent")) { Password = "ipad" })
            {
                await silent.OpenAsync(CancellationToken.None);
                StubServer.WaitFor(() => Devices().Count == 1);

                var started = DateTime.UtcNow;
                var error = await Assert.ThrowsAsync<FileTransferException>(() => Devices().Single().SendFileAsync(CreateFile("form.pdf", 100), FileType.Print, new Progress<int>(), CancellationToken.None));

                Assert.Equal("Sending file timed out.", error.Message);
                Assert.InRange((DateTime.UtcNow - started).TotalSeconds, 2.5, 10);
                await silent.CloseAsync(CancellationToken.None);
            }
        }
    }
}
