using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

// The tests share JAVA_HOME, the Java cache, the launcher folder and GameConfig.Site.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PlantGameLauncher.Tests
{
    /// <summary>
    /// Clears what the launcher installs into its folder, JAVA_HOME and the Java cache before
    /// and after each test; runs from another folder than the launcher's, so that a started
    /// java shows its working folder.
    /// </summary>
    public abstract class LauncherTestBase : IDisposable
    {
        protected static readonly string Dir = InstallLocator.GameDir;

        protected LauncherTestBase()
        {
            Directory.SetCurrentDirectory(Path.GetTempPath());
            Clean();
        }

        public void Dispose() { Clean(); }

        static void Clean()
        {
            foreach (string f in new string[] { GameConfig.ClientJar, GameConfig.ServerJar, GameConfig.AgentJar, "args.txt" })
                File.Delete(InstallLocator.GameFile(f));
            foreach (string d in new string[] { GameConfig.ModDir, GameConfig.RuntimeDir })
                if (Directory.Exists(InstallLocator.GameFile(d))) Directory.Delete(InstallLocator.GameFile(d), true);
            Environment.SetEnvironmentVariable("JAVA_HOME", null);
            InstallLocator.InvalidateJava();
        }

        /// <summary>
        /// Writes a fake java at path: "-version" prints version's line to stderr (nothing when
        /// version is null); anything else writes its arguments to args.txt in the working folder.
        /// </summary>
        protected static string WriteJava(string path, string version)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            string probe = version == null ? "exit 0" : "echo 'openjdk version \"" + version + "\" 2025-07-15' >&2; exit 0";
            File.WriteAllText(path, "#!/bin/sh\nif [ \"$1\" = \"-version\" ]; then " + probe + "; fi\necho \"$*\" > args.txt\n");
            File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            return path;
        }

        /// <summary>
        /// A new JAVA_HOME holding a fake java where JavaCandidates looks (bin\java.exe, one file
        /// name on Linux); returns that java's path.
        /// </summary>
        protected static string JavaHome(string version)
        {
            string home = Path.Combine(Path.GetTempPath(), "jh-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("JAVA_HOME", home);
            return WriteJava(Path.Combine(home, "bin\\java.exe"), version);
        }

        protected static byte[] Zip(params string[] nameThenText)
        {
            MemoryStream ms = new MemoryStream();
            using (ZipArchive za = new ZipArchive(ms, ZipArchiveMode.Create, true))
                for (int i = 0; i < nameThenText.Length; i += 2)
                    using (StreamWriter w = new StreamWriter(za.CreateEntry(nameThenText[i]).Open()))
                        w.Write(nameThenText[i + 1]);
            return ms.ToArray();
        }
    }

    /// <summary>
    /// The download site on 127.0.0.1: serves Files by path, 404 for the rest, and points
    /// GameConfig.Site at itself.
    /// </summary>
    public sealed class FakeSite : IDisposable
    {
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        readonly HttpListener listener = new HttpListener();

        public FakeSite()
        {
            TcpListener t = new TcpListener(IPAddress.Loopback, 0);
            t.Start();
            int port = ((IPEndPoint)t.LocalEndpoint).Port;
            t.Stop();
            GameConfig.Site = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(GameConfig.Site + "/");
            listener.Start();
            Task.Run(new Action(Serve));
        }

        void Serve()
        {
            while (true)
            {
                HttpListenerContext c;
                try { c = listener.GetContext(); }
                catch (Exception) { return; }
                byte[] body;
                if (Files.TryGetValue(c.Request.Url.AbsolutePath, out body))
                    c.Response.OutputStream.Write(body, 0, body.Length);
                else
                    c.Response.StatusCode = 404;
                c.Response.Close();
            }
        }

        public void Dispose() { listener.Close(); }
    }
}
