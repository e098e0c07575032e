using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Application = System.Windows.Application;

namespace PathUrlSharePoint_Launcher
{
    /// <summary>
    /// The tray icon, its menu (settings, clearing the recent jump list, exit) and the balloon tips
    /// that tell of errors.
    /// </summary>
    public class NotifyIconWrapper : IDisposable
    {
        public NotifyIcon notifyIcon = new NotifyIcon();

        private static Icon appIcon = Icon.ExtractAssociatedIcon(Assembly.GetEntryAssembly().Location);
        private ContextMenuStrip menu = new ContextMenuStrip();
        private PropertyForm propertyForm = null;

        public NotifyIconWrapper()
        {
            menu.Items.Add("Settings".localized(), null, (s, e) =>
            {
                // Made on first use, since it needs the main window; closing it only hides it.
                if (propertyForm == null)
                {
                    propertyForm = new PropertyForm();
                }
                propertyForm.Show();
                propertyForm.Activate();
            });
            menu.Items.Add("Clear recent jump list".localized(), null, (s, e) => ((MainWindow)Application.Current.MainWindow).ClearRecentJumpTask_Click(s, e));
            menu.Items.Add("Exit".localized(), null, (s, e) => Application.Current.Shutdown());
            notifyIcon.ContextMenuStrip = menu;
            ReBuild();
        }

        public void ShowBalloonTip(string text, ToolTipIcon icon)
        {
            notifyIcon.ShowBalloonTip(5000, notifyIcon.Text, text, icon);
        }

        /// <summary>
        /// Shows the icon anew at the current small-icon size, as after a display change.
        /// </summary>
        public void ReBuild()
        {
            notifyIcon.Visible = false;
            notifyIcon.Icon = new Icon(appIcon, SystemInformation.SmallIconSize);
            notifyIcon.Visible = true;
        }

        public void Dispose()
        {
            notifyIcon.Dispose();
            menu.Dispose();
            if (propertyForm != null)
            {
                propertyForm.Dispose();
            }
        }
    }
}
