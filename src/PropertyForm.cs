/*
 * Shows the shared App.appSettings object in a property grid that serves as the settings window,
 * pushes each edit out to the main WPF window or App, and then saves the settings next to the
 * executable. Closing only hides the form and stores its size, so one instance is reused; on load
 * it takes back that size and moves to the bottom-right of the screen under the cursor. The title
 * shows product name and version, prefixed with a warning while the ini file is read-only.
 * Construction requires Application.Current.MainWindow to already be a MainWindow.
 */
namespace PathUrlSharePoint_Launcher
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using Application = System.Windows.Application;
    public partial class PropertyForm : Form
    {
        public PropertyForm()
        {
            InitializeComponent();

            // Runs after InitializeComponent so the title it builds replaces the designer's
            // default text.
            checkIniFile();

            propertyGrid.SelectedObject = App.appSettings;
            propertyGrid.ExpandAllGridItems();
            // Mouse enter and leave on this form reuse the main window's handlers, so moving
            // between the two windows is handled the same way.
            this.MouseEnter += new EventHandler(((MainWindow)(Application.Current.MainWindow)).Window_MouseEnter);
            this.MouseLeave += new EventHandler(((MainWindow)(Application.Current.MainWindow)).Window_MouseLeave);
        }
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // An empty size means none has been saved yet, so the designer size is kept.
            if (!App.appSettings.PropertySize.IsEmpty)
            {
                this.Size = App.appSettings.PropertySize;
            }
            moveToRightBottom(this);
        }
        protected override void OnClosing(CancelEventArgs e)
        {
            // Cancelling turns close into hide, keeping the instance and its grid state alive for
            // the next time it is shown.
            e.Cancel = true;
            this.Hide();
            App.appSettings.PropertySize = this.Size;
            App.appSettings.saveSettingToExePath();
        }
        private bool DetectCollisionRectangle(Point rectangle_point, Size rectangle_size, Point main_point)
        {
            // All edges count as inside; with a screen at (0,0) sized 1920x1080, the point
            // (1920,500) matches, so a cursor on a shared edge picks the first screen enumerated.
            if ((rectangle_point.X <= main_point.X && rectangle_point.Y <= main_point.Y) && (rectangle_point.X + rectangle_size.Width >= main_point.X && rectangle_point.Y + rectangle_size.Height >= main_point.Y))
            {
                return true;
            }
            return false;
        }
        private void moveToRightBottom(System.Windows.Forms.Form win)
        {
            //Cursor position
            Point cp = Cursor.Position;

            //Get scrren collection
            Screen screen = Screen.PrimaryScreen;
            // With a single screen the cursor search is skipped and the primary screen is used.
            if (Screen.AllScreens.Count() > 1)
            {
                foreach (Screen sc in Screen.AllScreens)
                {
                    if (DetectCollisionRectangle(sc.Bounds.Location, sc.Bounds.Size, cp))
                    {
                        screen = sc;
                        break;
                    }
                }
                win.Left = screen.WorkingArea.Right - win.Width;
                win.Top = screen.WorkingArea.Bottom - win.Height;
            }

            //get DPI of current monitor.
            using Graphics g = Graphics.FromHwnd(win.Handle);
            // The working-area edge is divided by the DPI scale before subtracting the form size;
            // at 144 DPI a right edge of 1920 becomes 1280, so a 500-wide form gets Left 780.
            win.Left = (int)(screen.WorkingArea.Right / (g.DpiX / 96d)) - win.Width;
            // The main window's minimum height is also subtracted so the form sits above that
            // strip at the bottom of the working area.
            win.Top = (int)(screen.WorkingArea.Bottom / (g.DpiY / 96d)) - win.Height - (int)Application.Current.MainWindow.MinHeight;
        }
        public void PropertyGrid_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            switch (e.ChangedItem.PropertyDescriptor.Name)
            {
                case "Language":
                    ((MainWindow)Application.Current.MainWindow).OnChangeLanguage();
                    // Refresh redraws the grid after the main window has switched language.
                    propertyGrid.Refresh();
                    break;
                case "AutoArrange":
                case "LaunchSize":
                case "TargetButtonBoth":
                case "SharePointButtonBoth":
                case "DisplayClipboardButtonPerItem":
                    ((MainWindow)Application.Current.MainWindow).showLauncher(false);
                    break;
                case "UrlDecode":
                case "LinkDescription":
                case "TargetClipboardBoth":
                case "SharePoint":
                case "SharePointClipboardBoth":
                    // These output-format options clear the static cbText held by MainWindow.
                    MainWindow.cbText = string.Empty;
                    break;
                case "ShowInTaskbar":
                    Application.Current.MainWindow.ShowInTaskbar = App.appSettings.ShowInTaskbar;
                    break;
                case "ChangeDesktopToListView":
                    ((App)Application.Current).ChangeDesktopToListView(App.appSettings.ChangeDesktopToListView);
                    break;
                default:
                    break;
            }

            // write settings
            App.appSettings.saveSettingToExePath();
        }

        /// <summary>
        /// Overload called with a whole edited list; the name picks which typed list to rebuild,
        /// and each element is cast in the foreach, so an element of another type throws
        /// InvalidCastException.
        /// </summary>
        public void PropertyGrid_PropertyValueChanged(List<object> listObjects, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "listConverts":
                    List<PathConv> listConverts = new List<PathConv>();
                    foreach (PathConv item in listObjects)
                    {
                        listConverts.Add(item);
                    }
                    ((AppSettings)propertyGrid.SelectedObject).listConverts = App.appSettings.listConverts = listConverts;
                    propertyGrid.Refresh();
                    // Items are expanded again after the refresh so the rebuilt list is shown
                    // open, as in the constructor.
                    propertyGrid.ExpandAllGridItems();
                    break;
                case "listSharePointServers":
                    List<SharePointServer> listSharePointServers = new List<SharePointServer>();
                    foreach (SharePointServer item in listObjects)
                    {
                        listSharePointServers.Add(item);
                    }
                    ((AppSettings)propertyGrid.SelectedObject).listSharePointServers = App.appSettings.listSharePointServers = listSharePointServers;
                    propertyGrid.Refresh();
                    propertyGrid.ExpandAllGridItems();
                    break;
            }

            // write settings
            App.appSettings.saveSettingToExePath();
        }

        private void checkIniFile()
        {
            this.Text = $"{App.appSettings.ProductName}  {App.appVerRev}";
            // The warning is added only when the file exists and has the ReadOnly attribute; a
            // missing file leaves the plain title.
            if (System.IO.File.Exists(AppSettings.iniSetting.filePath) && (System.IO.File.GetAttributes(AppSettings.iniSetting.filePath) & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly)
            {
                this.Text = $"{"(Cannot save settings) ReadOnly ini file".localized()}: {this.Text}";
            }
        }
        private void PropertyGrid_Activated(object sender, EventArgs e)
        {
            // Rechecked whenever the form or grid gains focus, so a read-only attribute set or
            // cleared while the app runs shows in the title.
            checkIniFile();
        }
    }
}
