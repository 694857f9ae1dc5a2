// Stand-in for an iPad on the legacy RPC: an RPC host named "RemoteFormControl" that hears the
// PC's multicast announce (on every address, port 3702) and connects to it, and registers a
// "Client" object that the PC's Server calls: it names itself, saves documents and print jobs
// (fetched with the server's GetFile) and patient JSON into a folder, and reports it can print
// unless busy. On command it sends a patient's JSON to the PC (EditJsonCompleted) or offers a PDF
// (SendFile) that the PC then fetches from its GetFile.
//
//   mono rpc_ipad.exe --name "iPad 2" --folder DIR [--connect ADDRESS:PORT]
// then on standard input: "patient NAME FILE", "document FILE", "busy on", "busy off", "drop"
// (closes the session with the PC, as an iPad leaving the network does; the next announce brings
// it back), "quit".
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AlsaVia.RPC;

namespace RpcIPad
{
    public sealed class RpcIPad : IDisposable
    {
        private const string HostName = "RemoteFormControl";
        private readonly RPCHost host = new RPCHost(HostName, 10000);
        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();

        public RpcIPad(string name, string folder)
        {
            Directory.CreateDirectory(folder);
            Client = new Client(name, folder);
            host.SessionEstablished += (s, e) =>
            {
                e.Session.AddCallable(Client);
                // Only a session whose other side has a "Server" is the PC's; the others are this
                // host's own self-connection.
                e.Session.Started += async (session, args) =>
                {
                    try
                    {
                        if ((await e.Session.GetRemoteObjects()).Any(o => o.Item2 == "Server"))
                            Client.Session = e.Session;
                    }
                    catch (Exception)
                    {
                    }
                };
            };
        }

        public Client Client { get; }

        public void Start()
        {
            host.Start();
            ListenForAnnouncesAsync();
        }

        public Task ConnectAsync(string address, int port) => host.ConnectAsync(address, port);

        public void Dispose()
        {
            cancellation.Cancel();
            host.Dispose();
        }

        /// <summary>
        /// The announce is "RPCHOST:RemoteFormControl", the host's ID and its port.
        /// </summary>
        private async void ListenForAnnouncesAsync()
        {
            var header = Encoding.UTF8.GetBytes("RPCHOST:" + HostName);
            using (var udpClient = new UdpClient())
            {
                udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                udpClient.Client.Bind(new IPEndPoint(IPAddress.Any, 3702));
                udpClient.JoinMulticastGroup(IPAddress.Parse("239.255.255.250"));
                using (cancellation.Token.Register(udpClient.Close))
                {
                    while (!cancellation.IsCancellationRequested)
                    {
                        try
                        {
                            var result = await udpClient.ReceiveAsync();
                            if (result.Buffer.Length != header.Length + 20 || !result.Buffer.Take(header.Length).SequenceEqual(header))
                                continue;
                            if (Client.Session == null || !Client.Session.IsConnected)
                                await host.ConnectAsync(result.RemoteEndPoint.Address.ToString(), BitConverter.ToInt32(result.Buffer, header.Length + 16));
                        }
                        catch (Exception) when (!cancellation.IsCancellationRequested)
                        {
                        }
                        catch (Exception)
                        {
                            return;
                        }
                    }
                }
            }
        }

