/*
 * Holds the launcher's user settings as properties shown in a PropertyGrid, grouped by category
 * and ordered by PropertyOrder, and persists them to an INI file beside the executable. The
 * constructor loads the persisted values from that file, and saveSettingToExePath writes them back
 * under the same section and key names. Several properties forward to static members of PathInfo
 * and keep no storage of their own. The three definition lists are kept as JSON strings in
 * StringCollections and rebuilt into object lists on every read, always through the global
 * App.appSettings instance; each list setter saves the file at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.ComponentModel.Design;

using System.Drawing;
using System.Drawing.Design;

using System.IO;

using System.Reflection;
using System.Diagnostics;
using System.Collections.Specialized;

using System.Runtime.Serialization.Json;


namespace PathUrlSharePoint_Launcher
{
  /// <summary>
  /// The list properties always read and write App.appSettings, even when they are called on some
  /// other instance of this class.
  /// </summary>
  [TypeConverter(typeof(LocalizablePropertyConverter))]
  [DefaultPropertyAttribute("listConverts"),]
  public class AppSettings
  {

    #region Invisible Settings

    /// <summary>
    /// Window sizes for the property form and the two collection editors, saved as "width,height"
    /// text under Invisible Settings. They are fields, not properties, so that the editors can
    /// return a ref to them from getSize.
    /// </summary>
    public Size PropertySize;
    public Size PathConvSize;
    public Size SharePointServerSize;

    #endregion Invisible Settings


    #region Version Info.

    /// <summary>
    /// Read-only values taken from version data exposed by App; having no setter, they show as
    /// read-only in the grid and are never written to the INI file.
    /// </summary>
    [Category("Version Info.")]
    [PropertyOrder(90)]
    [DisplayName("Product Name")]
    public string ProductName { get { return App.fv.ProductName; } }

    [Category("Version Info.")]
    [PropertyOrder(91)]
    [DisplayName("Version (Revision/Date)")]
    public string VerRev { get { return App.appVerRev; } }

    [Category("Version Info.")]
    [PropertyOrder(92)]
    [DisplayName("Copyright")]
    public string Copyright { get { return App.fv.LegalCopyright; } }

    [Category("Version Info.")]
    [PropertyOrder(93)]
    [DisplayName("Product URL")]
    public string ProductURL { get { return App.fv.Comments; } }

    /// <summary>
    /// Directory of the running assembly, without the file name.
    /// </summary>
    [Category("Version Info.")]
    [PropertyOrder(94)]
    [DisplayName("Location")]
    public string Location { get { return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); } }

    [Category("Version Info."), DisplayName("Version"), Browsable(false)]
    public string Version { get { return "v" + App.fv.ProductVersion; } }

    [Category("Version Info."), DisplayName("Revision"), Browsable(false)]
    public string Revision { get { return "r" + App.fv.FileVersion.Split('.').ElementAt(2); } }

    #endregion Version Info.


    #region 1)General

    /// <summary>
    /// Getter and setter forward to the static PathInfo.UrlDecode, so the value lives in PathInfo
    /// and is shared by every AppSettings instance.
    /// </summary>
    [Category("1) General")]
    [PropertyOrder(10)]
    [DisplayName("Url Decode")]
    [DefaultValue(true)]
    [TypeConverter(typeof(LocalizableBooleanConverter<DoDoNot>))]
    [Editor(typeof(CheckBoxEditor), typeof(UITypeEditor))]
    public bool UrlDecode { get { return PathInfo.UrlDecode; } set { PathInfo.UrlDecode = value; } }

    [Category("1) General")]
    [PropertyOrder(11)]
    [DisplayName("Shortcut+Target Both(Clipboard)")]
    [DefaultValue(true)]
    [TypeConverter(typeof(LocalizableBooleanConverter<DoDoNot>))]
    [Editor(typeof(CheckBoxEditor), typeof(UITypeEditor))]
    public bool TargetClipboardBoth { get { return PathInfo.TargetClipboardBoth; } set { PathInfo.TargetClipboardBoth = value; } }

    /// <summary>
    /// Unlike its neighbours, this flag has its own backing store in the instance.
    /// </summary>
    [Category("1) General")]
    [PropertyOrder(12)]
    [DisplayName("Shortcut+Target Both(Launch Button)")]
    [DefaultValue(true)]
    [TypeConverter(typeof(LocalizableBooleanConverter<DoDoNot>))]
    [Editor(typeof(CheckBoxEditor), typeof(UITypeEditor))]
    public bool TargetButtonBoth { get; set; }

    /// <summary>
    /// Edited in the grid through cvCollectionEditorEx.
    /// </summary>
    [Category("1) General")]
    [PropertyOrder(13)]
    [DisplayName("Path Convert Definition")]
    [TypeConverter(typeof(ListTypeConverter))]
    [Editor(typeof(cvCollectionEditorEx), typeof(UITypeEditor))]
    public List<PathConv> listConverts {
      // Rebuilds the list from the global JSON strings on every read, parsing each one with the
      // PathConv constructor. The same list object is returned each time, so a list obtained
      // earlier is refilled by the next read.
      get {
        _listConverts.Clear();
        foreach (string s in App.appSettings.slistConverts) {
          _listConverts.Add(new PathConv(s));
        }
        return _listConverts;
      }
      set {
        // Writes through App.appSettings rather than this, so an instance that is not the global
        // one still updates and saves the global settings.
        // A copy first, since value may be the list that the getter returned and is cleared here.
        value = new List<PathConv>(value);
        App.appSettings._listConverts.Clear();
        App.appSettings.slistConverts.Clear();
        foreach (PathConv pc in value) {
          App.appSettings._listConverts.Add(pc);
          App.appSettings.slistConverts.Add(pc.ToJson());
        }
        this.saveSettingToExePath();
      }
    }
    /// <summary>
    /// JSON text of each conversion, in order; load fills it, save writes it, and _listConverts
    /// holds the parsed objects.
    /// </summary>
    private StringCollection slistConverts = new StringCollection();
    private List<PathConv> _listConverts = new List<PathConv>();


    #endregion 1)General



    #region 2)SharePoint

    [Category("2) SharePoint Path")]
    [PropertyOrder(20)]
    [DisplayName("Path+URL Both(Clipboard)")]
    [DefaultValue(true)]
    [TypeConverter(typeof(LocalizableBooleanConverter<DoDoNot>))]
    [Editor(typeof(CheckBoxEditor), typeof(UITypeEditor))]
    public bool SharePointClipboardBoth { get { return PathInfo.SharePointClipboardBoth; } set { PathInfo.SharePointClipboardBoth = value; } }

    [Category("2) SharePoint Path")]
    [PropertyOrder(21)]
    [DisplayName("Path+URL Both(Launch Button)")]
    [DefaultValue(true)]
    [TypeConverter(typeof(LocalizableBooleanConverter<DoDoNot>))]
    [Editor(typeof(CheckBoxEditor), typeof(UITypeEditor))]
    public bool SharePointButtonBoth { get; set; }

    /// <summary>
    /// Stored as an int; the converter shows eSharePoint names, and the default 1 is spApplication.
    /// </summary>
    [Category("2) SharePoint Path")]
    [PropertyOrder(22)]
    [DefaultValue(1)]
    [TypeConverter(typeof(LocalizableEnumDisplayNameConverter<eSharePoint>))]
    public int SharePoint { get { return PathInfo.SharePoint; } set { PathInfo.SharePoint = value; } }

    [Category("2) SharePoint Path")]
    [PropertyOrder(23)]
    [DisplayName("SharePoint Server Definition")]
    [TypeConverter(typeof(ListTypeConverter))]
    [Editor(typeof(spCollectionEditorEx), typeof(UITypeEditor))]
    public List<SharePointServer> listSharePointServers
    {
      // Same rebuild-on-read scheme as listConverts, parsing each stored string with the
      // SharePointServer constructor.
      get
      {
        _listSharePointServers.Clear();
        foreach (string s in App.appSettings.slistSharePointServers) {
          _listSharePointServers.Add(new SharePointServer(s));
        }
        return _listSharePointServers;
      }
      set
      {
        // A copy first, since value may be the list that the getter returned and is cleared here.
        value = new List<SharePointServer>(value);
        App.appSettings._listSharePointServers.Clear();
        App.appSettings.slistSharePointServers.Clear();
        foreach (SharePointServer sp in value) {
          App.appSettings._listSharePointServers.Add(sp);
          App.appSettings.slistSharePointServers.Add(sp.ToJson());
        }
        this.saveSettingToExePath();
      }
    }
    /// <summary>
    /// JSON text of each server definition, the form that is loaded and saved.
    /// </summary>
    private StringCollection slistSharePointServers = new StringCollection();
    private List<SharePointServer> _listSharePointServers = new List<SharePointServer>();

    #endregion 2)SharePoint



    #region 3)Clipboard Operation

    [Category("3) Clipboard Operation")]
    [PropertyOrder(30)]
    [DisplayName("Auto Arrange")]
    [DefaultValue(false)]
    [TypeConverter(typeof(LocalizableBooleanConverter<DoDoNot>))]
    [Editor(typeof(CheckBoxEditor), typeof(UITypeEditor))]
    public bool AutoArrange { get; set; }

    [Category("3) Clipboard Operation")]
    [PropertyOrder(31)]
    [DisplayName("Display Clipboard Button Per Item")]
    [DefaultValue(true)]
    [TypeConverter(typeof(LocalizableBooleanConverter<DoDoNot>))]
    [Editor(typeof(CheckBoxEditor), typeof(UITypeEditor))]
    public bool DisplayClipboardButtonPerItem { get; set; }

    /// <summary>
    /// Default 1 corresponds to eLinkDescription.ldFolder.
    /// </summary>
    [Category("3) Clipboard Operation")]
    [PropertyOrder(32)]
    [DisplayName("Link Description")]
    [DefaultValue(1)]
    [TypeConverter(typeof(LocalizableEnumDisplayNameConverter<eLinkDescription>))]
    public int LinkDescription { get { return PathInfo.LinkDescription; } set { PathInfo.LinkDescription = value; } }

    #endregion 3)Clipboard Operation



    #region 4)Appearance

    [Category("4) Appearance")]
    [PropertyOrder(40)]
    [DisplayName("Launch Display")]
    [DefaultValue(true)]
    [TypeConverter(typeof(LocalizableBooleanConverter<DoDoNot>))]
    [Editor(typeof(CheckBoxEditor), typeof(UITypeEditor))]
    public bool Launch { get; set; }

    /// <summary>
    /// Holds the eLaunchSize number itself, e.g. 32 for _32, which is also the default.
    /// </summary>
    [Category("4) Appearance")]
    [PropertyOrder(41)]
    [DisplayName("Launch Size")]
    [DefaultValue(32)]
    [TypeConverter(typeof(LocalizableEnumDisplayNameConverter<eLaunchSize>))]
    public int LaunchSize { get; set; }

    [Category("4) Appearance")]
    [PropertyOrder(42)]
    [DisplayName("Taskbar Display(JumpList Available)")]
    [DefaultValue(true)]
    [TypeConverter(typeof(LocalizableBooleanConverter<DoDoNot>))]
    [Editor(typeof(CheckBoxEditor), typeof(UITypeEditor))]
    public bool ShowInTaskbar { get; set; }

    /// <summary>
    /// Defaults to an empty string here and in both the load and save calls.
    /// </summary>
    [Category("4) Appearance")]
    [PropertyOrder(43)]
    [DefaultValue("")]
    [TypeConverter(typeof(LanguageConverter))]
    public string Language { get; set; }

    #endregion 4)Appearance



    #region 5)Other

    /// <summary>
    /// Hidden from the grid by Browsable(false) but still loaded and saved.
    /// </summary>
    [Category("5) Other")]
    [PropertyOrder(50)]
    [DisplayName("Change Desktop to ListView")]
    [DefaultValue(false)]
    [TypeConverter(typeof(LocalizableBooleanConverter<DoDoNot>))]
    [Editor(typeof(CheckBoxEditor), typeof(UITypeEditor))]
    [Browsable(false)]
    public bool ChangeDesktopToListView { get; set; }

    #endregion 5)Other



    #region Invisible Settings

    [DefaultValue(false), Browsable(false)]
    public bool Debug { get; set; }

    /// <summary>
    /// Uses 65536 as the default in the attribute and in both the load and save calls.
    /// </summary>
    [DefaultValue(65536), Browsable(false)]
    public int MaxObtainLength { get; set; }

    /// <summary>
    /// Error definitions, hidden from the grid, using the same rebuild-on-read and save-on-write
    /// scheme as listConverts; on load the built-in defaults always come first.
    /// </summary>
    [Browsable(false)]
    public List<ErrorDef> listErrorDefs
    {
      get {
        _listErrorDefs.Clear();
        foreach (string s in App.appSettings.slistErrorDefs) {
          _listErrorDefs.Add(new ErrorDef(s));
        }
        return _listErrorDefs;
      }
      set {
        // A copy first, since value may be the list that the getter returned and is cleared here.
        value = new List<ErrorDef>(value);
        App.appSettings._listErrorDefs.Clear();
        App.appSettings.slistErrorDefs.Clear();
        foreach (ErrorDef def in value) {
          App.appSettings._listErrorDefs.Add(def);
          App.appSettings.slistErrorDefs.Add(def.ToJson());
        }
        this.saveSettingToExePath();
      }
    }
    private StringCollection slistErrorDefs = new StringCollection();
    private List<ErrorDef> _listErrorDefs = new List<ErrorDef>();

    #endregion Invisible Settings



    /// <summary>
    /// Returns the member name from a lambda body, e.g. GetName(() =&gt; UrlDecode) gives
    /// "UrlDecode"; a body that is not a member access throws InvalidCastException.
    /// </summary>
    public static string GetName<T>(System.Linq.Expressions.Expression<Func<T>> e)
    {
      return ((System.Linq.Expressions.MemberExpression)e.Body).Member.Name;
    }



    #region EnumDef

    /// <summary>
    /// Each member's value equals the number in its display name, so LaunchSize stores that number
    /// directly.
    /// </summary>
    public enum eLaunchSize : int {
      [EnumDisplayName("16")] _16 = 16,
      [EnumDisplayName("20")] _20 = 20,
      [EnumDisplayName("24")] _24 = 24,
      [EnumDisplayName("32")] _32 = 32,
      [EnumDisplayName("48")] _48 = 48
    }

    /// <summary>
    /// The ints 0, 1 and 2 are the values stored in LinkDescription.
    /// </summary>
    public enum eLinkDescription : int {
      [EnumDisplayName("Without <> [Folder\\File]")] ldOriginal = 0,
      [EnumDisplayName("Folder Link [<Folder> File]")] ldFolder = 1,
      [EnumDisplayName("File Link [Folder\\File]")] ldFile = 2
    }

    /// <summary>
    /// The ints 0, 1 and 2 are the values stored in SharePoint.
    /// </summary>
    public enum eSharePoint : int {
      [EnumDisplayName("Follow Path/URL Description")] spOriginal = 0,
      [EnumDisplayName("Application(Path) Prioritized")] spApplication = 1,
      [EnumDisplayName("Browser(URL) Prioritized")] spBrowser = 2
    }

    #endregion EnumDef



    #region i/oFile

    /// <summary>
    /// Because loading happens in the constructor, each new instance reads the INI file and,
    /// through the forwarding setters, overwrites the shared PathInfo values with the stored ones.
    /// </summary>
    public AppSettings()
    {
      this.loadSettingFromExePath();
    }

    /// <summary>
    /// Writes every persisted setting, section by section, using the same section and key strings
    /// as loadSettingFromExePath, so a key spelled differently in one of the two would not be read
    /// back. Scalar values come from this instance, but the three lists come from App.appSettings.
    /// </summary>
    public void saveSettingToExePath() {
      #region 1)General
      iniSetting["1) General", "UrlDecode", true] = this.UrlDecode;
      iniSetting["1) General", "TargetClipboardBoth", true] = this.TargetClipboardBoth;
      iniSetting["1) General", "TargetButtonBoth", true] = this.TargetButtonBoth;

      // Each list has its own section, written whole from the JSON strings of App.appSettings.
      iniSetting["1) General - listConverts", null, null] = null;
      // Copies the StringCollection into an array, growing it by one slot per entry; an empty
      // collection gives an empty array.
      string[] asConvs = new string[] { };
      foreach (string s in App.appSettings.slistConverts) {
        Array.Resize(ref asConvs, asConvs.Length + 1);
        asConvs[asConvs.Length - 1] = s;
      }
      AppSettings.iniSetting.WritePrivateProfileSection("1) General - listConverts", asConvs);
      #endregion 1)General



      #region 2)SharePoint
      iniSetting["2) SharePoint Path", "SharePointClipboardBoth", true] = this.SharePointClipboardBoth;
      iniSetting["2) SharePoint Path", "SharePointButtonBoth", true] = this.SharePointButtonBoth;

      // SharePoint, LinkDescription and LaunchSize are written as their raw int values.
      iniSetting["2) SharePoint Path", "SharePoint", 1] = this.SharePoint;

      iniSetting["2) SharePoint Path - listSharePointServers", null, null] = null;
      string[] asSP = new string[] { };
      foreach (string s in App.appSettings.slistSharePointServers) {
        Array.Resize(ref asSP, asSP.Length + 1);
        asSP[asSP.Length - 1] = s;
      }
      AppSettings.iniSetting.WritePrivateProfileSection("2) SharePoint Path - listSharePointServers", asSP);
      #endregion 2)SharePoint



      #region 3)Clipboard Operation
      iniSetting["3) Clipboard Operation", "AutoArrange", false] = this.AutoArrange;
      iniSetting["3) Clipboard Operation", "DisplayClipboardButtonPerItem", true] = this.DisplayClipboardButtonPerItem;

      iniSetting["3) Clipboard Operation", "LinkDescription", 1] = this.LinkDescription;
      #endregion 3)Clipboard Operation



      #region 4)Appearance
      iniSetting["4) Appearance", "Launch", true] = this.Launch;

      iniSetting["4) Appearance", "LaunchSize", 32] = this.LaunchSize;

      // The key text "ShwoInTaskbar" is also the one read on load, so the two must change together
      // or the stored value is lost.
      iniSetting["4) Appearance", "ShwoInTaskbar", true] = this.ShowInTaskbar;

      iniSetting["4) Appearance", "Language", ""] = this.Language;
      #endregion 4)Appearance



      #region 5)Other
      iniSetting["5) Other", "ChangeDesktopToListView", false] = this.ChangeDesktopToListView;
      #endregion 5)Other



      #region Invisible Settings
      // Sizes are written as "width,height", e.g. 520x630 becomes "520,630", which load splits on
      // the comma.
      iniSetting["Invisible Settings", "PropertySize", ""] = string.Format("{0},{1}", this.PropertySize.Width, this.PropertySize.Height);
      iniSetting["Invisible Settings", "PathConvSize", ""] = string.Format("{0},{1}", this.PathConvSize.Width, this.PathConvSize.Height);
      iniSetting["Invisible Settings", "SharePointServerSize", ""] = string.Format("{0},{1}", this.SharePointServerSize.Width, this.SharePointServerSize.Height);

      iniSetting["Invisible Settings", "Debug", false] = this.Debug;
      iniSetting["Invisible Settings", "MaxObtainLength", 65536] = this.MaxObtainLength;

      // Same section-per-list handling as the two lists above.
      iniSetting["Invisible Settings - listErrorDefs", null, null] = null;
      string[] asError = new string[] { };
      foreach (string s in App.appSettings.slistErrorDefs) {
        Array.Resize(ref asError, asError.Length + 1);
        asError[asError.Length - 1] = s;
      }
      AppSettings.iniSetting.WritePrivateProfileSection("Invisible Settings - listErrorDefs", asError);

      #endregion Invisible Settings
    }

    /// <summary>
    /// INI path is the executable's directory and base name with ".ini", e.g.
    /// "C:\Tools\Launcher.exe" gives "C:\Tools\Launcher.ini".
    /// </summary>
    public static IniFile iniSetting = new IniFile(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                          Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location)) + ".ini");
    /// <summary>
    /// Returns Default for null or empty text and for text that Int32.Parse rejects with
    /// FormatException, e.g. ParseInt("abc", 5) is 5 while ParseInt(" 42", 5) is 42. Text outside
    /// the Int32 range raises OverflowException, which is not caught here.
    /// </summary>
    public static int ParseInt(string str, int Default)
    {
      int iVal = Default;
      if (!string.IsNullOrEmpty(str)) {
        try {
          iVal = Int32.Parse(str);
        } catch (FormatException) {
        }
      }
      return iVal;
    }
    /// <summary>
    /// Reads every persisted setting back. The lists are filled into this instance's collections,
    /// which the property getters later read through App.appSettings.
    /// </summary>
    public void loadSettingFromExePath()
    {
      #region 1)General
      this.UrlDecode = iniSetting["1) General", "UrlDecode", true];
      this.TargetClipboardBoth = iniSetting["1) General", "TargetClipboardBoth", true];
      this.TargetButtonBoth = iniSetting["1) General", "TargetButtonBoth", true];

      // An empty section can come back as a single empty string; that case is treated the same as
      // having no entries.
      string[] asConv = iniSetting.GetPrivateProfileSection("1) General - listConverts");
      if (asConv.Length == 1 && string.IsNullOrEmpty(asConv[0])) {
        asConv = new string[] { };
      }
      slistConverts.Clear();
      _listConverts.Clear();
      // With no stored conversions the list gets one sample entry from PathConv.jsonSample, so it
      // is never empty after loading.
      if (asConv.Length == 0) {
        slistConverts.Add(PathConv.jsonSample());
        _listConverts.Add(new PathConv(PathConv.jsonSample()));
      } else {
        foreach (string s in asConv) {
          slistConverts.Add(s);
          _listConverts.Add(new PathConv(s));
        }
      }
      #endregion 1)General



      #region 2)SharePoint
      this.SharePointClipboardBoth = iniSetting["2) SharePoint Path", "SharePointClipboardBoth", true];
      this.SharePointButtonBoth = iniSetting["2) SharePoint Path", "SharePointButtonBoth", true];

      this.SharePoint = iniSetting["2) SharePoint Path", "SharePoint", 1];

      // Same empty-section handling and sample fallback as the conversion list.
      string[] asServer = iniSetting.GetPrivateProfileSection("2) SharePoint Path - listSharePointServers");
      if (asServer.Length == 1 && string.IsNullOrEmpty(asServer[0])) {
        asServer = new string[] { };
      }
      slistSharePointServers.Clear();
      _listSharePointServers.Clear();
      if (asServer.Length == 0) {
        slistSharePointServers.Add(SharePointServer.jsonSample());
        _listSharePointServers.Add(new SharePointServer(SharePointServer.jsonSample()));
      } else {
        foreach (string s in asServer) {
          slistSharePointServers.Add(s);
          _listSharePointServers.Add(new SharePointServer(s));
        }
      }
      #endregion 2)SharePoint



      #region 3)Clipboard Operation
      this.AutoArrange = iniSetting["3) Clipboard Operation", "AutoArrange", false];
      this.DisplayClipboardButtonPerItem = iniSetting["3) Clipboard Operation", "DisplayClipboardButtonPerItem", true];

      this.LinkDescription = iniSetting["3) Clipboard Operation", "LinkDescription", 1];
      #endregion 3)Clipboard Operation



      #region 4)Appearance
      this.Launch = iniSetting["4) Appearance", "Launch", true];

      this.LaunchSize = iniSetting["4) Appearance", "LaunchSize", 32];

      this.ShowInTaskbar = iniSetting["4) Appearance", "ShwoInTaskbar", true];

      this.Language = iniSetting["4) Appearance", "Language", ""];
      #endregion 4)Appearance



      #region 5)Other
      this.ChangeDesktopToListView = iniSetting["5) Other", "ChangeDesktopToListView", false];
      #endregion 5)Other



      #region Invisible Settings
      // When the stored text is ",", it splits into two empty parts and ParseInt supplies the
      // fallbacks, giving 520x630 here. Text without a comma has no element [1], so the Height
      // line would throw IndexOutOfRangeException.
      this.PropertySize.Width = ParseInt(iniSetting["Invisible Settings", "PropertySize", ","].Split(',')[0], 520);
      this.PropertySize.Height = ParseInt(iniSetting["Invisible Settings", "PropertySize", ","].Split(',')[1], 630);

      // A fallback of 0x0 is Size.Empty, which the collection editors treat as having no saved
      // size.
      this.PathConvSize.Width = ParseInt(iniSetting["Invisible Settings", "PathConvSize", ","].Split(',')[0], 0);
      this.PathConvSize.Height = ParseInt(iniSetting["Invisible Settings", "PathConvSize", ","].Split(',')[1], 0);

      this.SharePointServerSize.Width = ParseInt(iniSetting["Invisible Settings", "SharePointServerSize", ","].Split(',')[0], 0);
      this.SharePointServerSize.Height = ParseInt(iniSetting["Invisible Settings", "SharePointServerSize", ","].Split(',')[1], 0);

      this.Debug = iniSetting["Invisible Settings", "Debug", false];
      this.MaxObtainLength = iniSetting["Invisible Settings", "MaxObtainLength", 65536];

      string[] asError = iniSetting.GetPrivateProfileSection("Invisible Settings - listErrorDefs");
      if (asError.Length == 1 && string.IsNullOrEmpty(asError[0])) {
        asError = new string[] { };
      }
      // Built-in defaults are always added first, and stored entries are appended only when they
      // differ from every default JSON string, so a save followed by a load does not duplicate the
      // defaults.
      slistErrorDefs.Clear();
      _listErrorDefs.Clear();
      slistErrorDefs.AddRange(ErrorDef.jsonDefaults());
      _listErrorDefs.AddRange(ErrorDef.Defaults());
      foreach (string s in asError) {
        if (!ErrorDef.jsonDefaults().Contains(s)) {
          slistErrorDefs.Add(s);
          _listErrorDefs.Add(new ErrorDef(s));
        }
      }

      #endregion Invisible Settings
    }

    #endregion i/oFile


  }

}
