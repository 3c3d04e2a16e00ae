/*
 * The launcher window, built in WPF code without markup. The constructor makes six page buttons
 * whose Tag is the page number, and six pages whose action buttons carry an action name as Tag. It
 * docks the status line at the bottom and the page buttons on the left, and the host shows the
 * current page. Every button goes to OnClick, which either switches the page or runs a
 * LauncherForm action. OnClick then writes the result to the status line and calls Refresh, which
 * reloads each page's state line from InstallLocator. PageReport and ChromeReport only give useful
 * sizes once layout has run.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PlantGameLauncher
{
    /// <summary>
    /// The launcher window, built in code: a resident area (page buttons on the left, status line
    /// at the bottom) around the current page; six pages, each a heading, a state line and buttons.
    /// </summary>
    internal class LauncherWindow : Window
    {
        /// <summary>
        /// Each index is a page number. The same string is the page button's text and the page's
        /// heading.
        /// </summary>
        static readonly string[] Headings = { "开始", "游戏", "模组", "Java", "服务器", "设置" };

        readonly LauncherForm form;
        /// <summary>
        /// navButtons, pages and states are all indexed by page number 0–5 and must stay the same
        /// length as Headings.
        /// </summary>
        readonly Button[] navButtons = new Button[6];
        readonly ScrollViewer[] pages = new ScrollViewer[6];
        /// <summary>
        /// NewPage fills these. Refresh writes into them, so every page must exist before Refresh
        /// first runs.
        /// </summary>
        readonly TextBlock[] states = new TextBlock[6];
        readonly StackPanel nav = new StackPanel();
        readonly TextBlock status = new TextBlock();
        /// <summary>
        /// Holds one page at a time, and ShowPage swaps it.
        /// </summary>
        readonly ContentControl host = new ContentControl();

        public LauncherWindow(LauncherForm form)
        {
            this.form = form;
            Title = "启动器 " + GameConfig.LauncherVersion;
            Width = 760;
            Height = 480;

            nav.Width = 120;
            nav.Background = new SolidColorBrush(Color.FromRgb(0xEE, 0xEE, 0xEE));
            for (int p = 0; p < 6; p++)
            {
                // The int tag p is what OnClick uses to tell a page button from an action button.
                navButtons[p] = NewButton(Headings[p], p);
                nav.Children.Add(navButtons[p]);
            }
            status.Padding = new Thickness(8, 4, 8, 4);
            status.Background = new SolidColorBrush(Color.FromRgb(0xDD, 0xDD, 0xDD));
            status.Text = "就绪";

            pages[0] = NewPage(0, NewButton("启动游戏", "launch"));
            pages[1] = NewPage(1, NewButton("下载/更新游戏", "game"));
            pages[2] = NewPage(2, NewButton("安装模组", "mod"));
            // The "probe" action has no case of its own in OnClick and is handled by the default
            // branch.
            pages[3] = NewPage(3, NewButton("重新检测", "probe"), NewButton("安装 Java 21 运行时", "java"));
            pages[4] = NewPage(4, NewButton("启动服务器", "server"));
            // 设置页：修改下载地址即同时赋给 Site 与 SiteHttps
            TextBox site = new TextBox();
            site.Text = GameConfig.Site;
            site.Margin = new Thickness(0, 4, 0, 8);
            // Every keystroke updates the configuration at once, so the next download uses
            // whatever the box holds at that moment.
            site.TextChanged += delegate { GameConfig.Site = site.Text; GameConfig.SiteHttps = site.Text; };
            TextBlock label = new TextBlock();
            label.Text = "下载地址";
            pages[5] = NewPage(5, label, site);

            DockPanel root = new DockPanel();
            DockPanel.SetDock(status, Dock.Bottom);
            DockPanel.SetDock(nav, Dock.Left);
            // DockPanel lays children out in order. Adding status first lets it span the whole
            // width under the page buttons.
            root.Children.Add(status);
            root.Children.Add(nav);
            // As the last child, host fills the space the two docked parts leave.
            root.Children.Add(host);
            Content = root;
            // Refresh needs every state line, so it runs after all six NewPage calls.
            Refresh();
            ShowPage(0);
        }

        Button NewButton(string text, object tag)
        {
            Button b = new Button();
            b.Content = text;
            b.Tag = tag;
            b.Margin = new Thickness(4);
            b.Padding = new Thickness(12, 4, 12, 4);
            // 页按钮占满按钮栏，页内按钮按文字宽度
            if (!(tag is int)) b.HorizontalAlignment = HorizontalAlignment.Left;
            b.Click += OnClick;
            return b;
        }

        /// <summary>
        /// Each page stacks its heading, then its state line, then the given items. The automatic
        /// vertical scroll bar lets a tall page scroll instead of being cut off.
        /// </summary>
        ScrollViewer NewPage(int p, params UIElement[] items)
        {
            StackPanel sp = new StackPanel();
            sp.Margin = new Thickness(16);
            TextBlock h = new TextBlock();
            h.Text = Headings[p];
            h.FontSize = 22;
            h.FontWeight = FontWeights.Bold;
            sp.Children.Add(h);
            // Creating the state line here is what fills states[p] for Refresh.
            states[p] = new TextBlock();
            states[p].TextWrapping = TextWrapping.Wrap;
            states[p].Margin = new Thickness(0, 8, 0, 8);
            sp.Children.Add(states[p]);
            foreach (UIElement e in items) sp.Children.Add(e);
            ScrollViewer sv = new ScrollViewer();
            sv.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            sv.Content = sp;
            return sv;
        }

        static string Yes(bool b, string yes, string no) { return b ? yes : no; }

        // 各页的状态行都从 InstallLocator 重新读取
        void Refresh()
        {
            bool game = InstallLocator.GameInstalled();
            bool mod = InstallLocator.ModInstalled();
            // FindJava gives a cached result until InvalidateJava, so this shows a new search only
            // after "probe" or a Java install.
            string java = InstallLocator.FindJava();
            // For a found java this reads like "<path>（Java 21）".
            string javaText = java == null ? "未找到" : java + "（Java " + InstallLocator.Major(java) + "）";
            // The two jars are checked one by one, so the game page can show which one is missing.
            bool client = File.Exists(InstallLocator.GameFile(GameConfig.ClientJar));
            bool server = File.Exists(InstallLocator.GameFile(GameConfig.ServerJar));
            states[0].Text = "游戏：" + Yes(game, "已安装", "未安装") + "　模组：" + Yes(mod, "已安装", "未安装")
                + "　Java：" + javaText;
            states[1].Text = "客户端 " + GameConfig.ClientJar + "：" + Yes(client, "已就绪", "缺失")
                + "\n服务器 " + GameConfig.ServerJar + "：" + Yes(server, "已就绪", "缺失");
            states[2].Text = "模组：" + Yes(mod, "已安装", "未安装");
            states[3].Text = "Java：" + javaText;
            states[4].Text = "服务器 " + GameConfig.ServerJar + "：" + Yes(server, "已就绪", "缺失");
            states[5].Text = "启动器版本 " + GameConfig.LauncherVersion + "\n启动器目录 " + InstallLocator.GameDir;
        }

        // 一个处理函数服务所有按钮：页按钮的 Tag 是页码，其余是动作名
        async void OnClick(object sender, RoutedEventArgs e)
        {
            Button b = (Button)sender;
            // Page buttons switch pages and return before the status line or the button's enabled
            // state is changed.
            if (b.Tag is int) { ShowPage((int)b.Tag); return; }
            string what = (string)b.Content;
            status.Text = "正在执行：" + what + "……";
            // Only the clicked button is disabled while its action is awaited, so the same action
            // cannot be started twice at once.
            b.IsEnabled = false;
            try
            {
                string done;
                switch ((string)b.Tag)
                {
                    // The launch is not awaited. "Done" means the process was started, not that
                    // the game ran.
                    case "launch": form.LaunchGame(); done = "游戏已启动"; break;
                    case "game": await form.InstallGame(); done = "游戏已安装到 " + InstallLocator.GameDir; break;
                    case "mod": await form.InstallMod(); done = "模组已安装"; break;
                    case "java": await form.InstallJava(); done = "Java 运行时已安装"; break;
                    case "server": form.LaunchServer(); done = "服务器已启动"; break;
                    // The only action names without a case are "probe" and any new ones, and they
                    // just drop the Java cache.
                    default: InstallLocator.InvalidateJava(); done = "已重新检测 Java"; break;
                }
                status.Text = what + "：" + done;
            }
            catch (Exception ex)
            {
                // The exception's message is shown as it is, e.g. Download's text containing the
                // failed address.
                status.Text = what + "失败：" + ex.Message;
            }
            // This runs after both success and failure, because the catch swallows the exception.
            b.IsEnabled = true;
            // Refresh runs even after a failure, since a failed install may still have changed
            // what is on disk.
            Refresh();
        }

        public void ShowPage(int p)
        {
            host.Content = pages[p];
            for (int i = 0; i < 6; i++)
                navButtons[i].FontWeight = i == p ? FontWeights.Bold : FontWeights.Normal;
        }

        // 一行：页标题、布局尺寸、内容是否超出显示区
        public string PageReport(int p)
        {
            ScrollViewer sv = pages[p];
            FrameworkElement c = (FrameworkElement)sv.Content;
            // The page counts as too large when the content is bigger than the visible area in
            // either direction.
            bool over = sv.ExtentHeight > sv.ViewportHeight || sv.ExtentWidth > sv.ViewportWidth;
            // The sizes are cut to whole numbers, not rounded.
            return Headings[p] + "：内容 " + (int)c.ActualWidth + "x" + (int)c.ActualHeight
                + "，显示区 " + (int)sv.ViewportWidth + "x" + (int)sv.ViewportHeight
                + "，" + (over ? "内容超出显示区" : "未超出");
        }

        public string ChromeReport()
        {
            return "按钮栏 " + (int)nav.ActualWidth + "x" + (int)nav.ActualHeight
                + "，状态行 " + (int)status.ActualWidth + "x" + (int)status.ActualHeight;
        }
    }
}
