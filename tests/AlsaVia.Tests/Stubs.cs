using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace AlsaVia.Tests
{
    /// <summary>
    /// Runs a stand-in from stubs/ on a free loopback port for the life of a test class.
    /// </summary>
    public sealed class StubServer : IDisposable
    {
        private readonly Process process;

        public StubServer(string script, string arguments)
        {
            Port = FreePort();
            DataFolder = Path.Combine(Path.GetTempPath(), "alsavia-stub-" + Guid.NewGuid());
            Directory.CreateDirectory(DataFolder);
            process = Process.Start(new ProcessStartInfo("/usr/bin/python3", $"\"{Path.Combine(RepositoryRoot, script)}\" --port {Port} {arguments.Replace("{data}", DataFolder)}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            process.StandardOutput.ReadLine();
        }

        public int Port { get; }

        public string DataFolder { get; }

        public static string RepositoryRoot
        {
            get
            {
                var folder = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(folder, "AlsaVia.sln")))
                    folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
                return folder;
            }
        }

        public void Dispose()
        {
            if (!process.HasExited)
                process.Kill();
            process.WaitForExit();
            Directory.Delete(DataFolder, true);
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// The task's result, or a TimeoutException when it takes longer than the seconds.
        /// </summary>
        public static async System.Threading.Tasks.Task<T> Within<T>(System.Threading.Tasks.Task<T> task, int seconds = 30)
        {
            if (await System.Threading.Tasks.Task.WhenAny(task, System.Threading.Tasks.Task.Delay(seconds * 1000)) != task)
                throw new TimeoutException();
            return await task;
        }

        public static void WaitFor(Func<bool> condition, int seconds = 20)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition() && DateTime.UtcNow < deadline)
                Thread.Sleep(50);
        }
    }

    internal static class Signing
    {
        /// <summary>
        /// A copy of a signed program in the folder that carries its public key but no signature,
        /// as a public-signed build does.
        /// </summary>
        public static string PublicSignedCopy(string path, string folder)
        {
            var image = File.ReadAllBytes(path);
            using (var reader = new System.Reflection.PortableExecutable.PEReader(new MemoryStream(image)))
            {
                var signature = reader.PEHeaders.CorHeader.StrongNameSignatureDirectory;
                reader.PEHeaders.TryGetDirectoryOffset(signature, out var offset);
                Array.Clear(image, offset, signature.Size);
            }
            var copy = Path.Combine(folder, Path.GetFileName(path));
            File.WriteAllBytes(copy, image);
            return copy;
        }
    }

    /// <summary>
    /// Posts to the thread that owns the control, whose messages the tests run with DoEvents, as
    /// the program's context does under Application.Run.
    /// </summary>
    public sealed class ControlContext : SynchronizationContext
    {
        private readonly System.Windows.Forms.Control control;

        public ControlContext(System.Windows.Forms.Control control)
        {
            this.control = control;
        }

        public override void Post(SendOrPostCallback d, object state) => control.BeginInvoke(d, state);

        public override void Send(SendOrPostCallback d, object state) => control.Invoke(d, state);

        public override SynchronizationContext CreateCopy() => new ControlContext(control);
    }

    /// <summary>
    /// stubs/RpcIPad's rpc_ipad.exe in the iPad's network namespace, driven through its
    /// standard input. Needs the namespace that stubs/ipad-network.sh makes.
    /// </summary>
    internal sealed class IPadProgram : IDisposable
    {
        private readonly Process process;
        private readonly BlockingCollection<string> output = new BlockingCollection<string>();

        public IPadProgram(string name, string folder)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "rpc_ipad.exe");
            process = Process.Start(new ProcessStartInfo("ip", $"netns exec alsavia-ipad mono \"{exe}\" --name \"{name}\" --folder \"{folder}\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            });
            process.OutputDataReceived += (s, e) =>
            {
                if (e.Data != null)
                    output.Add(e.Data);
            };
            process.BeginOutputReadLine();
        }

        /// <summary>
        /// Runs a command and returns its "done …" or "failed …" line.
        /// </summary>
        public string Command(string line)
        {
            process.StandardInput.WriteLine(line);
            while (output.TryTake(out var answer, TimeSpan.FromSeconds(30)))
            {
                if (answer == "done " + line || answer.StartsWith("failed " + line))
                    return answer;
            }
            throw new TimeoutException(line);
        }

        public void Signal(string signal) => Process.Start("kill", $"-{signal} {process.Id}").WaitForExit();

        public void Dispose()
        {
            if (!process.HasExited)
                process.Kill();
            process.WaitForExit();
        }
    }
}
