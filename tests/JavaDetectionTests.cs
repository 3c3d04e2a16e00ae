using System.IO;
using Xunit;

namespace PlantGameLauncher.Tests
{
    public class JavaDetectionTests : LauncherTestBase
    {
        // On Linux "jre\bin" is one folder name, so the path holds "\bin/java.exe" as JavaCandidates asks.
        static readonly string RuntimeJava = Path.Combine(Dir, GameConfig.RuntimeDir, "jre\\bin", "java.exe");

        [Fact]
        public void FindJavaTakesTheEarliest21InOrderAndKeepsItUntilInvalidate()
        {
            string home = JavaHome("25.0.1");
            Assert.Equal(home, InstallLocator.FindJava());

            // the launcher runtime's 21 comes before JAVA_HOME's 25, but only once the cache is dropped
            WriteJava(RuntimeJava, "21.0.2");
            Assert.Equal(home, InstallLocator.FindJava());
            InstallLocator.InvalidateJava();
            Assert.Equal(RuntimeJava, InstallLocator.FindJava());

            // a runtime below 21 gives way to a later 21+
            WriteJava(RuntimeJava, "17.0.14");
            InstallLocator.InvalidateJava();
            Assert.Equal(home, InstallLocator.FindJava());
        }

        [Fact]
        public void MajorReadsNewAndOldNumberingAndFailsOnSilence()
        {
            Assert.Equal(21, InstallLocator.Major(JavaHome("21.0.8")));
            Assert.Equal(8, InstallLocator.Major(JavaHome("1.8.0_481")));
            Assert.Equal(-1, InstallLocator.Major(JavaHome(null)));
        }

        [Fact]
        public void Java17IsNotUsableButIsReturnedWhenItIsAllThereIs()
        {
            string java17 = JavaHome("17.0.14");
            Assert.False(InstallLocator.Usable(java17));
            Assert.Equal(java17, InstallLocator.FindJava());
        }
    }
}
