/*
 * Starts the WPF launcher in one of two modes chosen from the command line. With a /path= argument
 * it launches that target, or a matching browser with the second argument, shows an error box on
 * failure (offering a browser URL for SharePoint paths) and shuts down without running base
 * startup. Without it, startup runs normally, a named mutex makes a second instance shut down, and
 * the app keeps running until shut down explicitly. The constructor picks the UI language from the
 * current culture and the sections of a .lang.ini file beside the executable, then loads settings
 * whose Language value overrides that choice.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Runtime.InteropServices;
using System.Reflection;


namespace PathUrlSharePoint_Launcher
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Built from the executable's own path, so Launcher.exe reads Launcher.lang.ini in the
        /// same folder; each section is one language and its keys are the texts that localized()
        /// looks up.
        /// </summary>
        public static IniFile iniLang = new IniFile(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location) + @".lang.ini"));

        public static FileVersionInfo fv = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);

        /// <summary>
        /// Fallback used when no section matches the current culture; the constructor may replace
        /// it.
        /// </summary>
        public static string Language = "en";

        private const int GW_CHILD = 5;

        public static string appVerRev = "";

        public static AppSettings appSettings = null;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr GetWindow(IntPtr hWnd, int uCmd);
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int SendMessage(
            IntPtr hWnd,
            int Msg,
            IntPtr wParam,
            IntPtr lParam
            );

        /// <summary>
        /// 列挙型LV_VIEW：リストビューのビューとして引き渡し可能な値。
        /// </summary>
        public enum LV_VIEW
        {
            LV_VIEW_ICON = 0x0000,
            LV_VIEW_DETAILS = 0x0001,
            LV_VIEW_SMALLICON = 0x0002,
            LV_VIEW_LIST = 0x0003,
            LV_VIEW_TILE = 0x0004,
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr GetDesktopWindow();

        /// <summary>
        /// Sends the view value as wParam with lParam zero to the given list-view window.
        /// </summary>
        public void ListView_SetView(IntPtr hwndLV, LV_VIEW iView)
        {
            SendMessage(hwndLV, 0x1000 + 142, (IntPtr)iView, IntPtr.Zero);
        }

        /// <summary>
        /// Walks from the Progman window to the first child of its first child and switches that
        /// window between list and icon view; the zero check skips the message when no window was
        /// found.
        /// </summary>
        public void ChangeDesktopToListView(bool bChange)
        {
            IntPtr desktopWnd = FindWindow("Progman", "Program Manager");
            desktopWnd = GetWindow(desktopWnd, GW_CHILD);
            desktopWnd = GetWindow(desktopWnd, GW_CHILD);
            if (desktopWnd != IntPtr.Zero)
            {
                // http://stackoverflow.com/questions/3413400/winapi-to-set-desktop-icons-to-list-view
                ListView_SetView(desktopWnd, bChange ? LV_VIEW.LV_VIEW_LIST : LV_VIEW.LV_VIEW_ICON);
            }
        }

        /// <summary>
        /// Always returns an empty string first, standing for automatic choice, followed by every
        /// section name of the language file in file order.
        /// </summary>
        public static string[] Languages()
        {
            string[] languages = new string[] { "" };

            foreach (var name in App.iniLang.GetPrivateProfileSectionNames())
            {
                Array.Resize(ref languages, languages.Length + 1);
                languages[languages.Length - 1] = name;
            }

            return languages;
        }

        /// <summary>
        /// Maps each code from Languages() to text for display: the empty code to the localized
        /// word Auto, every other code to its LangName value, or an empty string when that key is
        /// missing.
        /// </summary>
        public static Dictionary<string, string> DisplayLanguages()
        {
            string[] languages = Languages();
            Dictionary<string, string> displayLanguages = new Dictionary<string, string>();

            displayLanguages.Add("", "Auto".localized());

            foreach (var lang in languages)
            {
                if (!String.IsNullOrEmpty(lang))
                {
                    string name = iniLang[lang, "LangName", ""];
                    displayLanguages.Add(lang, name);
                }
            }
            return displayLanguages;
        }

        /// <summary>
        /// Named after the entry assembly, so every running copy of the launcher competes for the
        /// same mutex.
        /// </summary>
        private Mutex mutex = new Mutex(false, Assembly.GetEntryAssembly().GetName().Name);

        public App()
        {
            Console.WriteLine("The current culture is " +
                  System.Globalization.CultureInfo.CurrentCulture.Name);

            AppDomain.CurrentDomain.FirstChanceException += CurrentDomain_FirstChanceException;

            // An exact culture match wins over its neutral part whatever the section order: with
            // culture ja-JP and sections ja and ja-JP, the result is ja-JP; with only ja it is ja;
            // with neither, en stays.
            string c1 = System.Globalization.CultureInfo.CurrentCulture.Name;
            string c2 = c1.SubstringBeforeAny("-");

            foreach (string lang in Languages())
            {
                if (lang == c1)
                    Language = lang;
                else if (lang == c2 && Language != c1)
                    Language = lang;
            }

            appSettings = new AppSettings();

            // Gives version, two spaces, then revision and the executable's last write time as an
            // eight-digit year-month-day stamp inside parentheses.
            appVerRev = appSettings.Version + "  (" + appSettings.Revision + "/" +
                        File.GetLastWriteTime(Assembly.GetExecutingAssembly().Location).ToString("yyyyMMdd") + ")";

            appSettings.loadSettingFromExePath();
        }

        /// <summary>
        /// A non-empty Language in the loaded settings takes priority over the culture-based
        /// choice.
        /// </summary>
        public static string GetLanguage()
        {
            if (appSettings != null)
            {
                if (!string.IsNullOrEmpty(appSettings.Language))
                {
                    return appSettings.Language;
                }
            }
            return App.Language;
        }

        /// <summary>
        /// Per thread, so a balloon being shown on one thread does not silence exceptions raised on
        /// another.
        /// </summary>
        [ThreadStatic]
        private static bool showingException;

        /// <summary>
        /// An exception thrown while one is shown is neither shown nor let out of the handler, since
        /// either would raise this event again without end.
        /// </summary>
        private void CurrentDomain_FirstChanceException(object sender, FirstChanceExceptionEventArgs e)
        {
            if (showingException)
            {
                return;
            }
            showingException = true;
            try
            {
                PathUrlSharePoint_Launcher.MainWindow.ShowExceptionBalloonTip(e.Exception, System.Windows.Forms.ToolTipIcon.Error, null);
            }
            catch (Exception)
            {
            }
            finally
            {
                showingException = false;
            }
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Zero timeout tests ownership without waiting; if another instance holds the mutex,
            // it is closed and nulled so Application_Exit will not release a mutex this instance
            // never owned.
            if (!mutex.WaitOne(0, false))
            {
                mutex.Close();
                mutex = null;
                Shutdown(); //アプリケーション終了
            }
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            if (mutex != null)
            {
                // Mutexを解放する
                mutex.ReleaseMutex();
                mutex.Close();
            }
        }


        protected override void OnStartup(StartupEventArgs e)
        {
            // Only the first argument starting with /path= counts; the text after its first equals
            // sign is the target.
            string path = e.Args.Where(arg => arg.StartsWith(@"/path=")).FirstOrDefault();

            if (path != null)
            {
                path = path.SubstringAfter('=');

                // A trailing backslash before a closing quote is read as an escaped quote, so
                // /path="C:\Data\" arrives as C:\Data" and is turned back into C:\Data\ here.
                if (path.EndsWith("\""))
                {
                    path = path.SubstringBeforeIndex(path.Length - 1) + "\\";
                }
                // This branch skips base.OnStartup, so the Startup handler never takes the mutex;
                // nulling it keeps Application_Exit from releasing it.
                mutex = null;
                var psi = new ProcessStartInfo();
                psi.FileName = path;

                // With a second argument, the path is first matched against browser names; a match
                // runs that browser with the quoted argument, otherwise the second argument itself
                // is launched.
                if (e.Args.Length >= 2)
                {
                    PathUrlSharePoint_Launcher.MainWindow.CreateLocalBrowsersList();

                    var item = PathUrlSharePoint_Launcher.MainWindow._browserList.Find((m) => {
                        return m.Name == path;
                    });

                    if (item != null)
                    {
                        psi.FileName = item.Path;
                        psi.Arguments = QuoteArgument(e.Args[1]);
                    }
                    else
                    {
                        psi.FileName = e.Args[1];
                    }
                }
                ProcessStart(psi);
                Shutdown(); //アプリケーション終了
            }
            else
            {
                base.OnStartup(e);

                try
                {
                    // Keeps the app alive when its windows close; it ends only when Shutdown is
                    // called.
                    ShutdownMode = ShutdownMode.OnExplicitShutdown;
                }
                catch (Exception ex)
                {
                    PathUrlSharePoint_Launcher.MainWindow.ShowExceptionBalloonTip(ex, System.Windows.Forms.ToolTipIcon.Error, null);
                }
            }
        }

        /// <summary>
        /// Quotes one argument by the Windows command-line rules: backslashes before a quote are
        /// doubled plus one escape, and trailing backslashes are doubled before the closing quote.
        /// Example: C:\dir\ gives "C:\dir\\", and a\"b gives "a\\\"b".
        /// </summary>
        private static string QuoteArgument(string arg)
        {
            var sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in arg)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (c == '"')
                {
                    sb.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    sb.Append('\\', backslashes);
                }
                backslashes = 0;
                sb.Append(c);
            }
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        protected void ProcessStart(ProcessStartInfo psi)
        {
            // A new ProcessStartInfo has empty Arguments, so a plain target without a browser goes
            // to the string overload, which has its own error handling and shutdown.
            if (psi.Arguments == "")
            {
                ProcessStart(psi.FileName);
                return;
            }

            try
            {
                Process.Start(psi);
            }
            catch (Exception ex)
            {
                // On failure the argument, not the browser executable, is treated as the path
                // shown and tested for SharePoint.
                string path = psi.Arguments;

                PathInfo pathinfo = new PathInfo(path);

                if (pathinfo.isSharePoint)
                {
                    // The text shows HResult as eight hex digits and in decimal, then message,
                    // failing method, source and the path in angle brackets, followed by the
                    // question.
                    if (MessageBox.Show(PathUrlSharePoint_Launcher.MainWindow.writeLog(
                                String.Format("0x{0}({1})\n{2}\n{3}\n{4}\n<{5}>\n\n", ex.HResult.ToString("x8"), ex.HResult.ToString("d"),
                                                                    ex.Message, ex.TargetSite, ex.Source, path) +
                                "Launch in browser as URL?".localized()),
                                Assembly.GetEntryAssembly().GetName().Name,
                                MessageBoxButton.YesNo, MessageBoxImage.Error) == MessageBoxResult.Yes)
                    {
                        ProcessStart(pathinfo.url);
                    }
                }
                else
                {
                    MessageBox.Show(PathUrlSharePoint_Launcher.MainWindow.writeLog(String.Format(
                            "0x{0}({1})\n{2}\n{3}\n{4}\n<{5}>", ex.HResult.ToString("x8"), ex.HResult.ToString("d"),
                            ex.Message, ex.TargetSite, ex.Source,
                            path)),
                        Assembly.GetEntryAssembly().GetName().Name,
                        MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            // Reached on success and on failure alike, since the launcher exits after one launch
            // attempt.
            App.Current.Shutdown();
        }

        /// <summary>
        /// Starts a path or URL through Process.Start; on failure it shows the same error text as
        /// the other overload, and for a SharePoint path offers to retry with its URL through this
        /// same method.
        /// </summary>
        protected void ProcessStart(string path)
        {
            try
            {
                Process.Start(path);
            }
            catch (Exception ex)
            {
                PathInfo pathinfo = new PathInfo(path);

                if (pathinfo.isSharePoint)
                {
                    if (MessageBox.Show(PathUrlSharePoint_Launcher.MainWindow.writeLog(
                                            String.Format("0x{0}({1})\n{2}\n{3}\n{4}\n<{5}>\n\n", ex.HResult.ToString("x8"), ex.HResult.ToString("d"),
                                                                                ex.Message, ex.TargetSite, ex.Source, path) +
                                            "Launch in browser as URL?".localized()),
                                            Assembly.GetEntryAssembly().GetName().Name,
                                            MessageBoxButton.YesNo, MessageBoxImage.Error) == MessageBoxResult.Yes)
                    {
                        ProcessStart(pathinfo.url);
                    }
                }
                else
                {
                    MessageBox.Show(PathUrlSharePoint_Launcher.MainWindow.writeLog(String.Format(
                                            "0x{0}({1})\n{2}\n{3}\n{4}\n<{5}>", ex.HResult.ToString("x8"), ex.HResult.ToString("d"),
                                            ex.Message, ex.TargetSite, ex.Source,
                                            path)),
                        Assembly.GetEntryAssembly().GetName().Name,
                        MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            App.Current.Shutdown();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
        }
    }
}
