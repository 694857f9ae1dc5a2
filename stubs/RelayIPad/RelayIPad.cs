// Stand-in for an iPad on the relay: a device of type "ipad" that logs in to the relay with the
// practice's e-mail, saves every file offered to it into a folder (refusing offers while it is
// busy), and sends a patient file ("patient") or a PDF ("document") to the PC on command.
//
//   mono relay_ipad.exe --relay ws://127.0.0.1:9000 --email EMAIL --name "iPad 1" --folder DIR [--local 127.0.0.1]
// then on standard input: "patient FILE", "document FILE", "busy on", "busy off", "quit".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using VelnoRa.Common.IO;
using VelnoRa.Relay.Client.Devices;
using VelnoRa.Relay.Client.Network;
using VelnoRa.Relay.Client.Network.Local;
using VelnoRa.Relay.Client.Network.Relay;
using VelnoRa.Relay.Client.Util;
using VelnoRa.Relay.Shared.Devices;
using VelnoRa.Relay.Shared.Messages;

namespace RelayIPad
{
    public sealed class RelayIPad : IDisposable
    {
        private readonly IRelayConnection relayConnection;
        private readonly string folder;
        private bool isBusy;

        public RelayIPad(Uri relay, string email, string name, string folder, IReadOnlyCollection<IPAddress> localAddresses)
        {
            this.folder = folder;
            Directory.CreateDirectory(folder);
            relayConnection = new WebSocketPersistentConnection(relay.Host, relay.Port, relay.Scheme == "wss", LogManager.GetLogger("iPad Relay Connection"));
            var localConnection = new LocalNetworkConnection(new DeviceID(Guid.NewGuid()), LogManager.GetLogger("iPad Local Connection")) { Addresses = localAddresses };
            Channel = new MessageChannel(email, name, "ipad", "pc", relayConnection, localConnection, LogManager.GetLogger("iPad Message Channel")) { Password = "ipad" };
            Office = new Office(Channel, new OutgoingFileTransferSettings(Data.EncodingAlgorithms[0], 64, 5, 3, false), new FileSystem(), LogManager.GetLogger("iPad Office"));
            Office.FileTransferRequest += OnFileTransferRequest;
        }

        public event EventHandler<string> FileReceived = delegate { };

        public MessageChannel Channel { get; }

        public Office Office { get; }

        public RemoteDevice PC => Office.OnlineDevices.FirstOrDefault(d => d.Info.Type == "pc");

        public Task StartAsync() => Channel.OpenAsync(CancellationToken.None);

        /// <summary>
        /// Tells the relay, which tells the PC; a busy iPad refuses what it is offered.
        /// </summary>
        public Task SetBusyAsync(bool value)
        {
            isBusy = value;
            return relayConnection.SendAsync(new SetIsBusyMessage(value).ToJson(), CancellationToken.None);
        }

        /// <summary>
        /// Sends a file to the PC: "patient" for patient data, "document" for a PDF.
        /// </summary>
        public Task SendToPCAsync(string filePath, string fileType)
        {
            var pc = PC ?? throw new InvalidOperationException("The PC is not online.");
            return Office.SendFileAsync(pc.Info.ID, filePath, fileType, new Progress<int>(), CancellationToken.None);
        }

        public void Dispose()
        {
            Channel.CloseAsync(CancellationToken.None).Wait(3000);
            Channel.Dispose();
        }

        private async void OnFileTransferRequest(object sender, FileTransferRequestEventArgs e)
        {
            try
            {
                if (isBusy)
                {
                    await Office.DeclineFileAsync(e.Request, "Device is busy.", CancellationToken.None);
                    return;
                }
                var filePath = Path.Combine(folder, Path.GetFileName(e.Request.FileName));
                await Office.ReceiveFileAsync(e.Request, filePath, null, CancellationToken.None);
                FileReceived(this, filePath);
            }
            catch (Exception ex)
            {
                LogManager.GetLogger("iPad").Warn(ex, "Receiving \"{0}\" failed.", e.Request.FileName);
            }
        }

        private static int Main(string[] args)
        {
            string Option(string name, string fallback = null)
            {
                var index = Array.IndexOf(args, name);
                return index >= 0 && index + 1 < args.Length ? args[index + 1] : fallback;
            }

            var local = Option("--local");
            using (var iPad = new RelayIPad(new Uri(Option("--relay", "ws://127.0.0.1:9000")), Option("--email"), Option("--name", "iPad"), Option("--folder", "."),
                local == null ? new IPAddress[0] : new[] { IPAddress.Parse(local) }))
            {
                iPad.FileReceived += (s, path) => Console.WriteLine("received " + path);
                iPad.Office.OnlineDevices.CollectionChanged += (s, e) => Console.WriteLine("online: " + string.Join(", ", iPad.Office.OnlineDevices.Select(d => d.Info.Name)));
                iPad.StartAsync().Wait();
                string line;
                while ((line = Console.ReadLine()) != null && line != "quit")
                {
                    var parts = line.Split(new[] { ' ' }, 2);
                    try
                    {
                        if (parts[0] == "busy")
                            iPad.SetBusyAsync(parts.Length > 1 && parts[1] == "on").Wait();
                        else if ((parts[0] == "patient" || parts[0] == "document") && parts.Length > 1)
                            iPad.SendToPCAsync(parts[1], parts[0]).Wait();
                        else
                            Console.WriteLine("commands: patient FILE, document FILE, busy on|off, quit");
                        Console.WriteLine("done " + line);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("failed " + line + ": " + ex.GetBaseException().Message);
                    }
                }
            }
            return 0;
        }
    }
}
