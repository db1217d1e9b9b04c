using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Paths of the built programs beside this test build (same configuration).</summary>
    public static class Built
    {
        static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
        static readonly string Config = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
        public static string Dll(string project, string name) { return Path.Combine(Root, project, "bin", Config, "net10.0", name + ".dll"); }

        public static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "gaptest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }

    /// <summary>The assessment server stand-in, started on a loopback port for the tests.</summary>
    public sealed class Server : IDisposable
    {
        readonly Process process;
        public readonly string Address;

        public Server() : this(FreePort()) { }

        public Server(int port)
        {
            Address = "http://127.0.0.1:" + port + "/";
            process = Process.Start(new ProcessStartInfo("dotnet", "\"" + Built.Dll("stubs/AssessmentServer", "AssessmentServer") + "\" --urls http://127.0.0.1:" + port)
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            process.OutputDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            using (var client = new HttpClient())
                for (int i = 0; i < 100; i++)
                {
                    try { client.GetAsync(Address + "api/gameState/nobody").Wait(); return; }
                    catch (AggregateException) { Thread.Sleep(200); }
                }
            throw new InvalidOperationException("the server stand-in did not start");
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            try { process.Kill(true); } catch (InvalidOperationException) { }
            process.Dispose();
        }
    }

    /// <summary>Runs examples/Host as a player would: typed commands on standard input, the log read back.</summary>
    public static class Player
    {
        public static string Run(string firstScene, string dataDir, params string[] commands)
        {
            var info = new ProcessStartInfo("dotnet", "\"" + Built.Dll("examples/Host", "Host") + "\" " + firstScene + " --data \"" + dataDir + "\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (Process p = Process.Start(info))
            {
                var output = new System.Text.StringBuilder();
                p.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
                p.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
                p.BeginOutputReadLine();
                p.BeginErrorReadLine();
                foreach (string c in commands) p.StandardInput.WriteLine(c);
                p.StandardInput.WriteLine("quit");
                if (!p.WaitForExit(120000)) { p.Kill(true); throw new TimeoutException(output.ToString()); }
                p.WaitForExit();
                lock (output) return output.ToString();
            }
        }
    }
}
