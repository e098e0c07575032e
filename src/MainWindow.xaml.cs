/*
 * Runs a WPF launcher that watches the clipboard, extracts paths and URLs from copied text or file
 * lists, and shows one row of buttons per item at the bottom-right of the screen. processClipboard
 * passes the found strings to PathInfo. showLauncher and createStackPanel then build the rows, and
 * updateButtonsAsync rebuilds them after existence checks. Clicks go through processPath either to
 * execPath, which starts the item (optionally in a chosen browser) and adds it to the jump list,
 * or to convertClipboard, which writes converted paths back. State is shared through statics such
 * as cbText, cvText and the PathInfo fields, and timers fade and minimize the window.
 */
using AutoEllipsis;
using Microsoft.Win32;
using PathUrlSharePoint_Launcher;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shell;
using System.Windows.Threading;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using Clipboard = System.Windows.Clipboard;
using ContextMenu = System.Windows.Controls.ContextMenu;
using Control = System.Windows.Controls.Control;
using Cursor = System.Windows.Input.Cursor;
using Cursors = System.Windows.Input.Cursors;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using Image = System.Windows.Controls.Image;
using Label = System.Windows.Controls.Label;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;
using Point = System.Drawing.Point;
using Registry = Microsoft.Win32.Registry;
using Screen = System.Windows.Forms.Screen;
using SystemFonts = System.Drawing.SystemFonts;
using TextBox = System.Windows.Controls.TextBox;
using TextAlignment = System.Windows.TextAlignment;
using TextWrapping = System.Windows.TextWrapping;
using ToolTip = System.Windows.Controls.ToolTip;
using VerticalAlignment = System.Windows.VerticalAlignment;

namespace PathUrlSharePoint_Launcher {
    public partial class MainWindow : Window {
        /// <summary>
        /// Each shown row is paired with the PathInfo it was built from. showLauncher fills this
        /// list and updateButtonsAsync walks it to rebuild every row after its existence check.
        /// </summary>
        public static List<KeyValuePair<PathInfo, StackPanel>> sps = new List<KeyValuePair<PathInfo, StackPanel>>();

