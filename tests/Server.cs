/*
 * Runs the dedicated server as a child process for tests, each instance working in a new temp
 * folder and on a loopback port picked once. The constructor writes the permissions file and, for
 * the shop mod, builds a private mods folder from two built mods. Start launches the server with
 * the mods folder and web port in its environment, collects stdout into a locked buffer from the
 * output event, and returns once the start line appears. Send, WaitFor and Output only work after
 * Start; Stop closes input and waits for exit, and Run does all three in order.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace PaydayLib.Tests
{
    /// <summary>
    /// Runs the stand-in dedicated server with the built mod folders, in a folder of its own that
    /// keeps its data from one run to the next, and collects what it prints without chat colours.
    /// </summary>
    public sealed class Server
    {
        /// <summary>
        /// Found by walking up from the test binary folder to the folder holding PaydayLib.slnx;
        /// all mod paths are resolved from it.
        /// </summary>
        private static readonly string Root = FindRoot(AppContext.BaseDirectory);
        /// <summary>
        /// A new folder per instance keeps tests apart; it is the server's working directory, so
        /// paths given to Write and Read are relative to it.
        /// </summary>
        public readonly string Dir = Directory.CreateTempSubdirectory("payday").FullName;
        public readonly int Port = FreePort();
        /// <summary>
        /// Appended to on the process's output event thread and read by Output, so both lock it.
        /// </summary>
        private readonly StringBuilder output = new StringBuilder();
        private readonly string modsDir;
        private Process process;

        /// <param name="withShopMod">also load the tests' ShopMod beside PaydayLib</param>
        public Server(string grants = "* *", bool withShopMod = false)
        {
            Write("data/config/permissions.txt", grants);
            modsDir = Path.Combine(Root, "bin", "Mods");
            if (withShopMod)
            {
                // The copies go under Dir, so the built bin/Mods folder is left as it is.
                modsDir = Path.Combine(Dir, "mods");
                foreach (string from in new[] { "bin/Mods/7DTMPaydayLib", "bin/TestMods/ShopMod" }.Select(mod => Path.Combine(Root, mod)))
                {
                    foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
                    {
                        // Keeps each file's path under its mod folder's name, e.g.
                        // bin/TestMods/ShopMod/a.dll becomes Dir/mods/ShopMod/a.dll.
                        string to = Path.Combine(modsDir, Path.GetFileName(from), Path.GetRelativePath(from, file));
                        Directory.CreateDirectory(Path.GetDirectoryName(to));
                        File.Copy(file, to);
                    }
                }
            }
        }

        public string Url => "http://127.0.0.1:" + Port;

        public void Write(string path, string content)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Dir, path)));
            File.WriteAllText(Path.Combine(Dir, path), content);
        }

        public string Read(string path) => File.ReadAllText(Path.Combine(Dir, path));

        public void Start()
        {
            // Lets Start be called again without WaitFor matching text from an earlier run.
            output.Clear();
            ProcessStartInfo info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "DedicatedServer.dll"))
            {
                WorkingDirectory = Dir,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            info.Environment["SERVER_MODS_DIR"] = modsDir;
            info.Environment["SERVER_WEB_PORT"] = Port.ToString();
            process = Process.Start(info);
            // Each line is appended; at the end of the stream e.Data is null, which appends just a
            // line break.
            process.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            // Start blocks until the server prints this, or throws as WaitFor does.
            WaitFor("Server started");
        }

        public void Send(params string[] lines)
        {
            foreach (string line in lines)
            {
                process.StandardInput.WriteLine(line);
            }
            // Flushing sends the lines now rather than leaving them buffered, which a following
            // WaitFor relies on.
            process.StandardInput.Flush();
        }

        public string Output
        {
            // Drops six-digit uppercase hex codes in brackets, e.g. "[FF0000]Hi" becomes "Hi"; the
            // whole buffer is copied under the lock on each read.
            get { lock (output) return Regex.Replace(output.ToString(), @"\[[0-9A-F]{6}\]", ""); }
        }

        public void WaitFor(string text)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Polls every 20 ms, rebuilding Output each time.
            while (!Output.Contains(text))
            {
                // Gives up after 30 seconds or once the process has exited, putting all output so
                // far in the message.
                if (watch.Elapsed.TotalSeconds > 30 || process.HasExited)
                {
                    throw new Exception("Server did not print '" + text + "':\n" + Output);
                }
                System.Threading.Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Ends the server's input, waits for it to stop and gives all it printed.
        /// </summary>
        public string Stop()
        {
            process.StandardInput.Close();
            // With no timeout this blocks until exit, and it also waits for the asynchronous
            // output handlers, so the returned text holds every line.
            process.WaitForExit();
            return Output;
        }

        /// <summary>
        /// Starts the server, sends the lines and gives all it printed once it has stopped.
        /// </summary>
        public string Run(params string[] lines)
        {
            Start();
            Send(lines);
            return Stop();
        }

        private static string FindRoot(string dir)
        {
            // Trims a trailing separator so GetDirectoryName moves up one level, e.g. "/a/b/bin/"
            // becomes "/a/b".
            return File.Exists(Path.Combine(dir, "PaydayLib.slnx")) ? dir : FindRoot(Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar)));
        }

        private static int FreePort()
        {
            // Port 0 makes the system pick a free port; the listener is stopped so the server can
            // bind it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
