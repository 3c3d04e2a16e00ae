/*
 * Locates the launcher's install folder, checks whether the game and mod files are present, and
 * picks a Java executable of at least GameConfig.MinJava. JavaCandidates gathers paths from the
 * bundled runtime folder, JAVA_HOME, the where command and vendor folders under Program Files.
 * FindJava runs each path through Major, which launches it via Version and parses the quoted
 * version token. The choice is cached until InvalidateJava clears it, so later calls skip the
 * process launches.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace PlantGameLauncher
{
    internal static class InstallLocator
    {
        /// <summary>
        /// Base directory with any trailing slash or backslash removed; every other path here is
        /// built from it.
        /// </summary>
        public static string GameDir { get { return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/'); } }

        public static string GameFile(string name) { return Path.Combine(GameDir, name); }
        public static string Join(string a, string b) { return Path.Combine(a, b); }

        // Java selection: java must be 21+.
        static string javaCache;
        /// <summary>
        /// Kept apart from javaCache so that a probe which found nothing, leaving the cache null,
        /// is still not repeated.
        /// </summary>
        static bool javaProbed;

        // Re-probe Java on next use.
        public static void InvalidateJava() { javaProbed = false; javaCache = null; }

        /// <summary>
        /// Returns -1 when exe is empty, the output is unreadable, or the leading segment is not a
        /// number. The legacy 1.x scheme maps to its second segment: "1.8.0_481" splits into 1, 8
        /// and 0_481 and yields 8, while "21.0.8" yields 21.
        /// </summary>
        public static int Major(string exe)
        {
            if (string.IsNullOrEmpty(exe)) return -1;
            string v = Version(exe, "-version");
            if (string.IsNullOrEmpty(v)) return -1;
            // quoted token: "1.8.0_481" | "21.0.8" | "17.0.14" | "openjdk 11.0.x"
            int q1 = v.IndexOf('"');
            int q2 = q1 >= 0 ? v.IndexOf('"', q1 + 1) : -1;
            // Without a closing quote the whole first line is parsed, so Version's "?" fallback
            // fails TryParse and gives -1.
            string tok = (q1 >= 0 && q2 > q1) ? v.Substring(q1 + 1, q2 - q1 - 1) : v;
            string[] seg = tok.Split('.');
            int a;
            if (seg.Length == 0 || !int.TryParse(seg[0].Trim(), out a)) return -1;
            int b;
            if (a == 1 && seg.Length > 1 && int.TryParse(seg[1].Trim(), out b)) return b; // 1.8 -> 8
            return a;
        }

        public static bool Usable(string exe) { return Major(exe) >= GameConfig.MinJava; }

        /// <summary>
        /// Matching ignores case because the same Windows path may appear with different casing;
        /// the first occurrence keeps its position, which matters because FindJava follows list
        /// order.
        /// </summary>
        static void AddUnique(List<string> list, string p)
        {
            for (int k = 0; k < list.Count; k++)
                if (string.Equals(list[k], p, StringComparison.OrdinalIgnoreCase)) return;
            list.Add(p);
        }

        /// <summary>
        /// List order is priority: bundled runtime, JAVA_HOME, PATH lookup via where, then vendor
        /// folders under both Program Files roots. Each source swallows its own errors, so one
        /// failing source does not drop the others.
        /// </summary>
        static List<string> JavaCandidates()
        {
            List<string> c = new List<string>();
            // Prefer the launcher-local JRE-21 runtime.
            try
            {
                string rt = Path.Combine(GameDir, GameConfig.RuntimeDir);
                if (Directory.Exists(rt))
                    foreach (string f in Directory.GetFiles(rt, "java.exe", SearchOption.AllDirectories))
                        if (f.IndexOf("\\bin\\java.exe", StringComparison.OrdinalIgnoreCase) >= 0
                            || f.IndexOf("\\bin/java.exe", StringComparison.OrdinalIgnoreCase) >= 0)
                            AddUnique(c, f);
            }
            catch (Exception) { }

            string jh = Environment.GetEnvironmentVariable("JAVA_HOME");
            if (!string.IsNullOrEmpty(jh))
            {
                string p = Path.Combine(jh, "bin\\java.exe");
                if (File.Exists(p)) AddUnique(c, p);
            }

            Process pr = null;
            try
            {
                ProcessStartInfo si = new ProcessStartInfo("where", "java");
                si.UseShellExecute = false;
                si.RedirectStandardOutput = true;
                si.CreateNoWindow = true;
                pr = Process.Start(si);
                string[] lines = pr.StandardOutput.ReadToEnd().Split(
                    new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                // Output is already read to the end above, so this wait only bounds the exit; a
                // process still running after it is killed.
                if (!pr.WaitForExit(3000)) { try { pr.Kill(); } catch (Exception) { } }
                // where can print several matches; each one that exists is kept in the printed
                // order.
                for (int i = 0; i < lines.Length; i++)
                {
                    string f = lines[i].Trim();
                    if (File.Exists(f)) AddUnique(c, f);
                }
            }
            catch (Exception) { }
            finally { if (pr != null) pr.Dispose(); }

            string pf = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            string px = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            string[] roots = new string[] { pf, px };
            string[] dirs = new string[] { "Eclipse Adoptium", "Java", "Microsoft", "Amazon Corretto", "Zulu" };
            for (int r = 0; r < roots.Length; r++)
            {
                for (int d = 0; d < dirs.Length; d++)
                {
                    string dir = Path.Combine(roots[r], dirs[d]);
                    if (!Directory.Exists(dir)) continue;
                    // Each immediate subfolder is treated as a Java home, for example
                    // Java\jdk-21\bin\java.exe.
                    string[] subs = Directory.GetDirectories(dir);
                    for (int s = 0; s < subs.Length; s++)
                    {
                        string p = Path.Combine(subs[s], "bin\\java.exe");
                        if (File.Exists(p)) AddUnique(c, p);
                    }
                }
            }
            return c;
        }

        /// <summary>
        /// Reads only the first dot segment of the quoted token, so "1.8.0" gives 1 and returns
        /// false, as does the unquoted "?" fallback.
        /// </summary>
        public static bool IsJava21(string exe)
        {
            if (exe == null) return false;
            string v = Version(exe, "-version");
            int p1 = v.IndexOf('"');
            int p2 = p1 < 0 ? -1 : v.IndexOf('"', p1 + 1);
            if (p1 < 0 || p2 < 0) return false;
            string tok = v.Substring(p1 + 1, p2 - p1 - 1);
            string[] seg = tok.Split('.');
            int m;
            return seg.Length > 0 && int.TryParse(seg[0], out m) && m >= 21;
        }

        /// <summary>
        /// At most the first 12 candidates are probed, since each probe launches a process.
        /// </summary>
        public static string FindJava()
        {
            if (javaProbed) return javaCache;
            javaProbed = true;
            List<string> cand = JavaCandidates();
            string firstBelow = null;
            int best = -1;
            for (int i = 0; i < cand.Count && i < 12; i++)
            {
                int m = Major(cand[i]);
                if (m >= GameConfig.MinJava) { javaCache = cand[i]; return javaCache; }   // earliest 21+
                // Strict greater-than keeps the earliest of equal versions; a candidate giving -1
                // never replaces null, so if no candidate parses the result is null.
                if (m > best) { best = m; firstBelow = cand[i]; }
            }
            javaCache = firstBelow;   // best effort
            return javaCache;
        }

        public static bool GameInstalled()
        {
            return File.Exists(GameFile(GameConfig.ClientJar)) && File.Exists(GameFile(GameConfig.ServerJar));
        }

        public static bool ModInstalled()
        {
            string md = Path.Combine(GameDir, GameConfig.ModDir);
            return File.Exists(Path.Combine(md, GameConfig.ModFile))
                && File.Exists(GameFile(GameConfig.AgentJar));
        }

        /// <summary>
        /// Returns the first non-empty trimmed line of stderr followed by stdout, or "?" if
        /// starting throws or nothing was printed.
        /// </summary>
        public static string Version(string exe, string args)
        {
            Process pr = null;
            try
            {
                // -version writes to stderr, not stdout: capture both streams.
                ProcessStartInfo si = new ProcessStartInfo(exe, args);
                si.UseShellExecute = false;
                si.RedirectStandardError = true;
                si.RedirectStandardOutput = true;
                si.CreateNoWindow = true;
                si.StandardErrorEncoding = Encoding.UTF8;
                si.StandardOutputEncoding = Encoding.UTF8;
                pr = Process.Start(si);
                // Both streams are drained on separate tasks so a full pipe buffer cannot stall
                // the child while this method waits for it to exit.
                Task<string> errT = Task.Factory.StartNew(() => pr.StandardError.ReadToEnd());
                Task<string> outT = Task.Factory.StartNew(() => pr.StandardOutput.ReadToEnd());
                if (!pr.WaitForExit(5000)) { try { pr.Kill(); } catch (Exception) { } }
                // Reads get at most one more second after exit or kill; a read still running
                // contributes an empty string.
                Task.WaitAll(new Task[] { errT, outT }, 1000);
                string txt = (errT.IsCompleted ? errT.Result : "")
                           + (outT.IsCompleted ? outT.Result : "");
                string[] lines = txt.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                if (lines.Length > 0) return lines[0].Trim();
            }
            catch (Exception) { }
            finally { if (pr != null) pr.Dispose(); }
            return "?";
        }
    }
}