        /// <summary>
        /// Static so that static helpers such as ShowExceptionBalloonTip can reach it. It stays
        /// null until InitializeNotifyIcon runs.
        /// </summary>
        public static NotifyIconWrapper notifyIcon = null;
        /// <summary>
        /// The log file sits beside the executable with its extension swapped, e.g.
        /// C:\Tools\Launcher.exe logs to C:\Tools\Launcher.log.
        /// </summary>
        public static string logPathName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location) + ".log");
        /// <summary>
        /// The executable's last-write time, stamped into every exception report.
        /// </summary>
        public static string exeTimeStamp = File.GetLastWriteTime(Assembly.GetExecutingAssembly().Location).ToString("yyyy/MM/dd HH:mm:ss");

        /// <summary>
        /// Set by processClipboard from what the clipboard holds. convertClipboard(Messenger) reads
        /// these flags later to decide whether to rebuild text or a file list.
        /// </summary>
        public static bool isText = false;
        public static bool isFileDropList = false;
        /// <summary>
        /// cbText is the last clipboard text taken in, after the length cap, and is used to skip
        /// repeats. cvText holds the cleaned or converted text.
        /// </summary>
        public static string cbText = string.Empty;
        public static string cvText = string.Empty;

        /// <summary>
        /// Only ever assigned the default DateTime, so the elapsed ticks computed in
        /// processClipboard come out as zero.
        /// </summary>
        private static DateTime cbTime = new DateTime();

        /// <summary>
        /// Order matters here: the notify icon exists before anything reports through it, and the
        /// messenger list is built before the context menu that iterates it, which is then attached
        /// to the header clipboard button.
        /// </summary>
        public MainWindow() {
            InitializeComponent();

            InitializeNotifyIcon();

            OnChangeLanguage();

            //window
            Loaded += Window_Loaded;
            StateChanged += Window_StateChanged;
            Closing += Window_Closing;
            Closed += Window_Closed;

            MouseEnter += Window_MouseEnter;
            MouseLeave += Window_MouseLeave;
            // A left-button press anywhere on the window minimizes it.
            MouseLeftButtonDown += (object o, MouseButtonEventArgs e) => {
                showMinimized();
            };

            // SystemEvents events are static, so these handlers stay registered for the life of
            // the process.
            SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingChanged;
            SystemEvents.SessionEnding += SystemEvents_SessionEnding;

            //button
            this.TaskbarItemInfo = new TaskbarItemInfo();
            ShowInTaskbar = App.appSettings.ShowInTaskbar;

            CreateLocalMessengerList();
            CreateLocalMessagingAppContextMenu();
            buttonCb.ContextMenu = _messengerMenu;
        }

        #region Windows Event Handlers
        /// <summary>
        /// Folds major and minor into one number: 6.1 gives 6 + 1/10 = 6.1, and a minor of 10 or
        /// more is divided by 100 instead, so a minor of 12 becomes 6.12 rather than 7.2. Callers
        /// compare the result against 6.1 (Windows 7) and 6.2 (Windows 8).
        /// </summary>
        double getNtVer() {
            var nv = Environment.OSVersion;
            return nv.Version.Major + nv.Version.Minor / (nv.Version.Minor >= 10 ? 100.0 : 10.0);
        }
        #region Icon
        /// <summary>
        /// Appends the entry followed by a separator line, and silently skips logging when the
        /// location is missing or unwritable. It returns its input so a caller can log and reuse
        /// the same text.
        /// </summary>
        public static string writeLog(string log) {
            try {
                File.AppendAllText(logPathName, log + "\n-------------------\n");
            } catch (IOException) { }// Directory does not exist
            catch (UnauthorizedAccessException) { }// Folder not writable
            return log;
        }

        /// <summary>
        /// Builds a report holding the time, the executable stamp, the HResult in hex and decimal,
        /// the message, the method and the source. In Debug mode every exception is logged before
        /// filtering. Otherwise only exceptions that pass the filters below are logged, and those
        /// are also shown as a balloon.
        /// </summary>
        public static void ShowExceptionBalloonTip(Exception ex, ToolTipIcon icon = ToolTipIcon.Error, string path = null) {
            var log = $"curTime: {DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss")}\nappTimestamp: {exeTimeStamp}\n0x{ex.HResult.ToString("x8")}({ex.HResult.ToString("d")}): {ex.Message}\n{ex.TargetSite}\n{ex.Source}";
            if (!string.IsNullOrEmpty(path)) {
                log += $"\n<{path}>";
            }

            // The current PathInfo path is added as well, so a report names the item being
            // handled.
            if (PathInfo.piCur != null && !string.IsNullOrEmpty(PathInfo.piCur.path)) {
                log += $"\n<{PathInfo.piCur.path}>";
            }

            //送られたpath/URLを記録する
            if (App.appSettings.Debug) {
                writeLog(log);
            }

            // These checks compare types with exact GetType equality, so a derived exception type
            // is not silenced by these returns.
            if (ex.GetType() == typeof(UriFormatException)) {
                return;
            }
            if (ex.GetType() == typeof(EntryPointNotFoundException)) {  //exifに関係するエラー
                return;
            }
            // Exceptions whose HResult is listed in the settings' error definitions are silenced.
            if (App.appSettings.listErrorDefs.Exists(e => e.HResult == ex.HResult)) {
                return;
            }
            if (ex.GetType() == typeof(ArgumentException)) {    //...it contains too many '.' characters.
                return;
            }
            // Load failures for the XmlSerializers companion assembly are ignored. FileName starts
            // with the assembly name, followed by comma-separated display-name parts.
            if (ex.GetType() == typeof(FileNotFoundException) && ((FileNotFoundException)ex).FileName.Split(',')[0] == "System.XmlSerializers") {
                return;
            }
            // In Debug mode the entry was already written above, so this keeps it from being
            // logged twice.
            if (!App.appSettings.Debug) {
                writeLog(log);
            }

            if (notifyIcon != null)
                notifyIcon.ShowBalloonTip(log, icon);
        }

        /// <summary>
        /// A shorter report for a failed launch or jump-list registration: the HResult, the message
        /// and the target in angle brackets. It is shown and logged with no filtering.
        /// </summary>
        public static void ShowExecExceptionBalloonTip(Exception ex, ToolTipIcon icon = ToolTipIcon.Error, string path = null) {
            var log = $"0x{ex.HResult.ToString("x8")}({ex.HResult.ToString("d")})\n{ex.Message}\n<{path}>";
            notifyIcon.ShowBalloonTip(log, icon);
            writeLog(log);
        }

        /// <summary>
        /// The window handle, captured once the window has loaded. The clipboard watcher needs it,
        /// and ReWatchClipboard reuses it.
        /// </summary>
        IntPtr handle = IntPtr.Zero;

        #region Notify Icon

        /// <summary>
        /// Disposes any earlier icon first, because the field is static and a second call would
        /// otherwise leave the old icon in the tray. The tooltip text comes from the assembly
        /// title.
        /// </summary>
        public void InitializeNotifyIcon() {
            if (App.appSettings.Debug) { writeLog(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "\t" + GetType().Name + "." + MethodBase.GetCurrentMethod().Name); }
            if (notifyIcon != null) {
                notifyIcon.Dispose();
            }

            notifyIcon = new NotifyIconWrapper();
            notifyIcon.notifyIcon.Text = ((AssemblyTitleAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyTitleAttribute))).Title;

            notifyIcon.notifyIcon.BalloonTipClicked += NotifyIcon_BalloonTipClicked;
            notifyIcon.notifyIcon.MouseClick += NotifyIcon_MouseClick;
        }
        #endregion

        #region buttons

        public void OnChangeLanguage() {
            buttonCb.ToolTip = "Set to Clipboard text".localized();
        }

        #region minimized handlers
        /// <summary>
        /// Hovering cancels any pending fade and raises opacity to 0.95. FadeTimer_Tick uses this
        /// distinct value to tell a hovered window from an idle one.
        /// </summary>
        public void Window_MouseEnter(object sender, EventArgs e) {
            stopFadeTimer();
            Opacity = 0.95;
            return;
        }

        /// <summary>
        /// Leaving the window restarts the 5-second countdown to fading.
        /// </summary>
        public void Window_MouseLeave(object sender, EventArgs e) {
            setFadeTimer();
            Opacity = 0.9;
            return;
        }

        /// <summary>
        /// Any running timer is stopped first, so only one fade timer exists at a time.
        /// </summary>
        private void setFadeTimer() {
            stopFadeTimer();
            Opacity = 0.9;
            timerFade = new DispatcherTimer();
            timerFade.Interval = TimeSpan.FromSeconds(5);
            timerFade.Start();
            timerFade.Tick += FadeTimer_Tick;
        }

        private void stopFadeTimer() {
            if (timerFade != null) {
                timerFade.Stop();
                timerFade = null;
            }
        }

        /// <summary>
        /// Ticks every 10 ms, and each tick lowers opacity by 0.01.
        /// </summary>
        private void fadeTimer() {
            stopFadeTimer();
            timerFade = new DispatcherTimer();
            timerFade.Interval = TimeSpan.FromSeconds(0.01);
            timerFade.Start();
            timerFade.Tick += FadeTimer_Fade;
        }

        /// <summary>
        /// After the 5-second wait, fading starts only if opacity is still exactly 0.9, meaning the
        /// pointer has not come back (hovering sets 0.95).
        /// </summary>
        private void FadeTimer_Tick(object sender, EventArgs e) {
            stopFadeTimer();
            if (Opacity == 0.9) {
                fadeTimer();
            }
        }

        /// <summary>
        /// Starting from 0.9, about 85 ticks bring opacity down to 0.05, at which point the window
        /// is minimized. showMinimized then resets opacity for the next show.
        /// </summary>
        private void FadeTimer_Fade(object sender, EventArgs e) {
            Opacity -= 0.01d;

            if (Opacity <= 0.05d) {
                stopFadeTimer();
                showMinimized();
            }
        }

        private DispatcherTimer timerFade = null;
        private DispatcherTimer timerTaskbarProgress = null;

        /// <summary>
        /// Shows a full, paused progress bar on the taskbar button as a cue for each clipboard
        /// event. The tick clears it after 0.2 s.
        /// </summary>
        private void setTaskbarProgressTimer() {
            TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Paused;   // Enum value
            TaskbarItemInfo.ProgressValue = 1;              // Value is between 0.0 and 1.0
            stopTaskbarProgressTimer();
            timerTaskbarProgress = new DispatcherTimer();
            timerTaskbarProgress.Interval = TimeSpan.FromSeconds(0.2);
            timerTaskbarProgress.Start();
            timerTaskbarProgress.Tick += TaskbarProgressTimer_Tick;
        }

        private void stopTaskbarProgressTimer() {
            if (timerTaskbarProgress != null) {
                timerTaskbarProgress.Stop();
                timerTaskbarProgress = null;
            }
        }

        private void TaskbarProgressTimer_Tick(object sender, EventArgs e) {
            stopTaskbarProgressTimer();
            TaskbarItemInfo.ProgressState = TaskbarItemProgressState.None;   // Enum value
        }

        #endregion

        #region window handlers
        private void Window_Closing(object sender, CancelEventArgs e) {
        }

        /// <summary>
        /// Closing the window ends the whole application through Dispose.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e) {
            Dispose();
        }
        #endregion
        #endregion
        #region dispose
        /// <summary>
        /// Releases the clipboard watcher and the tray icon, then shuts down the WPF application.
        /// Called from the Closed handler and from the session-ending handler.
        /// </summary>
        public void Dispose() {
            if (App.appSettings.Debug) { writeLog(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "\t" + GetType().Name + "." + MethodBase.GetCurrentMethod().Name); }
            if (clipboardWatcher != null) {
                clipboardWatcher.Dispose();
            }

            if (notifyIcon != null) {
                notifyIcon.Dispose();
            }

            if (Application.Current != null) {
                Application.Current.Shutdown();
            }
        }
        #endregion
        #endregion

        #region Event Handlers
        /// <summary>
        /// The clipboard watcher needs the window handle, which exists only once the window has
        /// loaded. showLauncher(true) only sizes the header. processClipboard then handles whatever
        /// is already on the clipboard at startup.
        /// </summary>
        private async void Window_Loaded(object sender, EventArgs args) {
            //clip board
            handle = new WindowInteropHelper(this).Handle;
            clipboardWatcher = new ClipboardWatcher(handle);
            clipboardWatcher.DrawClipboard += clipboardWatcher_DrawClipboard;

            await showLauncher(true);
            processClipboard();
        }

        private ClipboardWatcher clipboardWatcher;

        /// <summary>
        /// Replaces the watcher with a fresh one on the same handle and reattaches clipboard
        /// processing.
        /// </summary>
        private void ReWatchClipboard() {
            if (clipboardWatcher != null) {
                clipboardWatcher.Dispose();
            }
            clipboardWatcher = new ClipboardWatcher(handle);
            clipboardWatcher.DrawClipboard += clipboardWatcher_DrawClipboard;
        }
        private void NotifyIcon_BalloonTipClicked(object sender, EventArgs e) {
        }

        /// <summary>
        /// A left click toggles between shown and minimized, but only while the window's Visibility
        /// is Visible.
        /// </summary>
        private void NotifyIcon_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e) {
            if (e.Button.Equals(MouseButtons.Left) && isVisible()) {
                showToggle();

                return;
            }
        }

        /// <summary>
        /// On every state change the window is re-anchored to the bottom-right. When it is restored
        /// to Normal, the fade countdown starts.
        /// </summary>
        private void Window_StateChanged(object sender, EventArgs e) {
            moveToRightBottom();

            if (isShown()) {
                setFadeTimer();
            }

            showStatus();
        }
        #endregion

        #region other methods

        /// <summary>
        /// The last known bounds of the screen containing (0,0). It starts as an empty rectangle,
        /// so the first display-change event always counts as a change.
        /// </summary>
        System.Drawing.Rectangle currentScreenBound;

        /// <summary>
        /// Edges are inclusive, so a point on the shared edge of two side-by-side screens matches
        /// both, and the first screen in AllScreens wins.
        /// </summary>
        private bool DetectCollisionRectangle(System.Drawing.Point rectangle_point, System.Drawing.Size rectangle_size, System.Drawing.Point main_point) {
            if ((rectangle_point.X <= main_point.X) &&
                (rectangle_point.Y <= main_point.Y) &&
                (rectangle_point.X + rectangle_size.Width >= main_point.X) &&
                (rectangle_point.Y + rectangle_size.Height >= main_point.Y)) {
                return true;

            }
            return false;
        }

        /// <summary>
        /// Picks the screen under the mouse cursor, or the primary screen when only one exists, and
        /// puts the window's bottom-right corner at that screen's working-area corner. WorkingArea
        /// is in device pixels while Left and Top are in DIPs, so dividing by DPI/96 converts: a
        /// right edge of 1920 at 144 DPI gives 1920 / 1.5 = 1280, minus the window width.
        /// </summary>
        private void moveToRightBottom() {
            UpdateLayout();
            var point = System.Windows.Forms.Cursor.Position;
            var screen = Screen.PrimaryScreen;
            if (Screen.AllScreens.Count() > 1) {
                foreach (var scr in Screen.AllScreens) {
                    if (DetectCollisionRectangle(scr.Bounds.Location, scr.Bounds.Size, point)) {
                        screen = scr;
                        break;
                    }
                }
                Left = screen.WorkingArea.Right - Width;
                Top = screen.WorkingArea.Bottom - Height;
            }

            IntPtr mainWindowHandle = new WindowInteropHelper(Application.Current.MainWindow).Handle;
            using Graphics graph = Graphics.FromHwnd(mainWindowHandle);
            Left = (screen.WorkingArea.Right / (graph.DpiX / 96)) - Width;
            Top = (screen.WorkingArea.Bottom / (graph.DpiY / 96)) - Height;
        }

        private void showStatus() {
        }

        /// <summary>
        /// A maximized window does not count as shown; only the Normal state does.
        /// </summary>
        private bool isShown() {
            return WindowState == WindowState.Normal;
        }

        private bool isVisible() {
            return Visibility == Visibility.Visible;
        }

        /// <summary>
        /// Turning Topmost on and straight off again raises the window above others without leaving
        /// it pinned on top. The window is then repositioned and the fade countdown started.
        /// </summary>
        private void showNormal() {
            WindowState = WindowState.Normal;
            Opacity = 0.9;
            Topmost = true;
            Topmost = false;
            moveToRightBottom();
            setFadeTimer();
        }

        /// <summary>
        /// Opacity is reset so a later restore does not start from a partly faded value.
        /// </summary>
        private void showMinimized() {
            WindowState = WindowState.Minimized;
            Opacity = 0.9;
        }

        private void showToggle() {
            if (isShown()) {
                showMinimized();
                return;
            }
            showNormal();
        }

        /// <summary>
        /// Every clipboard change notification runs the full processing. The convertClipboard
        /// methods detach this handler around their own writes, so those writes are not processed
        /// again.
        /// </summary>
        private void clipboardWatcher_DrawClipboard(object sender, EventArgs e) {
            processClipboard();
        }
        /// <summary>
        /// Messenger entries feed the context menu of the clipboard buttons; each item converts a
        /// path in its own way.
        /// </summary>
        public static List<Messenger> _messengerList;
        private ContextMenu _messengerMenu;
        /// <summary>
        /// Browser entries feed the menu on items that PathInfo flags isXtp. The list is rebuilt
        /// every time the launcher is shown or refreshed.
        /// </summary>
        public static List<Browser> _browserList;
        private ContextMenu _browserMenu;
        /// <summary>
        /// パスリスト按分
        /// </summary>
        public void processClipboard() {
            setTaskbarProgressTimer();
            isText = Clipboard.ContainsText();
            isFileDropList = Clipboard.ContainsFileDropList();
            if (isText) {
                string cbTextTmp = string.Empty;
                try {
                    // A clipboard held open by another process raises COMException, and the text
                    // then stays empty.
                    cbTextTmp = Clipboard.GetText();
                }
                catch (System.Runtime.InteropServices.COMException) {
                }

                // The cap passed is MaxObtainLength only when it exceeds 4096, otherwise 65536.
                // For example, a setting of 1000 yields 65536, while a setting of 10000 yields
                // 10000.
                cbTextTmp = cbTextTmp.SubstringBeforeIndex(App.appSettings.MaxObtainLength > 4096 ? App.appSettings.MaxObtainLength : 65536);

                var m = new DateTime() - cbTime;
                var ticks = m.Ticks;
                var same = cbText.Equals(cbTextTmp);
                Console.WriteLine($"cbText(length={cbTextTmp.Length},same={same}:{cbTextTmp.Split('\r')[0]})");

                Console.WriteLine("ticks: " + ticks);
                // Because ticks is always zero, this returns whenever the text equals the last
                // text taken, so copying the same text again does nothing further.
                if (same && ticks == 0) {
                    return;
                }

                cbText = cbTextTmp;
                cbTime = new DateTime();
            }

            Console.WriteLine("processClipboard");

            // The debug log keeps long text readable: anything over 1024 characters is cut to its
            // first and last 512 characters with "..." between them.
            if (App.appSettings.Debug) {
                string text = cbText;
                if (text.Length > 1024) {
                    text = text.Substring(0, 512) + "..." + text.Substring(text.Length - 512, 512);
                }

                var fileDropText = string.Empty;
                if (isFileDropList) {
                    foreach (var f in Clipboard.GetFileDropList()) {
                        fileDropText += f + ";";
                    }
                    fileDropText = fileDropText.TrimEnd(';');
                    if (fileDropText.Length > 1024) {
                        fileDropText = fileDropText.Substring(0, 512) + "..." + fileDropText.Substring(fileDropText.Length - 512, 512);
                    }
                }
                writeLog(String.Format("curTime: {0}\tprocessClipboard: Text:{1},{2},  FileDropList={3},{4}", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"), isText, text, isFileDropList, fileDropText));
            }

            // The window stays minimized until processPathList decides whether there is anything
            // to show.
            moveToRightBottom();
            showMinimized();

            cvText = string.Empty;
            if (isText) {
                var lstStrPath = new StringCollection();

                // convertClipboard(Messenger) repeats these three replacements identically and
                // relies on getting the same cleaned text, so the stored match indexes still point
                // at the right places.
                cvText = PathInfo.reMailQuotationMark.Replace(cbText, "${pre}${post}");
                cvText = PathInfo.reMailAdr.Replace(cvText, string.Empty);

                cvText = PathInfo.reLineFeed.Replace(cvText, string.Empty);

                // Kept in the static field so that convertClipboard can later replace each match
                // by its index.
                PathInfo.mPathUrl = PathInfo.rePathUrl.Matches(cvText);

                if (PathInfo.mPathUrl.Count > 0) {
                    foreach (Match mu in PathInfo.mPathUrl) {
                        // Surrounding double quotes are removed from each match before it is
                        // treated as a path.
                        lstStrPath.Add(mu.Value.Trim('\"'));
                    }

                    processPathList(lstStrPath);
                    if (App.appSettings.AutoArrange) {
                        // Null selects the convertClipboard(Messenger) overload, which rewrites
                        // the whole clipboard text with converted paths and no messenger.
                        convertClipboard(null);
                    }
                }
            }
            else if (isFileDropList) {
                try {
                    processPathList(Clipboard.GetFileDropList());
                    // cbText is cleared so a file-list conversion starts from empty text, and so
                    // the next text copy is not treated as a repeat of older text.
                    cbText = string.Empty;
                }
                catch (System.Runtime.InteropServices.COMException) {
                    return;
                }
            }
        }

        /// <summary>
        /// Being async void, callers do not wait for showLauncher to finish. If PathInfo finds at
        /// least one entry, the taskbar bar is shown full and normal and the launcher is built;
        /// otherwise the window stays minimized.
        /// </summary>
        public async void processPathList(StringCollection list) {
            PathInfo.processPathList(list);

            if (PathInfo.hasEntry()) {
                TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Normal;   // Enum value
                TaskbarItemInfo.ProgressValue = 1;              // Value is between 0.0 and 1.0

                await showLauncher();
            }
            else {
                showMinimized();
            }
            showStatus();
        }

        /// <summary>
        /// Sets how many text lines an item caption may use: 2 at size 32, 3 at size 48 and 1
        /// otherwise. The value is passed to Ellipsis.Compact.
        /// </summary>
        private static int getButtonLines() {
            int buttonLines = 1;
            switch (App.appSettings.LaunchSize) {
                case 32:
                    buttonLines = 2;
                    break;
                case 48:
                    buttonLines = 3;
                    break;
            }
            return buttonLines;
        }

        /// <summary>
        /// The order of this list sets the menu order. Each entry supplies its own conversion from
        /// a PathInfo to text.
        /// </summary>
        public static void CreateLocalMessengerList() {
            _messengerList = new List<Messenger>();
            _messengerList.Add(new Messenger("Outlook", pi => pi.getCopyPath(2, pi.isUncFile ? 2 : PathInfo.SharePoint, true)));
            // After the copy path is built, spaces become %20 and the full-width space is replaced
            // by the literal shown.
            _messengerList.Add(new Messenger("Microsoft Teams", pi => pi.getCopyPath(0, 2, true).Replace(" ", "%20").Replace("　", "％E3％80％80")));
        }

        /// <summary>
        /// One menu is shared by all clipboard buttons, and each item carries its Messenger in
        /// DataContext for processPath to read. Hovering the menu counts as hovering the window, so
        /// the window does not fade while the menu is open.
        /// </summary>
        private void CreateLocalMessagingAppContextMenu() {
            _messengerMenu = new ContextMenu();
            foreach (var bm in _messengerList) {
                var item = new MenuItem();
                item.Header = bm.Name;
                item.Click += apMenu_Click;
                item.Icon = bm.IconImage;
                item.DataContext = bm;

                _messengerMenu.Items.Add(item);
            }
            _messengerMenu.MouseEnter += Window_MouseEnter;
            _messengerMenu.MouseLeave += Window_MouseLeave;
            _messengerMenu.Background = PathInfo.brushApMenu;
        }

        /// <summary>
        /// Rebuilds the installed-browser list from the StartMenuInternet registry keys: current
        /// user first, then local machine, using the WOW6432Node view when it exists. Each subkey
        /// gives one entry, with its default value as the name and shell\open\command giving the
        /// executable. Any exception stops the scan but keeps the entries already gathered. The
        /// list is assigned first, so it is non-null after the call.
        /// </summary>
        public static void CreateLocalBrowsersList() {
            try {
                _browserList = new List<Browser>();
                foreach (var hive in new[] { Registry.CurrentUser, Registry.LocalMachine }) {
                    var clients = hive.OpenSubKey(@"SOFTWARE\WOW6432Node\Clients\StartMenuInternet");
                    if (clients == null) {
                        clients = hive.OpenSubKey(@"SOFTWARE\Clients\StartMenuInternet");
                    }
                    if (clients == null) {
                        continue;
                    }
                    foreach (var client in clients.GetSubKeyNames()) {
                        var bm = new Browser();

                        using var subkey = clients.OpenSubKey(client);
                        bm.Name = (string)subkey.GetValue(null);
                        using var subkey2 = subkey.OpenSubKey(@"shell\open\command");
                        // The registered command is stored quoted, so the quotes are trimmed and
                        // any arguments after the closing one are dropped to get a usable file path.
                        bm.Path = subkey2.GetValue(null).ToString().Trim('"').SubstringBefore('"');
                        if (bm.Path != null) {
                            bm.Version = FileVersionInfo.GetVersionInfo(bm.Path).FileVersion;
                            bm.IconImage = new Image();
                            bm.IconImage.Source = PathInfo.GetFileIconFromFile(bm.Path);
                        }
                        else {
                            bm.Version = "unknown";
                        }
                        _browserList.Add(bm);
                    }
                    clients.Close();
                }
            }
            catch {
                return;
            }
        }
        /// <summary>
        /// Needs _browserList to be built first. The menu is recreated on every showLauncher and
        /// updateButtonsAsync, so buttons built afterwards pick up the fresh menu.
        /// </summary>
        private void CreateLocalBrowsersContextMenu() {
            _browserMenu = new ContextMenu();
            foreach (var bm in _browserList) {
                var item = new MenuItem();
                item.Header = bm.Name;
                item.Click += brMenu_Click;
                item.Icon = bm.IconImage;
                item.DataContext = bm;

                _browserMenu.Items.Add(item);
            }
            _browserMenu.MouseEnter += Window_MouseEnter;
            _browserMenu.MouseLeave += Window_MouseLeave;
            _browserMenu.Background = PathInfo.brushBrMenu;
        }

        /// <summary>
        /// Main buttons use LaunchSize. Side buttons use a smaller icon: 16→12, 20→14, 24→16,
        /// 32→18, 48→20, and 16 for any other size.
        /// </summary>
        private double getImgWidth(bool isSubButton = false) {
            if (!isSubButton) {
                return App.appSettings.LaunchSize;
            }
            else {
                switch (App.appSettings.LaunchSize) {
                    case 16: return 12;
                    case 20: return 14;
                    case 24: return 16;
                    case 32: return 18;
                    case 48: return 20;
                    default: return 16;
                }
            }
        }

        /// <summary>
        /// Adds a quarter of the icon width plus 4 for padding: a 16-pixel icon gives a 24-wide
        /// button, and an 18-pixel icon gives 26.5.
        /// </summary>
        private double getBtnWidth(double imgWidth) {
            return (imgWidth * 1.25) + 4;
        }
        /// <summary>
        /// A target for converted clipboard text. Function builds the text from a PathInfo, while
        /// Path, Version and the icon come from a Start Menu shortcut named after the messenger.
        /// </summary>
        public class Messenger {
            public string Name { get; set; }
            public string Path { get; set; }
            public string Version { get; set; }
            public Func<PathInfo, string> Function;
            public string convPath() {
                return null;
            }
            public Image IconImage { get; set; }

            public string Replace(PathInfo pi) {
                return Function(pi);
            }

            public Messenger(string name, Func<PathInfo, string> func) {
                Name = name;
                Function = func;

                try {
                    // The current user's Start Menu is tried first, then the all-users one. If
                    // neither shortcut exists, Path stays null and Version becomes "unknown".
                    string shortcutPath = Environment.ExpandEnvironmentVariables(@"%APPDATA%\Microsoft\Windows\Start Menu\Programs\") + name + ".lnk";
                    if (File.Exists(shortcutPath)) {
                        Path = PathInfo._GetTargetPath(shortcutPath);
                    }
                    else {
                        shortcutPath = Environment.ExpandEnvironmentVariables(@"%ALLUSERSPROFILE%\Microsoft\Windows\Start Menu\Programs\") + name + ".lnk";
                        if (File.Exists(shortcutPath)) {
                            Path = PathInfo._GetTargetPath(shortcutPath);
                        }
                    }
                    if (Path != null) {
                        Version = FileVersionInfo.GetVersionInfo(Path).FileVersion;

                        IconImage = new Image();
                        IconImage.Source = PathInfo.GetFileIconFromFile(Path);
                    }
                    else {
                        Version = "unknown";
                    }

                }

                catch (Exception e) {

                    // Lookup failures are logged and the messenger is kept, possibly without a
                    // path or icon.
                    writeLog(e.ToString());
                }
            }
        }

        public class Browser {
            public string Name { get; set; }
            public string Path { get; set; }
            public string Version { get; set; }
            public Image IconImage { get; set; }
        }

        /// <summary>
        /// Stored as a button's DataContext. pii holds the PathInfo with the chosen FileFolder and
        /// SharePoint modes, and clipboard routes a click to conversion instead of launching.
        /// </summary>
        public class LaunchInfo {
            public PathInfo.PathInfoInfo pii;
            public bool clipboard;
            public LaunchInfo(PathInfo pi, int FileFolder, int SharePoint, bool spOtherButton, bool clipboard = false) {
                pii = new PathInfo.PathInfoInfo(ref pi, FileFolder, SharePoint, spOtherButton);
                this.clipboard = clipboard;
            }

        }
        /// <summary>
        /// Builds the main caption button of a row: an icon, then the caption text, in a horizontal
        /// panel sized to the row width. createStackPanel later narrows it by the width of the side
        /// buttons and relies on the caption being the panel's second child.
        /// </summary>
        public Button newImageTextButton(PathInfo pi) {
            int FileFolder = 2;
            int SharePoint = App.appSettings.SharePoint;
            bool spOtherButton = false;

            var li = new LaunchInfo(pi, FileFolder, SharePoint, spOtherButton);

            var btn = new Button();
            var spi = new StackPanel();

            //キャプションを備えたボタン
            TextBlock textBlock = new TextBlock();
            object icon = getIconImage(ref li, FileFolder, SharePoint, spOtherButton);
            double imgWidth = getImgWidth(spOtherButton);

            textBlock.HorizontalAlignment = HorizontalAlignment.Stretch;
            // Captions wrap only for sizes above 24, which matches getButtonLines.
            textBlock.TextWrapping = App.appSettings.LaunchSize > 24 ? TextWrapping.Wrap : TextWrapping.NoWrap;
            textBlock.TextAlignment = TextAlignment.Left;

            textBlock.HorizontalAlignment = btn.HorizontalAlignment = HorizontalAlignment.Stretch;
            spi.HorizontalAlignment = HorizontalAlignment.Left;
            btn.VerticalAlignment = VerticalAlignment.Stretch;
            spi.VerticalAlignment = textBlock.VerticalAlignment = VerticalAlignment.Center;

            btn.Cursor = Cursors.Hand;
            btn.Click += Button_Click;
            btn.Content = spi;
            btn.DataContext = li;

            btn.Margin = textBlock.Margin = spi.Margin = new Thickness(0);
            textBlock.Margin = new Thickness(2, 0, 2, 0);

            spi.Orientation = System.Windows.Controls.Orientation.Horizontal;

            // Worked example: with spPath 400 wide, a file item with a 24-pixel icon on NT 6.2 or
            // later leaves room for the leading folder button, giving 400 - (24 + 4) = 372. Items
            // that are not files take the full width.
            btn.Width = btn.MaxWidth = spPath.ActualWidth - (pi.isFile ? imgWidth + ((getNtVer() >= 6.2) ? 4 : 6) : 0);
            // With 2-pixel side margins this is btn.Width - (imgWidth + 7 - 2), so 372 - 29 = 343.
            textBlock.Width = btn.Width - (imgWidth + ((textBlock.Margin.Left + textBlock.Margin.Right) * 1.75) - 2);

            spi.Children.Add((UIElement)icon);
            spi.Children.Add(textBlock);

            btn.Background = li.pii.brush;
            // Captions of missing items are dimmed to half opacity.
            textBlock.Opacity = li.pii.parent.isExists ? 1f : 0.5d;

            // Only isXtp items get the browser menu, which lets them be opened in a listed
            // browser.
            if (pi.isXtp) {
                btn.ContextMenu = _browserMenu;
            }

            return btn;
        }

        /// <summary>
        /// Builds a square, icon-only button for a side action. FileFolder and SharePoint choose
        /// what its launch opens, and the tooltip shows the resulting path.
        /// </summary>
        public Button newImageButton(PathInfo pi, int FileFolder, int SharePoint, bool spOtherButton = false) {
            var li = new LaunchInfo(pi, FileFolder, SharePoint, spOtherButton);

            var btn = new Button();
            btn.Width = getBtnWidth(getImgWidth(spOtherButton));
            btn.HorizontalAlignment = HorizontalAlignment.Stretch;
            btn.VerticalAlignment = VerticalAlignment.Stretch;
            btn.Cursor = Cursors.Hand;
            btn.Click += Button_Click;
            btn.DataContext = li;

            btn.Background = li.pii.brush;
            btn.Content = getIconImage(ref li, FileFolder, SharePoint, spOtherButton);
            btn.ToolTip = li.pii.execPath;
            if (pi.isXtp) {
                btn.ContextMenu = _browserMenu;
            }
            return btn;
        }

        /// <summary>
        /// Returns an Image, or for shortcuts a Grid that overlays the shortcut arrow on the
        /// bottom-left of the item icon. At LaunchSize 32 the overlay is 16 wide, both heights are
        /// 36 and the margins are 4. Integer division makes LaunchSize 20 give a margin of 2.
        /// </summary>
        private Object getIconImage(ref LaunchInfo li, int FileFolder, int SharePoint, bool spOtherButton) {
            var icon = new Image();
            icon.Width = icon.Height = getImgWidth(spOtherButton);
            icon.Source = li.pii.ico;
            // The icon is dimmed when the item does not exist.
            icon.Opacity = li.pii.isExists ? 1f : 0.5d;

            if (li.pii.parent.isShortcut) {
                var sl = new Image();
                sl.Width = App.appSettings.LaunchSize / 2;
                sl.Source = PathInfo.icoLK;
                sl.HorizontalAlignment = HorizontalAlignment.Left;
                sl.VerticalAlignment = VerticalAlignment.Bottom;
                icon.Height = sl.Height = App.appSettings.LaunchSize + 4;
                icon.VerticalAlignment = VerticalAlignment.Top;
                var mm = App.appSettings.LaunchSize / 8;
                sl.Margin = new Thickness(0, mm, 0, mm);
                icon.Margin = new Thickness(0, mm, 0, mm);

                var g = new Grid() { Height = icon.Height };
                g.Children.Add(icon);
                sl.Opacity = 0.9;
                g.Children.Add(sl);

                return g;
            }
            else {
                return icon;
            }
        }

        /// <summary>
        /// Passes LinkDescription as the FileFolder mode and sets the clipboard flag, so a click
        /// copies this item's converted path instead of launching it. The background and icon show
        /// whether the item exists, and the messenger menu offers other conversions.
        /// </summary>
        public Button newClipboardButton(PathInfo pi) {
            var li = new LaunchInfo(pi, App.appSettings.LinkDescription, App.appSettings.SharePoint, false, true);

            var btn = new Button();
            var icon = new Image();

            icon.Width = icon.Height = getImgWidth(true);
            btn.Width = getBtnWidth(icon.Width);
            btn.HorizontalAlignment = HorizontalAlignment.Stretch;
            btn.VerticalAlignment = VerticalAlignment.Stretch;
            btn.Cursor = Cursors.Hand;
            btn.Click += Button_Click;
            btn.Content = icon;
            btn.DataContext = li;

            btn.Background = li.pii.parent.isExists ? PathInfo.brushCb : PathInfo.brushCb_;
            icon.Source = PathInfo.icoCb;
            btn.ToolTip = pi.getCopyPath(1, App.appSettings.SharePoint, false);

            icon.Opacity = li.pii.parent.isExists ? 1f : 0.5d;

            btn.ContextMenu = _messengerMenu;

            return btn;
        }

        /// <summary>
        /// Launches the item, either directly through the shell or, when a browser is chosen, as an
        /// argument to that browser's executable. It then records the launch as a recent jump-list
        /// task that restarts this program with /path=.
        /// </summary>
        public void execPath(LaunchInfo li, Browser browser) {
            var FileFolder = li.pii.FileFolder;
            var SharePoint = li.pii.SharePoint;

            PathInfo pi = li.pii.parent;

            PathInfo.piCur = pi;
            // With a browser, the path is recomputed with SharePoint mode 2 rather than the
            // button's own mode.
            var path = browser == null ? li.pii.execPath : pi.getExecPath(FileFolder, 2, false);
            var target = path;

            try {
                if (pi.isXtp) path = path.Replace("\"", "%22");												//safari hack
                var psi = new ProcessStartInfo();
                // The path is quoted so that spaces do not split it.
                psi.FileName = "\"" + path + "\"";

                target = psi.FileName;
                if (browser != null) {					//Chrome and Firefox
                    psi.Arguments = psi.FileName;
                    psi.FileName = "\"" + browser.Path + "\"";
                    target = psi.FileName + " " + psi.Arguments;
                }
                // A failure to start is reported, and registration in the jump list still follows.
                Process.Start(psi.FileName, psi.Arguments);
            }
            catch (System.ComponentModel.Win32Exception ex) {
                ShowExecExceptionBalloonTip(ex, ToolTipIcon.Error, target);
            }

            //Register JumpList
            if (browser != null) {
                // In the jump list, a browser launch is recorded as the quoted browser name
                // followed by the quoted path.
                target = $"\"{browser.Name}\" \"{path}\"";
            }

            // Jump lists need NT 6.1 or later. Targets longer than 150 characters are reported
            // instead of registered.
            if (getNtVer() >= 6.1) {
                if (target.Length > 150) {
                    ShowExecExceptionBalloonTip(new Exception("Path/URL is too long to register to JumpList".localized()), ToolTipIcon.Info, path);
                    return;
                }

                var picon = li.pii.iconLocation;

                // Titles are shortened from the start with path-style ellipsis to 150 units, or
                // 145 before NT 6.2. isXtp items keep the full path.
                var title = pi.isXtp ? path : AutoEllipsis.Ellipsis.Compact(path, pi.isSharePoint, (getNtVer() >= 6.2) ? 150 : 145, 1, SystemFonts.MenuFont, SystemFonts.DefaultFont.SizeInPoints, AutoEllipsis.EllipsisFormat.Start | AutoEllipsis.EllipsisFormat.Path);

                // The icon comes from the item's iconLocation pair of file and index, or from the
                // browser executable at index 0.
                JumpList.AddToRecentCategory(new JumpTask() {
                    ApplicationPath = Assembly.GetEntryAssembly().Location,
                    Arguments = "/path=" + target,
                    Description = browser == null ? path : $"{browser.Name}\n{path}",
                    IconResourcePath = browser == null ? picon[0] : browser.Path,
                    IconResourceIndex = browser == null ? Convert.ToInt32(picon[1]) : 0,
                    Title = title
                });
            }
        }

        /// <summary>
        /// Routes a click. A menu item takes its Messenger or Browser from its own DataContext, and
        /// the LaunchInfo from its parent context menu's DataContext, which WPF takes from the
        /// element the menu was opened on. A button carries its LaunchInfo directly. Items that are
        /// not clipboard buttons are launched; everything else, including a missing LaunchInfo,
        /// goes to convertClipboard.
        /// </summary>
        public void processPath(object sender, bool isMessengerMenu = false) {
            LaunchInfo li = null; Browser browser = null; Messenger messenger = null;
            if (sender.GetType().Equals(typeof(MenuItem))) {
                if (isMessengerMenu) {
                    messenger = (Messenger)((Control)sender).DataContext;
                }
                else {
                    browser = (Browser)((Control)sender).DataContext;
                }
                li = (LaunchInfo)((Control)((MenuItem)sender).Parent).DataContext;
            }
            else if (sender.GetType().Equals(typeof(Button))) {
                li = (LaunchInfo)((Control)sender).DataContext;
            }

            if (li != null && !li.clipboard) {
                execPath(li, browser);
                return;
            }
            convertClipboard(li, messenger);
        }

        /// <summary>
        /// The exact type checks mean only plain Button and MenuItem senders are handled.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e) {
            if (sender.GetType().Equals(typeof(Button))) {
                processPath(sender);
            }
        }

        private void brMenu_Click(object sender, RoutedEventArgs e) {
            if (sender.GetType().Equals(typeof(MenuItem))) {
                processPath(sender);
            }
        }
        private void apMenu_Click(object sender, RoutedEventArgs e) {
            if (sender.GetType().Equals(typeof(MenuItem))) {
                processPath(sender, true);
            }
        }
        /// <summary>
        /// 表示窗口
        /// </summary>
        public async Task showLauncher(bool isStartup = false) {
            buttonCb.IsEnabled = (PathInfo.listPathInfo != null);

            if (!isStartup && PathInfo.listPathInfo == null) return;

            showMinimized();    //右往左忙しい視界が狭くなるので、いったん隠す
            spPath.Children.Clear();

            Height = 0;
            double size = 0;
            // Sizes 16 to 24 use the 32-pixel header images, and sizes 32 and 48 use the 48-pixel
            // ones. Any other value leaves size at 0.
            switch (App.appSettings.LaunchSize) {
                case 16:
                case 20:
                case 24:
                    imApp48.Visibility = imCb48.Visibility = System.Windows.Visibility.Hidden;
                    imApp32.Visibility = imCb32.Visibility = System.Windows.Visibility.Visible;
                    imCb48.Width = 0;
                    imCb32.Width = 32;
                    lbApp.FontSize = 12;
                    size = 32;
                    break;
                case 32:
                case 48:
                    imApp48.Visibility = imCb48.Visibility = System.Windows.Visibility.Visible;
                    imApp32.Visibility = imCb32.Visibility = System.Windows.Visibility.Hidden;
                    imCb32.Width = 0;
                    imCb48.Width = 48;
                    lbApp.FontSize = 14;
                    size = 48;
                    break;
            }
            imApp32.Width = imApp32.Height = size;

            buttonCb.Width = buttonCb.Height = size;
            // The header grows with the image: at size 48 the label is 330 - 16 = 314 wide and the
            // header row is 28 + 16 = 44 high.
            lbApp.Width = 330 - (size - 32);
            header.Height = new GridLength(28 + (size - 32));
            // The header clipboard button is hidden when AutoArrange already converts text. File
            // lists still show it, because AutoArrange handles only text.
            buttonCb.Visibility = (!App.appSettings.AutoArrange || isFileDropList) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;

            if (isStartup) {
                return;
            }
            // The browser menu must exist before rows are built, because newImageButton attaches
            // _browserMenu.
            CreateLocalBrowsersList();
            CreateLocalBrowsersContextMenu();

            sps.Clear();
            foreach (PathInfo pi in PathInfo.listPathInfo.Values) {
                // piCur names the item being handled, so exception reports include its path.
                PathInfo.piCur = pi;

                StackPanel sp = new StackPanel();
                sps.Add(new KeyValuePair<PathInfo, StackPanel>(pi, sp));

                sp.Margin = new Thickness(0);
                sp.Orientation = System.Windows.Controls.Orientation.Horizontal;
                sp.HorizontalAlignment = HorizontalAlignment.Stretch;

                createStackPanel(ref sp, pi);

                spPath.Children.Add(sp);
            }
            UpdateLayout();
            spPath.UpdateLayout();
            // The window shows itself only when Launch is set; otherwise it stays minimized.
            if (App.appSettings.Launch) {
                showNormal();
            }
            // Existence checks run after the rows are visible, and the rows are then rebuilt.
            await updateButtonsAsync();
        }

        /// <summary>
        /// Refreshes rows one after another. Each PathInfo's existence check runs on the thread
        /// pool, bounded by timeout milliseconds, and its row is then rebuilt on the UI thread. A
        /// List changed during enumeration throws InvalidOperationException, as happens if
        /// showLauncher clears sps during one of these awaits; that case is reported instead of
        /// thrown.
        /// </summary>
        public async Task updateButtonsAsync(int timeout = 500) {
            try {
                CreateLocalBrowsersList();
                CreateLocalBrowsersContextMenu();

                foreach (var v in sps) {
                    var pi = v.Key;
                    var sp = v.Value;

                    await Task.Run(() => {
                        pi.isExistsTimeout(timeout);
                    });

                    createStackPanel(ref sp, pi);
                }
            }
            catch (InvalidOperationException ex) {
                ShowExceptionBalloonTip(ex);
            }
        }

        /// <summary>
        /// Fills one row. With TargetButtonBoth, a shortcut whose target is known shows the target
        /// in the main button and keeps the shortcut in target for its own side buttons. Files get
        /// a leading square folder button, SharePoint items may get extra buttons, and a clipboard
        /// button may end the row. Each side button's width is subtracted from the main button and
        /// its caption, so the row keeps its overall width.
        /// </summary>
        private void createStackPanel(ref StackPanel sp, PathInfo pi) {
            sp.Children.Clear();
            PathInfo target = pi;
            if (pi.isShortcut && pi.piTarget != null && App.appSettings.TargetButtonBoth) {
                target = pi;
                pi = pi.piTarget;
            }

            //メインボタン
            var btn = newImageTextButton(pi);
            double widthChange = 0;

            // Shortcuts and files take this branch. Folders and URLs take the else branch, which
            // adds at most one SharePoint side button.
            if (target.isShortcut || pi.isFile) {
                if (pi.isFile) {
                    //リンク元を開くボタン
                    var fileFolder = newImageButton(pi, 1, App.appSettings.SharePoint);
                    // The button is made square by copying its height into its width.
                    fileFolder.Width = fileFolder.Height;
                    sp.Children.Add(fileFolder);
                }
                //メインボタン
                sp.Children.Add(btn);

                if (target.isShortcut && App.appSettings.TargetButtonBoth) {
                    //リンク先を開くボタン
                    var targetFile0 = newImageButton(target, 2, 1, true);
                    var targetFile1 = newImageButton(target, 1, 1, true);
                    widthChange -= (targetFile0.Width + targetFile1.Width);
                    sp.Children.Add(targetFile0);
                    sp.Children.Add(targetFile1);
                }
                else if (pi.isSharePoint && App.appSettings.SharePointButtonBoth) {
                    //SharePoint??形式のパスを開くボタン
                    var spFile0 = newImageButton(pi, 2, App.appSettings.SharePoint, true);
                    var spFile1 = newImageButton(pi, 1, App.appSettings.SharePoint, true);
                    widthChange -= (spFile0.Width + spFile1.Width);

                    sp.Children.Add(spFile0);
                    sp.Children.Add(spFile1);
                }
            }
            else {
                //メインボタン
                sp.Children.Add(btn);

                if (pi.isSharePoint && App.appSettings.SharePointButtonBoth) {
                    //SharePoint??形式のパスを開くボタン
                    var spFile0 = newImageButton(pi, 2, App.appSettings.SharePoint, true);
                    widthChange -= (spFile0.Width);
                    sp.Children.Add(spFile0);
                }
            }

            //クリップボードに変換するボタン
            if (App.appSettings.DisplayClipboardButtonPerItem) {
                // The clipboard button converts the shortcut itself, not the target swapped in
                // above.
                var cb = newClipboardButton(target);
                widthChange -= (cb.Width);
                sp.Children.Add(cb);
            }

            // Relies on newImageTextButton putting the caption second in its panel.
            var textBlock = (TextBlock)((StackPanel)btn.Content).Children[1];
            // The first typeface of the window's font family is used to measure the caption.
            Typeface typeface = FontFamily.GetTypefaces().First();
            double emSize = btn.FontSize;
            var displayPath = pi.getExecPath(2, App.appSettings.SharePoint, false);

            btn.Width += widthChange;
            textBlock.Width = textBlock.Width + widthChange;

            // Worked example at LaunchSize 24: a 343-wide caption loses two 24-wide side buttons
            // and a 24-wide clipboard button, 72 in all, leaving 271. The text is then fitted into
            // 267 across getButtonLines() lines, cut from the start with path-style ellipsis.
            double width = textBlock.Width - 4;
            var predictedText = AutoEllipsis.Ellipsis.Compact(displayPath, pi.isSharePoint, width, getButtonLines(), typeface, emSize, AutoEllipsis.EllipsisFormat.Start | AutoEllipsis.EllipsisFormat.Path);
            textBlock.Text = predictedText;

            // Debug tooltips append the fitted text with line breaks shown as ★, so the wrapping
            // can be checked.
            btn.ToolTip = displayPath + (App.appSettings.Debug ? "\n=>" + predictedText.Replace("\n", "★") : string.Empty);
        }

        /// <summary>
        /// Converts a single item, through the chosen messenger's function or else as its copy path
        /// in the button's own modes. The change handler is detached around SetText so this write
        /// is not taken as new clipboard content. A COMException leaves the clipboard unchanged.
        /// </summary>
        private void convertClipboard(LaunchInfo li, Messenger messenger) {
            // Without a LaunchInfo, the whole clipboard text is converted instead.
            if (li == null) {
                convertClipboard(messenger);
                return;
            }

            var FileFolder = li.pii.FileFolder;
            var SharePoint = li.pii.SharePoint;
            PathInfo pi = li.pii.parent;

            PathInfo.piCur = pi;
            cvText = messenger != null ? messenger.Replace(pi) : pi.getCopyPath(FileFolder, SharePoint, false);
            clipboardWatcher.DrawClipboard -= clipboardWatcher_DrawClipboard;
            try {
                Clipboard.SetText(cvText);
            }
            catch (System.Runtime.InteropServices.COMException) {
            }

            clipboardWatcher.DrawClipboard += clipboardWatcher_DrawClipboard;
        }
        /// <summary>
        /// Rewrites the whole clipboard. For text, each path or URL match is replaced in place by
        /// its converted form. For a file list, there is one converted line per PathInfo, each
        /// ending in CRLF. Nothing happens when there are no entries.
        /// </summary>
        private void convertClipboard(Messenger messenger) {
            if (PathInfo.hasEntry()) {
                cvText = cbText;
                if (isText) {
                    cvText = PathInfo.reMailQuotationMark.Replace(cbText, "${pre}${post}");
                    cvText = PathInfo.reMailAdr.Replace(cvText, string.Empty);
                    // The same text that the matches were taken from, so each key is found.
                    cvText = PathInfo.reLineFeed.Replace(cvText, string.Empty);

                    // Walks the matches from last to first, so splicing in a replacement of a
                    // different length never shifts the start index of a match still to be
                    // handled. cpPathInfo is read by the same index as mPathUrl.
                    for (var i = 0; i < PathInfo.mPathUrl.Count; i++) {
                        Match mp = PathInfo.mPathUrl[PathInfo.mPathUrl.Count - i - 1];
                        string key = PathInfo.cpPathInfo[PathInfo.mPathUrl.Count - i - 1].Key;
                        PathInfo pi = PathInfo.cpPathInfo[PathInfo.mPathUrl.Count - i - 1].Value;
                        // Only entries that PathInfo resolved successfully are replaced; the
                        // others keep their original text.
                        if (pi != null && pi.succeed) {
                            PathInfo.piCur = pi;
                            // A match whose exec path equals the copy path of the match just
                            // before it is left as it is, so that pair yields only one converted
                            // path.
                            if (i < PathInfo.mPathUrl.Count - 1) {
                                var pix = PathInfo.cpPathInfo[PathInfo.mPathUrl.Count - i - 2].Value;
                                if (pi.getExecPath(2, 1, false) == pix.getCopyPath(2, 1, false)) {
                                    continue;
                                }
                            }

                            var path = messenger != null ? messenger.Replace(pi) : pi.getCopyPath(App.appSettings.LinkDescription, App.appSettings.SharePoint, false);

                            var cbLength = cvText.Length;
                            // Searching from the match index finds this occurrence of the key
                            // rather than an earlier identical one, and only that span is spliced.
                            var found = cvText.IndexOf(key, mp.Index);
                            var former = cvText.Substring(0, found);
                            var found2 = cvText.Substring(found, key.Length);
                            var latter = cvText.Substring(found + key.Length);

                            var convFound = found2.Replace(key, path);
                            cvText = former + convFound + latter;
                        }
                    }
                }
                else if (isFileDropList) {
                    // cbText was emptied when the file list was processed, so these lines are
                    // appended to empty text.
                    foreach (PathInfo pi in PathInfo.listPathInfo.Values) {
                        PathInfo.piCur = pi;
                        cvText += (messenger != null ? messenger.Replace(pi) : pi.getCopyPath(App.appSettings.LinkDescription, App.appSettings.SharePoint, false)) + "\r\n";
                    }
                }

                clipboardWatcher.DrawClipboard -= clipboardWatcher_DrawClipboard;
                try {
                    Clipboard.SetText(cvText);
                }
                catch (System.Runtime.InteropServices.COMException) {
                }
                clipboardWatcher.DrawClipboard += clipboardWatcher_DrawClipboard;
            }
        }
        #region clipboard button and jump list
        /// <summary>
        /// A MenuItem sender supplies its Messenger. A plain click converts with the default copy
        /// paths.
        /// </summary>
        private void cbButton_Click(object sender, RoutedEventArgs e) {
            Messenger messenger = null;
            //オプションなしで
            if (sender.GetType().Equals(typeof(MenuItem))) {
                messenger = (Messenger)((Control)sender).DataContext;
            }
            //オプションなしで
            convertClipboard(messenger);
        }

        /// <summary>
        /// COM binding for the shell's application-destinations interface. Methods are declared in
        /// vtable order, and only the first three are needed here.
        /// </summary>
        [ComImport, Guid("12337d35-94c6-48a0-bce7-6a9c69d4d600"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IApplicationDestinations {
            void SetAppID([MarshalAs(UnmanagedType.LPWStr)] string pszAppID);
            void RemoveDestination([MarshalAs(UnmanagedType.IUnknown)] object punk);
            void RemoveAllDestinations();
        }

        /// <summary>
        /// Creating this ComImport class instantiates the COM object with the given CLSID. The cast
        /// in ClearRecentJumpTask_Click then queries it for the interface.
        /// </summary>
        [ComImport, Guid("86c14003-4d6b-4ef3-a7b4-0506663b2e68")]
        private class ApplicationDestinations {
        }

        /// <summary>
        /// Removes the recent items that execPath adds to the jump list.
        /// </summary>
        public void ClearRecentJumpTask_Click(object sender, EventArgs e) {
            ((IApplicationDestinations)new ApplicationDestinations()).RemoveAllDestinations();
        }
        #endregion

        #region sys events
        /// <summary>
        /// Compares the bounds of the screen containing (0,0) with the last known bounds, and
        /// rebuilds the tray icon only on a real change.
        /// </summary>
        private void SystemEvents_DisplaySettingChanged(object sender, EventArgs e) {
            Rectangle newScreenBound = System.Windows.Forms.Screen.GetBounds(new Point(0, 0));

            if (!currentScreenBound.Equals(newScreenBound)) {
                Trace.WriteLine(string.Format("ディスプレイサイズが{0}から{1}に変更されました。", currentScreenBound, newScreenBound));
                currentScreenBound = newScreenBound;
                notifyIcon.ReBuild();
            }
        }
        /// <summary>
        /// On logoff or shutdown the window is closed and its resources released, and the session
        /// is allowed to end. Every process whose name starts with this executable's name is then
        /// killed, which includes this one.
        /// </summary>
        private void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e) {
            if (App.appSettings.Debug) { writeLog(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "\t" + GetType().Name + "." + MethodBase.GetCurrentMethod().Name); }
            Close();
            Dispose();

            e.Cancel = false;

            string processName = Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location);
            foreach (var p in Process.GetProcesses()) {
                if (p.ProcessName.StartsWith(processName)) {
                    Console.WriteLine("Killing process " + p.ProcessName);
                    p.Kill();
                }
            }
        }
        #endregion

        #endregion

        #endregion
    }
}
