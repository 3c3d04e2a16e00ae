/*
 * Opens the launcher window either interactively or headlessly to take screenshots. Run creates
 * the form, its window and an Application, and blocks in the message loop. ShootPng shows the
 * window off-screen and goes through six pages. For each page it flushes pending layout and
 * drawing, logs a page report and saves a PNG. It then writes the log as UTF-8 text beside the
 * images.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.IO;
using System.Text;
using System.Windows.Media.Imaging;
using System.Collections.Generic;

namespace PlantGameLauncher
{
    public static class WpfApp
    {
        public static void Run()
        {
            var form = new LauncherForm();
            var win = new LauncherWindow(form);
            var app = new Application();
            app.Run(win);
        }

        // 无头截图：把窗口放到屏幕外，按页码切 6 张 PNG
        // （第 0 页文件名与不带序号的版本一致）
        public static void ShootPng(string file)
        {
            var form = new LauncherForm();
            var win = new LauncherWindow(form);
            win.WindowStartupLocation = WindowStartupLocation.Manual;
            // The window must really be shown so that layout and rendering run, so it is placed
            // far off-screen instead of being hidden.
            win.Left = -4000;
            win.Top = -4000;
            win.ShowInTaskbar = false;
            win.Show();
            win.UpdateLayout();
            string stem = file, ext = "";
            int dot = file.LastIndexOf('.');
            // Example: "shot.png" gives stem "shot" and ext ".png", so page 3 is saved as
            // "shot-3.png". dot > 0 keeps a name like ".png" whole as the stem.
            if (dot > 0) { stem = file.Substring(0, dot); ext = file.Substring(dot); }
            var log = new List<string>();
            for (int p = 0; p < 6; p++)
            {
                win.ShowPage(p);
                win.UpdateLayout();
                Drain(win);
                win.UpdateLayout();
                var line = "第 " + (p + 1) + " 页：" + win.PageReport(p);
                log.Add(line);
                Console.WriteLine(line);
                string f = (p == 0) ? file : (stem + "-" + (p + 1) + ext);
                Save(win, f);
            }
            // Window.Width/Height 含边框与标题栏
            log.Add("窗口客户区 " + (int)win.ActualWidth + "x" + (int)win.ActualHeight + "（Window.Width/Height 是含边框尺寸）");
            log.Add("常驻区：" + win.ChromeReport());
            // new UTF8Encoding(false) writes the text without a byte-order mark.
            File.WriteAllText(stem + "-布局.txt", string.Join("\r\n", log.ToArray()), new UTF8Encoding(false));
            win.Close();
        }

        // 跑完当前积压的布局 / 绘制工作
        static void Drain(Window w)
        {
            // An empty action at ContextIdle returns only after queued work of higher priority,
            // such as layout and rendering, has run.
            w.Dispatcher.Invoke(() => { }, DispatcherPriority.ContextIdle);
        }

        static void Save(Window w, string path)
        {
            var fe = (FrameworkElement)w.Content;
            int W = (int)Math.Ceiling(fe.ActualWidth), H = (int)Math.Ceiling(fe.ActualHeight);
            // If the content has no size yet, the window's own size is used.
            if (W <= 0 || H <= 0) { W = (int)Math.Ceiling(w.ActualWidth); H = (int)Math.Ceiling(w.ActualHeight); }
            var rtb = new RenderTargetBitmap(W, H, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
            rtb.Render(fe);
            var enc = new PngBitmapEncoder();
            enc.Frames.Add(BitmapFrame.Create(rtb));
            using (var fs = File.Create(path)) enc.Save(fs);
        }
    }
}
