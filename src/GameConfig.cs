namespace PlantGameLauncher
{
    internal static class GameConfig
    {
        /// <summary>
        /// Base address that the /dl/... paths below are appended to; both fields hold the same
        /// value and can be reassigned at run time.
        /// </summary>
        public static string Site = "https://203.0.113.10";
        public static string SiteHttps = "https://203.0.113.10";

        public const string GameZip = "/dl/PlantGame-1.0.0.zip";
        public const string ModJar = "/dl/hotbar.jar";             // Mod layer -> <launcher>\mods\
        public const string KernelJar = "/dl/plant-mod-agent.jar"; // kernel layer (-javaagent)
        // Runtime bootstrap ZIP: a JRE-21 runtime installed under <launcher>\runtime\,
        // with the official Adoptium source as fallback.
        public const string JavaZip      = "/dl/java/temurin-jre21-windows-x64.zip";
        /// <summary>
        /// Absolute address, so it is used as is, not joined to Site.
        /// </summary>
        public const string JavaFallback = "https://api.adoptium.net/v3/binary/latest/21/ga/windows/x64/jre/hotspot/normal/eclipse";
        public const string LauncherVersion = "1.8.7";
        public const string ClientJar = "PlantGame2-1.0.0.jar";
        public const string ServerJar = "server-1.0.0-all.jar";
        public const string AgentJar = "plant-mod-agent.jar";
        public const string ModDir = "mods";
        public const string ModFile = "hotbar.jar";
        public const string RuntimeDir = "runtime";
        /// <summary>
        /// Lowest accepted Java major version.
        /// </summary>
        public const int MinJava = 21;
    }
}
