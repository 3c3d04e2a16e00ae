/*
 * Runs LauncherForm against the local FakeSite and fake java scripts in the real launcher folder.
 * The base class clears the installed files before and after each test. The install tests check
 * what lands on disk, that a second install overwrites, and that a failed download names its
 * address and places nothing. The launch tests read args.txt, which the fake java writes in its
 * working folder. That proves both the command line and that the process ran in the launcher
 * folder, not in the tests' current folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace PlantGameLauncher.Tests
{
    public class LauncherFormTests : LauncherTestBase
    {
        /// <summary>
        /// xUnit makes a new test-class instance for each test, so each test gets its own form.
        /// </summary>
        readonly LauncherForm form = new LauncherForm();

        /// <summary>
        /// Reads a file in the launcher folder as text.
        /// </summary>
        static string Read(string name) { return File.ReadAllText(InstallLocator.GameFile(name)); }

        [Fact]
        public async Task InstallGameUnpacksAndASecondInstallUpdates()
        {
            using (FakeSite site = new FakeSite())
            {
                // Each key is the path requested as Site + GameZip, so the fake site serves this
                // archive for that address.
                site.Files[GameConfig.GameZip] = Zip(GameConfig.ClientJar, "client 1", GameConfig.ServerJar, "server 1");
                await form.InstallGame();
                site.Files[GameConfig.GameZip] = Zip(GameConfig.ClientJar, "client 2", GameConfig.ServerJar, "server 2");
                // The second archive differs only in content, so "client 2" below proves the old
                // files were overwritten.
                await form.InstallGame();
            }
            Assert.True(InstallLocator.GameInstalled());
            Assert.Equal("client 2", Read(GameConfig.ClientJar));
        }

        [Fact]
        public async Task InstallModPlacesTheModAndTheAgent()
        {
            using (FakeSite site = new FakeSite())
            {
                // Each download gets a different single byte, so the contents read back show which
                // file went to which place.
                site.Files[GameConfig.ModJar] = new byte[] { 1 };
                site.Files[GameConfig.KernelJar] = new byte[] { 2 };
                await form.InstallMod();
            }
            Assert.True(InstallLocator.ModInstalled());
            Assert.Equal("\u0001", Read(Path.Combine(GameConfig.ModDir, GameConfig.ModFile)));
            Assert.Equal("\u0002", Read(GameConfig.AgentJar));
        }

        [Fact]
        public async Task AFailedDownloadNamesTheAddressAndInstallsNothing()
        {
            using (FakeSite site = new FakeSite())
            {
                // Nothing is registered yet, so the site answers 404 and InstallGame throws the
                // wrapped download error.
                Exception game = await Record.ExceptionAsync(form.InstallGame);
                Assert.Contains(GameConfig.Site + GameConfig.GameZip, game.Message);
                Assert.False(InstallLocator.GameInstalled());

                // the mod jar alone is not put in place when the agent is missing
                site.Files[GameConfig.ModJar] = new byte[] { 1 };
                Exception mod = await Record.ExceptionAsync(form.InstallMod);
                Assert.Contains(GameConfig.Site + GameConfig.KernelJar, mod.Message);
                // The mod downloaded fine but must not be placed without its agent.
                Assert.False(File.Exists(InstallLocator.GameFile(Path.Combine(GameConfig.ModDir, GameConfig.ModFile))));
            }
        }

        [Fact]
        public async Task InstallJavaUnpacksUnderRuntimeAndMakesFindJavaLookAgain()
        {
            JavaHome("17.0.14");
            // This search puts JAVA_HOME's 17 into the cache, and the cache keeps it after
            // JAVA_HOME changes below.
            Assert.Equal(17, InstallLocator.Major(InstallLocator.FindJava()));
            string java21 = JavaHome("21.0.8");
            using (FakeSite site = new FakeSite())
            {
                // The archive holds no java, so the 21 found afterwards comes from JAVA_HOME. That
                // shows InstallJava dropped the cache.
                site.Files[GameConfig.JavaZip] = Zip("jdk-21-jre/release", "JAVA_VERSION=\"21\"");
                await form.InstallJava();
            }
            Assert.Equal("JAVA_VERSION=\"21\"", Read(Path.Combine(GameConfig.RuntimeDir, "jdk-21-jre", "release")));
            Assert.Equal(java21, InstallLocator.FindJava());
        }

        static string Run(Func<Process> launch)
        {
            // Deleting first keeps a leftover args.txt from letting a check pass.
            File.Delete(InstallLocator.GameFile("args.txt"));
            // Waiting lets the fake java finish writing args.txt before it is read.
            launch().WaitForExit();
            // Trim removes the newline the script's echo adds.
            return Read("args.txt").Trim();
        }

        [Fact]
        public void LaunchRefusesWithoutGameOrJava21AndStartsTheJarsInTheLauncherFolder()
        {
            JavaHome("21.0.8");
            // A Java 21 exists, so this refusal can only come from the missing game.
            Assert.Contains("游戏未安装", Assert.Throws<InvalidOperationException>(() => form.LaunchGame()).Message);
            // Two empty jars are enough here for GameInstalled to pass.
            File.WriteAllText(InstallLocator.GameFile(GameConfig.ClientJar), "");
            File.WriteAllText(InstallLocator.GameFile(GameConfig.ServerJar), "");

            // Without a mod there is no agent option. Finding args.txt in the launcher folder
            // shows the working directory was set there.
            Assert.Equal("-jar " + GameConfig.ClientJar, Run(form.LaunchGame));
            Directory.CreateDirectory(InstallLocator.GameFile(GameConfig.ModDir));
            File.WriteAllText(InstallLocator.GameFile(Path.Combine(GameConfig.ModDir, GameConfig.ModFile)), "");
            File.WriteAllText(InstallLocator.GameFile(GameConfig.AgentJar), "");
            Assert.Equal("-javaagent:" + GameConfig.AgentJar + " -jar " + GameConfig.ClientJar, Run(form.LaunchGame));
            // The server never gets the agent, even with the mod installed.
            Assert.Equal("-jar " + GameConfig.ServerJar, Run(form.LaunchServer));

            JavaHome("17.0.14");
            // Without this the cached 21 would still be used and the server would start.
            InstallLocator.InvalidateJava();
            Assert.Contains("Java " + GameConfig.MinJava, Assert.Throws<InvalidOperationException>(() => form.LaunchServer()).Message);
        }
    }
}
