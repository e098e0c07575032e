/*
 * Supplies the two concrete list editors named in AppSettings, one for path conversion definitions
 * and one for SharePoint server definitions. Each binds the base editor to its list, title and
 * stored window size in App.appSettings. Validation compiles the pattern of every entry marked
 * RegExp; all failures are gathered into one message shown as an error balloon from the tray icon,
 * and any failure disables OK.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;


using System.ComponentModel.Design;

using System.Drawing;
using System.Drawing.Design;

using System.Windows.Forms;
using System.Windows.Forms.Design;

using System.Runtime.Serialization.Json;


namespace PathUrlSharePoint_Launcher {
  public class cvCollectionEditorEx : CollectionEditorEx {
    public cvCollectionEditorEx(Type type) : base(type) { }

    protected override string getListName() { return "listConverts"; }
    protected override string getTitle() { return "Path Convert Definition"; }
    protected override List<object> getList() { return App.appSettings.listConverts.Cast<object>().ToList(); }
    /// <summary>
    /// Returns a ref to the field, so the base class OnClosing can write the new size straight into
    /// the settings.
    /// </summary>
    protected override ref Size getSize() { return ref App.appSettings.PathConvSize; }

    /// <summary>
    /// Builds one block per bad pattern: the entry, the Regex error message, then the pattern, or a
    /// localized "Empty String" when it is null or empty. Regex throws ArgumentNullException for
    /// null and ArgumentException for invalid syntax. Entries with RegExp false are not checked.
    /// </summary>
    protected override bool _ValidateEditValue()
    {
      var s1 = string.Empty;
      foreach (var pc in _editedItems.Cast<PathConv>()) {
        if (pc.RegExp) {
          try {
            new Regex(pc.Source);
          } catch (System.Exception ex) when (ex is ArgumentNullException || ex is ArgumentException) {
            s1 += pc.ToString() + "\n" + ex.Message + "\n"
                 + (String.IsNullOrEmpty(pc.Source) ? "Empty String".localized() : pc.Source) + "\n";
          }
        }
      }
      if (s1 == string.Empty) {
        return true;
      } else {
        MainWindow.notifyIcon.ShowBalloonTip(
          s1,
          ToolTipIcon.Error
        );

        return false;
      }
    }
  }

  public class spCollectionEditorEx : CollectionEditorEx {
    public spCollectionEditorEx(Type type) : base(type) { }

    protected override string getListName() { return "listSharePointServers"; }
    protected override string getTitle() { return "SharePoint Server Definition"; }
    protected override List<object> getList() { return App.appSettings.listSharePointServers.Cast<object>().ToList(); }
    protected override ref Size getSize() { return ref App.appSettings.SharePointServerSize; }

    /// <summary>
    /// Same check as the conversion editor, applied to ServerName.
    /// </summary>
    protected override bool _ValidateEditValue()
    {
      var s1 = string.Empty;
      foreach (var sp in _editedItems.Cast<SharePointServer>()) {
        if (sp.RegExp) {
          try {
            new Regex(sp.ServerName);
          } catch (System.Exception ex) when (ex is ArgumentNullException || ex is ArgumentException) {
            s1 += sp.ToString() + "\n" + ex.Message + "\n"
                 + (String.IsNullOrEmpty(sp.ServerName) ? "Empty String".localized() : sp.ServerName) + "\n";
          }
        }
      }
      if (s1 == string.Empty) {
        return true;
      } else {
        MainWindow.notifyIcon.ShowBalloonTip(
          s1,
          ToolTipIcon.Error
        );

        return false;
      }
    }
  }

}