        private static int Main(string[] args)
        {
            string Option(string name, string fallback = null)
            {
                var index = Array.IndexOf(args, name);
                return index >= 0 && index + 1 < args.Length ? args[index + 1] : fallback;
            }

            using (var iPad = new RpcIPad(Option("--name", "iPad"), Option("--folder", ".")))
            {
                iPad.Client.FileSaved += (s, path) => Console.WriteLine("saved " + path);
                iPad.Start();
                var connect = Option("--connect");
                if (connect != null)
                    iPad.ConnectAsync(connect.Split(':')[0], int.Parse(connect.Split(':')[1])).Wait();
                string line;
                while ((line = Console.ReadLine()) != null && line != "quit")
                {
                    var parts = line.Split(' ');
                    try
                    {
                        if (parts[0] == "busy")
                            iPad.Client.IsBusy = parts.Length > 1 && parts[1] == "on";
                        else if (parts[0] == "patient" && parts.Length > 2)
                            iPad.Client.SendPatientAsync(parts[1], File.ReadAllText(string.Join(" ", parts.Skip(2)))).Wait();
                        else if (parts[0] == "document" && parts.Length > 1)
                            iPad.Client.SendDocumentToServerAsync(string.Join(" ", parts.Skip(1))).Wait();
                        else if (parts[0] == "drop")
                            iPad.Client.Session?.Dispose();
                        else
                            Console.WriteLine("commands: patient NAME FILE, document FILE, busy on|off, drop, quit");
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

    /// <summary>
    /// The object the PC's Server finds by its type name "Client" and calls (IClient).
    /// </summary>
    public sealed class Client : ICallable
    {
        private readonly string name;
        private readonly string folder;
        private readonly ConcurrentDictionary<Guid, string> offeredFiles = new ConcurrentDictionary<Guid, string>();

        public Client(string name, string folder)
        {
            this.name = name;
            this.folder = folder;
        }

        public event EventHandler<string> FileSaved = delegate { };

        public Guid ID { get; } = Guid.NewGuid();

        public bool IsBusy { get; set; }

        public bool IsServerOffline { get; private set; }

        public RPCSession Session { get; internal set; }

        /// <summary>
        /// Session, once set: the PC can call, or be called, before this side's Started handler has found its Server.
        /// </summary>
        private RPCSession PCSession => SpinWait.SpinUntil(() => Session != null, 10000) ? Session : throw new InvalidOperationException("No session with the PC.");

        public RPCData Call(string methodName, RPCData parameters)
        {
            var result = new RPCData();
            switch (methodName)
            {
                case "GetName":
                    result.Add(name);
                    break;
                case "SupportsSendingDocuments":
                case "SupportsPrinting":
                    result.Add(true);
                    break;
                case "CanPrintNow":
                    result.Add(!IsBusy);
                    break;
                case "SendDocument":
                    Save(parameters.GetString(), FetchFromServer(parameters.GetGuid()));
                    break;
                case "Print":
                    var fileName = parameters.GetString();
                    var fileID = parameters.GetGuid();
                    if (!IsBusy)
                        Save(fileName, FetchFromServer(fileID));
                    result.Add(!IsBusy);
                    break;
                case "SendJson":
                    Save("patient-" + DateTime.Now.Ticks + ".json", Encoding.UTF8.GetBytes(parameters.GetString()));
                    break;
                case "ServerOffline":
                    IsServerOffline = true;
                    break;
                case "GetFile":
                    var bytes = offeredFiles.TryRemove(parameters.GetGuid(), out var path) ? File.ReadAllBytes(path) : new byte[0];
                    result.Add((uint)bytes.Length);
                    result.Add(bytes);
                    break;
                default:
                    throw new MissingMethodException(nameof(Client), methodName);
            }
            return result;
        }

        /// <summary>
        /// Hands a patient's edited JSON to the PC for import.
        /// </summary>
        public async Task SendPatientAsync(string patientName, string json)
        {
            using (var parameters = new RPCData { patientName, json })
                (await PCSession.CallRemoteMethod(await GetServerIDAsync(), "EditJsonCompleted", parameters)).Dispose();
        }

        /// <summary>
        /// Offers a document to the PC, which fetches it with GetFile.
        /// </summary>
        public async Task SendDocumentToServerAsync(string path)
        {
            var fileID = Guid.NewGuid();
            offeredFiles[fileID] = path;
            using (var parameters = new RPCData { Path.GetFileName(path), fileID })
                (await PCSession.CallRemoteMethod(await GetServerIDAsync(), "SendFile", parameters)).Dispose();
        }

        private async Task<Guid> GetServerIDAsync()
        {
            return (await PCSession.GetRemoteObjects()).First(o => o.Item2 == "Server").Item1;
        }

        private byte[] FetchFromServer(Guid fileID)
        {
            using (var parameters = new RPCData { fileID })
            using (var result = PCSession.CallRemoteMethod(GetServerIDAsync().Result, "GetFile", parameters).Result)
                return result.GetBytes(result.GetUInt());
        }

        private void Save(string fileName, byte[] content)
        {
            var path = Path.Combine(folder, Path.GetFileName(fileName));
            File.WriteAllBytes(path, content);
            FileSaved(this, path);
        }
    }
}
