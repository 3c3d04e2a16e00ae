/*
 * Downloads the game, mod and Java runtime from the download site into the launcher folder, and
 * starts the client or server jar with a found Java. Each install first streams its address into a
 * temporary file with Download, then Unzip or Place moves the content to its destination and
 * deletes that file. InstallMod places nothing until both of its downloads have succeeded. Start
 * refuses before any process runs when the game is missing or Java is below the minimum. It then
 * runs java in the game folder so that the relative jar names resolve there.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Threading.Tasks;

namespace PlantGameLauncher
{
    /// <summary>
    /// The launcher's actions behind the window's buttons; no UI types, so the tests compile it.
    /// A refusal or a failed download throws, and the message is what the window shows.
    /// </summary>
    internal class LauncherForm
    {
        /// <summary>
        /// One static client is shared by every download of every instance.
        /// </summary>
        static readonly HttpClient http = new HttpClient();

        // 下载游戏压缩包并解压到启动器目录；已有文件被覆盖，所以再装一次就是更新
        public async Task InstallGame()
        {
            // Unzip deletes this temporary zip in its finally block, so the file goes away even
            // when extraction fails.
            string zip = await Download(GameConfig.Site + GameConfig.GameZip).ConfigureAwait(false);
            Unzip(zip, InstallLocator.GameDir);
        }

        // 模组层放进 mods\，内核层放在启动器目录（-javaagent）；两个都下载成功才放入
        public async Task InstallMod()
        {
            string mod = await Download(GameConfig.Site + GameConfig.ModJar).ConfigureAwait(false);
            string agent;
            // If the kernel download fails, the mod's temporary file is deleted and the same
            // exception is rethrown, so mods\ is never touched.
            try { agent = await Download(GameConfig.Site + GameConfig.KernelJar).ConfigureAwait(false); }
            catch (Exception) { File.Delete(mod); throw; }
            string md = InstallLocator.GameFile(GameConfig.ModDir);
            // CreateDirectory does nothing when mods\ already exists, so installing again is fine.
            Directory.CreateDirectory(md);
            Place(mod, Path.Combine(md, GameConfig.ModFile));
            Place(agent, InstallLocator.GameFile(GameConfig.AgentJar));
        }

        // JRE-21 运行时解压到 runtime\；下载站失败时用 JavaFallback 原样的地址
        public async Task InstallJava()
        {
            string zip = null;
            // Any failure from the download site is swallowed and leaves zip null, which selects
            // the fallback address below.
            try { zip = await Download(GameConfig.Site + GameConfig.JavaZip).ConfigureAwait(false); }
            catch (Exception) { }
            // A failure here is not caught, so the error message names the fallback address.
            if (zip == null) zip = await Download(GameConfig.JavaFallback).ConfigureAwait(false);
            Unzip(zip, InstallLocator.GameFile(GameConfig.RuntimeDir));
            // The located java is cached until it is invalidated, so without this call FindJava
            // would keep returning the java it found before.
            InstallLocator.InvalidateJava();
        }

        public Process LaunchGame() { return Start(GameConfig.ClientJar, InstallLocator.ModInstalled()); }

        public Process LaunchServer() { return Start(GameConfig.ServerJar, false); }

        static Process Start(string jar, bool agent)
        {
            if (!InstallLocator.GameInstalled()) throw new InvalidOperationException("游戏未安装，请先下载游戏");
            string java = InstallLocator.FindJava();
            // For example, a found Java 17 against a minimum of 21 gives "Java 版本为 17，需要 Java 21
            // 或更高版本". A null java is reported as not found.
            int m = InstallLocator.Major(java);
            if (m < GameConfig.MinJava)
                throw new InvalidOperationException((java == null ? "未找到 Java" : "Java 版本为 " + m)
                    + "，需要 Java " + GameConfig.MinJava + " 或更高版本");
            string args = "-jar " + jar;
            // The agent option must come before -jar, because java passes whatever follows the jar
            // to the program, e.g. "-javaagent:A -jar C".
            if (agent) args = "-javaagent:" + GameConfig.AgentJar + " " + args;
            ProcessStartInfo si = new ProcessStartInfo(java, args);
            si.UseShellExecute = false;
            // With UseShellExecute false, java starts directly in GameDir, which is where the bare
            // jar names in args are looked up.
            si.WorkingDirectory = InstallLocator.GameDir;
            return Process.Start(si);
        }

        /// <summary>
        /// Downloads url into a temporary file and returns its path; any failure (unreachable
        /// site, HTTP error, empty address) throws with the address in the message.
        /// </summary>
        static async Task<string> Download(string url)
        {
            // GetTempFileName already creates an empty file, so the catch has a file to delete
            // even if the request fails early.
            string tmp = Path.GetTempFileName();
            try
            {
                // ResponseHeadersRead streams the body into the file instead of buffering all of
                // it in memory first.
                using (HttpResponseMessage resp = await http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
                {
                    // A 404 or other non-success status throws here and is wrapped by the catch
                    // below, like connection and file errors.
                    resp.EnsureSuccessStatusCode();
                    using (Stream s = await resp.Content.ReadAsStreamAsync().ConfigureAwait(false))
                    using (FileStream f = File.Create(tmp))
                        await s.CopyToAsync(f).ConfigureAwait(false);
                }
                return tmp;
            }
            catch (Exception ex)
            {
                File.Delete(tmp);
                throw new IOException("下载失败：" + url + "（" + ex.Message + "）", ex);
            }
        }

        static void Place(string tmp, string dest)
        {
            // Overwrite is true, so a second install replaces the files already placed.
            File.Copy(tmp, dest, true);
            File.Delete(tmp);
        }

        static void Unzip(string zip, string dir)
        {
            try
            {
                using (ZipArchive za = ZipFile.OpenRead(zip))
                    foreach (ZipArchiveEntry e in za.Entries)
                    {
                        string dest = Path.Combine(dir, e.FullName);
                        // An entry with an empty Name is a folder entry such as "jdk-21-jre/". It
                        // only creates the folder.
                        if (e.Name.Length == 0) { Directory.CreateDirectory(dest); continue; }
                        // Parent folders are created even when the archive has no folder entries,
                        // e.g. a lone "jdk-21-jre/release".
                        Directory.CreateDirectory(Path.GetDirectoryName(dest));
                        // Overwrite is true, which is what lets a second InstallGame update the
                        // files.
                        e.ExtractToFile(dest, true);
                    }
            }
            finally { File.Delete(zip); }
        }
    }
}
