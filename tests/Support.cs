/*
 * Helpers that let tests run the built programs as separate processes and read back what they
 * wrote. Built finds the built assemblies relative to this test build and makes new temporary
 * directories. Server runs the assessment server program on a loopback port, and Answering is an
 * in-process HTTP listener that gives one fixed JSON reply. Player feeds the host program commands
 * on standard input and reads its SQLite database. Test parallelization is off for the whole
 * assembly, so these processes and the engine state they share never overlap between tests.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.Data.Sqlite;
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
        /// <summary>
        /// The output directory is tests/bin/&lt;configuration&gt;/&lt;framework&gt;/, so going up
        /// four levels reaches the root that holds every project.
        /// </summary>
        static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
        /// <summary>
        /// The parent of the output directory is the configuration name, so other projects are
        /// looked up in the same configuration.
        /// </summary>
        static readonly string Config = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
        public static string Dll(string project, string name) { return Path.Combine(Root, project, "bin", Config, "net10.0", name + ".dll"); }

        public static string TempDir()
        {
            // A new GUID for each call keeps every directory unique.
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
            // The empty handler with BeginOutputReadLine keeps draining standard output so the
            // child does not stall on a full pipe.
            process.OutputDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            // Polls up to 100 times, 200 ms apart, so about 20 seconds in all. A refused
            // connection shows up as an AggregateException from Wait, while any HTTP answer, even
            // an error status, counts as started.
            using (var client = new HttpClient())
                for (int i = 0; i < 100; i++)
                {
                    try { client.GetAsync(Address + "api/gameState/nobody").Wait(); return; }
                    catch (AggregateException) { Thread.Sleep(200); }
                }
            throw new InvalidOperationException("the server stand-in did not start");
        }

        /// <summary>Stores a game state as another device's sync would have.</summary>
        public void PostState(string player, string state)
        {
            // Player and state are serialised as JSON strings, so quotes inside them are escaped.
            string body = "{\"gameStates\":[{\"playerId\":" + System.Text.Json.JsonSerializer.Serialize(player) + ",\"gameState\":"
                + System.Text.Json.JsonSerializer.Serialize(state) + ",\"synced\":false}]}";
            using (var client = new HttpClient())
                client.PostAsync(Address + "api/gameState/", new StringContent(body, System.Text.Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();
        }

        public string DataDir()
        {
            string dir = Built.TempDir();
            // PlayerPrefs.txt in the data directory points the host at this server.
            File.WriteAllText(Path.Combine(dir, "PlayerPrefs.txt"), "apiAddress=" + Address + "\n");
            return dir;
        }

        public static int FreePort()
        {
            // Port 0 lets the operating system pick a free port, which is read back and released
            // before the server binds it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            // Kill(true) ends the whole process tree. It throws InvalidOperationException when the
            // process has already exited, and that exception is ignored.
            try { process.Kill(true); } catch (InvalidOperationException) { }
            process.WaitForExit();
            process.Dispose();
        }
    }

    /// <summary>A server that gives every request the same JSON answer and keeps the bodies it was sent.</summary>
    public sealed class Answering : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public readonly List<string> Bodies = new List<string>();

        public Answering(string address, string json)
        {
            listener.Prefixes.Add(address);
            listener.Start();
            // Requests are answered one at a time on a background thread, so the listener does not
            // keep the test process alive.
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext context = listener.GetContext();
                        // Tests read Bodies from other threads, so each add is made under the
                        // lock.
                        using (var reader = new StreamReader(context.Request.InputStream)) lock (Bodies) Bodies.Add(reader.ReadToEnd());
                        byte[] body = System.Text.Encoding.UTF8.GetBytes(json);
                        context.Response.ContentType = "application/json";
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException) { }
            }) { IsBackground = true }.Start();
        }

        public void Dispose() { listener.Close(); }
    }

    /// <summary>Runs examples/Host as a player would: typed commands on standard input, the log read back.</summary>
    public static class Player
    {
        /// <summary>
        /// Each array is a run of host commands, and wait takes seconds.
        /// </summary>
        public static readonly string[] NewGame = { "wait 1.2", "click Play", "click New game", "click Accept", "wait 2" };
        public static readonly string[] Interlude = { "click Interlude", "wait 0.2", "click Stay for the evening meal", "wait 2" };
        public static readonly string[] Dialogue = { "click Dialogue", "wait 1.5", "click DialogueContinue", "wait 2", "click Narrator", "wait 1" };
        public static readonly string[] Menu = { "click Offer to help carry the boxes", "wait 2" };
        public static readonly string[] Typewriter = { "click Continue", "wait 1", "click Listen to the whole story first", "wait 4" };
        /// <summary>From the menu into the debug level and back to the menu, so the menu is built from the save.</summary>
        public static readonly string[] BackToMenu = { "wait 1.2", "click Debug", "wait 2", "key Escape", "click Main menu", "click Leave", "wait 2" };

        /// <summary>
        /// Joins several step arrays, in the order given, into one command list.
        /// </summary>
        public static string[] Steps(params string[][] parts) { return parts.SelectMany(p => p).ToArray(); }

        /// <summary>A local save as the game writes it.</summary>
        public static string Save(string player, string scene, params string[] trueBools)
        {
            // Names and values are written as two parallel arrays, with one true for each name.
            return "{\"playerId\":\"" + player + "\",\"scene\":\"" + scene + "\",\"version\":\"0001\",\"bool_names\":["
                + string.Join(",", trueBools.Select(b => "\"" + b + "\"")) + "],\"bool_values\":[" + string.Join(",", trueBools.Select(b => "true")) + "]}";
        }

        public static string DataWithSave(string player, string scene, params string[] trueBools)
        {
            string dir = Built.TempDir();
            File.WriteAllText(Path.Combine(dir, "currentSave.json"), Save(player, scene, trueBools));
            return dir;
        }

        /// <summary>Rows of the game's local database, as "type|player|checkpoint".</summary>
        public static List<string> Events(string dataDir)
        {
            // Rows come back in the order they were inserted, by id.
            return Query(dataDir, "SELECT type || '|' || player || '|' || checkpoint FROM events ORDER BY id");
        }

        /// <summary>The session changes logged, in order.</summary>
        public static List<string> Sessions(string dataDir)
        {
            return Query(dataDir, "SELECT session FROM sessionchange ORDER BY event_id");
        }

        static List<string> Query(string dataDir, string sql)
        {
            var rows = new List<string>();
            // Pooling is off so the database file is released when the connection is disposed.
            using (var c = new SqliteConnection("Data Source=" + Path.Combine(dataDir, "AssessmentEngine.db") + ";Pooling=False"))
            {
                c.Open();
                using (var cmd = c.CreateCommand())
                {
                    cmd.CommandText = sql;
                    using (var r = cmd.ExecuteReader())
                        while (r.Read()) rows.Add(r.GetString(0));
                }
            }
            return rows;
        }

        public static string Run(string firstScene, string dataDir, params string[] commands)
        {
            return RunUntil(null, firstScene, dataDir, commands);
        }

        /// <summary>As Run; then, before quitting, shows the screen again until the output holds the awaited text
        /// (a reply from the network), for a minute at most.</summary>
        public static string RunUntil(string awaited, string firstScene, string dataDir, params string[] commands)
        {
            // The first scene and the data directory are passed on the command line.
            var info = new ProcessStartInfo("dotnet", "\"" + Built.Dll("examples/Host", "Host") + "\" " + firstScene + " --data \"" + dataDir + "\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (Process p = Process.Start(info))
            {
                var output = new System.Text.StringBuilder();
                // Output events arrive on pool threads, so appends are locked. Standard output and
                // standard error land in one buffer in arrival order.
                p.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
                p.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
                p.BeginOutputReadLine();
                p.BeginErrorReadLine();
                // All commands are written at once, and the host reads and runs them in order.
                foreach (string c in commands) p.StandardInput.WriteLine(c);
                // Sends a show every 200 ms, up to 300 times, about a minute, until the awaited
                // text appears. With no awaited text, the loop is skipped.
                for (int i = 0; awaited != null && i < 300; i++)
                {
                    lock (output) if (output.ToString().Contains(awaited)) break;
                    p.StandardInput.WriteLine("show");
                    Thread.Sleep(200);
                }
                p.StandardInput.WriteLine("quit");
                // The host gets two minutes to quit. On timeout it is killed and the output so far
                // is carried in the exception.
                if (!p.WaitForExit(120000)) { p.Kill(true); throw new TimeoutException(output.ToString()); }
                // The wait without a timeout also lets the asynchronous output handlers finish, so
                // the last lines are not lost.
                p.WaitForExit();
                lock (output) return output.ToString();
            }
        }
    }
}
