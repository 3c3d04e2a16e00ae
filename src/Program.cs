/*
 * The first argument decides between saving screenshots and showing the launcher. WpfApp does
 * both.
 */
using System;

namespace PlantGameLauncher
{
    internal static class Program
    {
        // --shot FILE 保存六页截图，其余参数照常打开启动器
        [STAThread]
        static void Main(string[] args)
        {
            // Both arguments are needed, so "--shot" without a file name opens the launcher
            // normally.
            if (args.Length >= 2 && args[0] == "--shot") WpfApp.ShootPng(args[1]);
            else WpfApp.Run();
        }
    }
}
