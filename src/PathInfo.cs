/*
 * Turns a piece of copied text (a local or UNC path, a URL, or an address on one of the configured
 * document servers) into a PathInfo. The PathInfo holds a backslash path form and a slash URL
 * form, kind flags, an existence result and an icon location, and from a display mode it gives the
 * strings to launch or copy. The constructor runs the text through the user conversion rules, URL
 * decoding and the server list, then fills the flags and the icon through the registry association
 * helpers and shell32 icon extraction. processPathList builds one PathInfo per input and refills
 * the shared static counters and lists that the has* queries read. Static fields initialise in
 * declaration order at type load, which reads the registry and extracts icons, so reXtp must stay
 * above the patterns that embed it and the il* pairs above the ico* images.
 */
using IWshRuntimeLibrary;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using File = System.IO.File;

namespace PathUrlSharePoint_Launcher
{
	public class PathInfo
	{
		/// <summary>
		/// Captures the text between the first pair of double quotes, lazily: for the command
		/// "\"C:\app\b.exe\" --x \"%1\"" the first match is C:\app\b.exe, which
		/// GetPathToDefaultBrowser returns as the browser.
		/// </summary>
		private static Regex reg = new Regex("(?<=\").*?(?=\")", RegexOptions.Compiled);

		/// <summary>
		/// Shlwapi association lookup; when pszOut is null it only writes the needed buffer length,
		/// in characters, to pcchOut.
		/// </summary>
		[DllImport("Shlwapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
		static extern uint AssocQueryString(AssocF flags, AssocStr str, string pszAssoc, string pszExtra, [Out] StringBuilder pszOut, [In, Out] ref uint pcchOut);

		/// <summary>
		/// Flag values for AssocQueryString's first argument; Init_ByExeName and Open_ByExeName
		/// share 0x2, and only Init_IgnoreUnknown is passed in this class.
		/// </summary>
		[Flags]
		enum AssocF {
			None = 0,
			Init_NoRemapCLSID = 0x1,
			Init_ByExeName = 0x2,
			Open_ByExeName = 0x2,
			Init_DefaultToStar = 0x4,
			Init_DefaultToFolder = 0x8,
			NoUserSettings = 0x10,
			NoTruncate = 0x20,
			Verify = 0x40,
			RemapRunDll = 0x80,
			NoFixUps = 0x100,
			IgnoreBaseClass = 0x200,
			Init_IgnoreUnknown = 0x400,
			Init_FixedProgId = 0x800,
			IsProtocol = 0x1000,
			InitForFile = 0x2000
		}

		/// <summary>
		/// Selects which association string AssocQueryString returns; numbering starts at Command =
		/// 1 and each later member is one higher, so Executable is 2.
		/// </summary>
		private enum AssocStr {
			Command = 1,
			Executable,
			FriendlyDocName,
			FriendlyAppName,
			NoOpen,
			ShellNewValue,
			DDECommand,
			DDEIfExec,
			DDEApplication,
			DDETopic,
			InfoTip,
			QuickTip,
			TileInfo,
			ContentType,
			DefaultIcon,
			ShellExtension,
			DropTarget,
			DelegateExecute,
			SupportedUriProtocols,
			Max
		}

		/// <summary>
		/// Uses two calls: the first, with a null buffer, reports the length, and the second fills
		/// a builder of that capacity. A zero length means no executable is associated with
		/// extName, and then shell32.dll is returned instead, so callers still get a file to take
		/// an icon from.
		/// </summary>
		public static string FindAssociatedExecutable(string extName) {
			uint pcchOut = 0;
			AssocQueryString(AssocF.Init_IgnoreUnknown, AssocStr.Executable, extName, null, null, ref pcchOut);
			if (pcchOut == 0) {
				return Environment.ExpandEnvironmentVariables(@"%SystemRoot%\system32\shell32.dll");
			}
			StringBuilder sb = new StringBuilder((int)pcchOut);
			AssocQueryString(AssocF.Init_IgnoreUnknown, AssocStr.Executable, extName, null, sb, ref pcchOut);
			return sb.ToString();
		}

		/// <summary>
		/// ファイルを開くアプリケーションのパスを返す
		/// </summary>
		/// <param name="fileName">開くファイル名</param>
		/// <returns>アプリケーションのパス</returns>
		public static string FindAssociatedCommand(string fileName, string extra) {
			// GetLowerExtension yields "" when the name has no dot, which ends the lookup with an
			// empty command.
			string ext = GetLowerExtension(fileName);

			if (ext.Length == 0 || ext[0] != '.') {
				return string.Empty;
			}

			// 拡張子の関連付けを調べる
			if (ExistClassesRootKey(ext + @"\shell")) {
				// -------------------------------------------------------------------
				// 拡張子に関連付けられて居るファイルタイプのサブキーに
				// shell\open\command このパスが設定されているか
				//
				// サブキー
				// shell\編集\command
				// shell\印刷\command
				// のようなサブキーもある。サブキーは複数ある可能性があるのでDefault値を取得する必要がある。
				// -------------------------------------------------------------------
				return GetShellCommandFromClassesRoot(ext, extra);
			}
			// When the extension has no shell key of its own, its default value names the file
			// type whose shell verbs hold the command; an empty default means no association.
			string fileType = GetDefaultValueFromClassesRoot(ext);
			if (fileType.Length == 0) {
				return string.Empty;
			}

			return GetShellCommandFromClassesRoot(fileType, extra);
		}

		/// <summary>
		/// Searches in a fixed order and returns the first hit. An .htm-like extension gives the
		/// default browser executable. Next come the file type's DefaultIcon (only for a dot-free
		/// type name), a type picked from the extension's OpenWithProgIds, the file type's
		/// DefaultIcon whatever its dots, and the shortest name in the type's OpenWithProgIds. Last
		/// comes the associated executable. A result is either a bare file path or a DefaultIcon
		/// value of the form "file,index".
		/// </summary>
		public static string FindAssociatedIconLocation(string fileName) {
			string ext = GetLowerExtension(fileName);

			if (ext.Length == 0 || ext[0] != '.') {
				return string.Empty;
			}
			string file = string.Empty;

			// IndexOf(".htm") is a substring test, so both ".htm" and ".html" take this branch.
			if (ext.IndexOf(".htm") >= 0) {
				return GetPathToDefaultBrowser();
			}
			var dVal = GetDefaultValueFromClassesRoot(ext);
			// Software\\Classes\\xmlfile\\DefaultIcon
			if (dVal.IndexOf('.') < 0 && ExistClassesRootKey(dVal + @"\DefaultIcon")) {
				return GetDefaultIconFromClassesRoot(dVal);
			}

			if (ExistClassesRootKey(ext + @"\OpenWithProgIds")) {
				using (var o = Registry.ClassesRoot.OpenSubKey(ext + @"\OpenWithProgIds")) {
					var vNames = o.GetValueNames();
					if (vNames.Length > 0) {
						var v = vNames[0];
						foreach (var vn in vNames) {
							// Precedence groups this as (shorter and dot-free) OR contains
							// ".AssocFile." past position 0 OR contains "Windows.", so a later
							// name of the second or third kind replaces v whatever its length.
							// With names ["App.File.1", "abcfile"], v starts as "App.File.1" and
							// becomes "abcfile", which is shorter and has no dot.
							if (v.Length > vn.Length && vn.IndexOf('.') < 0 || vn.IndexOf(".AssocFile.") > 0 || vn.IndexOf("Windows.") >= 0) {
								v = vn;
							}
						}
						// The chosen name must pass the same name test again, so a dotted name
						// such as "App.File.1" that survived the loop is skipped here.
						if (v.IndexOf('.') < 0 || v.IndexOf(".AssocFile.") > 0 || v.IndexOf("Windows.") >= 0) {
							if (ExistClassesRootKey(v + @"\DefaultIcon")) {
								return GetDefaultIconFromClassesRoot(v);
							}
						}
					}
				}
			}
			if (ExistClassesRootKey(dVal + @"\DefaultIcon")) {
				return GetDefaultIconFromClassesRoot(dVal);
			}
			// XmlEditorFile.AssocFile.Xml.14
			// XmlEditorFile.AssocFile.Xml.16
			// Software\\Classes\\.xml\\OpenWithProgIds
			if (ExistClassesRootKey(dVal + @"\OpenWithProgIds")) {
				// Here the shortest value name wins outright; on equal lengths the earlier one
				// stays because the comparison is strict.
				using (var o = Registry.ClassesRoot.OpenSubKey(dVal + @"\OpenWithProgIds")) {
					var vNames = o.GetValueNames();
					if (vNames.Length > 0) {
						var v = vNames[0];
						foreach (var vn in vNames) {
							if (v.Length > vn.Length) {
								v = vn;
							}
						}
						if (ExistClassesRootKey(v + @"\DefaultIcon")) {
							return GetDefaultIconFromClassesRoot(v);
						}
					}
				}
			}

			// Reached when no registry icon source was found; file is still empty here, so the
			// associated executable, or its shell32.dll fallback, becomes the result.
			if (!File.Exists(file)) {
				file = FindAssociatedExecutable(ext);
			}
			return file;
		}

		public static string FindAssociatedCommand(string fileName) => FindAssociatedCommand(fileName, "open");

		/// <summary>
		/// Opens the key read-only only to test that it is there, and closes it at once; a null
		/// from OpenSubKey means the key is absent.
		/// </summary>
		private static bool ExistClassesRootKey(string keyName) {
			var key = Registry.ClassesRoot.OpenSubKey(keyName);
			if (key == null) {
				return false;
			}
			key.Close();
			return true;
		}

		/// <summary>
		/// Reads a key's unnamed default value and returns "" when the key or the value is missing;
		/// the cast expects a string-typed value.
		/// </summary>
		private static string GetDefaultValueFromClassesRoot(string keyName) {
			var key = Registry.ClassesRoot.OpenSubKey(keyName);
			if (key == null) {
				return string.Empty;
			}
			string ret = (string)key.GetValue(string.Empty, string.Empty);
			key.Close();
			return ret;
		}

		/// <summary>
		/// Reads the per-user UserChoice ProgId for the scheme, then that ProgId's open command. A
		/// command that launches through LaunchWinApp.exe is replaced by a path built from the
		/// Application key's AppUserModelID: "Pkg_x!App" becomes
		/// &lt;SystemRoot&gt;\SystemApps\Pkg_x\App.exe. Any other command gives its first quoted
		/// segment, or "" when it has no quotes.
		/// </summary>
		public static string GetPathToDefaultBrowser(string protocol = "http") {
			string urlAssociations = $@"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\{protocol}\UserChoice";
			using (var userKey = Registry.CurrentUser.OpenSubKey(urlAssociations, false)) {
				// Without a user choice for the protocol there is no browser path. The command's
				// first quoted part is taken as the browser path.
				if (userKey == null) {
					return string.Empty;
				}
				var progId = userKey.GetValue("ProgId").ToString();

				using (var shellKey = Registry.ClassesRoot.OpenSubKey($@"{progId}\shell\open\command", false)) {
					string browserPath = (string)shellKey.GetValue(null);
					var ret = reg.Match(browserPath);
					// Microsoft.MicrosoftEdge_8wekyb3d8bbwe!HTTP  MSEdgeMHT
					// %SystemRoot%\system32\LaunchWinApp.exe "shell:AppsFolder\Microsoft.MicrosoftEdge_8wekyb3d8bbwe!MicrosoftEdge" "%1"
					if (Environment.ExpandEnvironmentVariables(browserPath).TrimStart('"').StartsWith(Environment.ExpandEnvironmentVariables(@"%SystemRoot%\system32\LaunchWinApp.exe"), StringComparison.OrdinalIgnoreCase)) {
						using (var appKey = Registry.ClassesRoot.OpenSubKey($@"{progId}\Application", false)) {
							var model = (string)appKey.GetValue("AppUserModelID");
							return $@"{Environment.ExpandEnvironmentVariables(@"%SystemRoot%\SystemApps\")}{model.Replace('!', '\\')}.exe";
						}
					} else {
						return ret.Success ? ret.Value : string.Empty;
					}
				}
			}
		}

		/// <summary>
		/// Each subkey under the user's UrlAssociations is a scheme name such as http or mailto;
		/// reXtp is built from this list once, at type load.
		/// </summary>
		static private string[] EnumUrlProtocols() {
			string urlAssociations = @"Software\Microsoft\Windows\Shell\Associations\UrlAssociations";
			var key = Registry.CurrentUser.OpenSubKey(urlAssociations);
			var ret = key.GetSubKeyNames();
			key.Close();

			return ret;
		}

		/// <summary>
		/// With no verb given, the shell key's default names the default verb, possibly as a comma
		/// list; the first entry is taken, or "open" when that is empty. The result is the command
		/// under shell\&lt;verb&gt;\command, or "" when that key is missing. Example: a shell
		/// default of "edit,print" reads shell\edit\command.
		/// </summary>
		private static string GetShellCommandFromClassesRoot(string fileType, string extra) {

			if (extra.Length == 0) {
				// ClassIDのパス「*/ q: / s: / f: / o: / e: / b:」を除外
				extra = GetDefaultValueFromClassesRoot(fileType + @"\shell").Split(',')[0];
				if (extra.Length == 0) {
					extra = "open";
				}
			}

			return GetDefaultValueFromClassesRoot(fileType + @"\shell\" + extra + @"\command");
		}

		/// <summary>
		/// A DefaultIcon value such as "%SystemRoot%\x.dll,N" comes back expanded with its ",N"
		/// suffix kept for callers to split.
		/// </summary>
		private static string GetDefaultIconFromClassesRoot(string fileType) {
			return Environment.ExpandEnvironmentVariables(GetDefaultValueFromClassesRoot(fileType + @"\DefaultIcon"));
		}

		/// <summary>
		/// Asks shell32 for one icon at the given index of the file; the handles come back through
		/// the out parameters and belong to the caller.
		/// </summary>
		[DllImport("shell32.dll", CharSet = CharSet.Auto)]
		public static extern int ExtractIconEx(
				[MarshalAs(UnmanagedType.LPTStr)] String file,
				int index,
				out IntPtr largeIconHandle,
				out IntPtr smallIconHandle,
				int icons
		);

		[DllImport("User32.dll")]
		static extern bool DestroyIcon(IntPtr hIcon);

		/// <summary>
		/// Extracts the large and the small icon at iconIndex; if either handle is missing, both
		/// are released and the pair is taken from imageres.dll at index 11 instead. Each handle is
		/// cloned into a managed Icon before DestroyIcon, because Icon.FromHandle does not take
		/// ownership and its handle is gone once destroyed. bLarge picks which clone is returned.
		/// </summary>
		public static Icon GetIconImage(string path, int iconIndex, bool bLarge) {
			//アイコン
			Icon[] icons = new Icon[2];

			//大きいアイコンと小さいアイコンのハンドルを受け取るポインタを宣言する
			IntPtr large = IntPtr.Zero;
			IntPtr small = IntPtr.Zero;

			ExtractIconEx(path, iconIndex, out large, out small, 1);
			if (large == IntPtr.Zero || small == IntPtr.Zero) {
				DestroyIcon(large);
				DestroyIcon(small);
				ExtractIconEx(Environment.ExpandEnvironmentVariables(@"%SystemRoot%\system32\imageres.dll"), 11, out large, out small, 1);
			}

			//アイコンハンドルからSystem.Drawing.Iconのインスタンスを作成する
			icons[0] = (Icon)Icon.FromHandle(large).Clone();
			icons[1] = (Icon)Icon.FromHandle(small).Clone();

			DestroyIcon(large);
			DestroyIcon(small);

			return bLarge ? icons[0] : icons[1];
		}

		/// <summary>
		/// Mirrors the shell's SHFILEINFO, with 260 characters for the display name and 80 for the
		/// type name; Marshal.SizeOf of this layout is passed as cbSizeFileInfo.
		/// </summary>
		private struct SHFILEINFO {
		    public IntPtr hIcon;
		    public IntPtr iIcon;
		    public uint dwAttributes;
		    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
		    public string szDisplayName;
		    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
		    public string szTypeName;
		}
		[DllImport("shell32.dll")]
		private static extern IntPtr SHGetFileInfo(
		    string pszPath,
		    uint dwFileAttributes,
		    ref SHFILEINFO psfi,
		    uint cbSizeFileInfo,
		    uint uFlags);

		//定数
		private const uint SHGFI_ICON = 0x100;
		private const uint SHGFI_ICONLOCATION = 0x1000;
		private const uint SHGFI_LARGEICON = 0; // 'Large icon
		private const uint SHGFI_SMALLICON = 0x1; // 'Small icon

		/// <summary>
		/// Returns an icon image for a path. A .lnk is resolved first: an icon file named in its
		/// IconLocation wins, otherwise the target replaces path. A non-UNC .exe gives its embedded
		/// icon, and other existing non-UNC files go to SHGetFileInfo. UNC paths that reach the
		/// end, and missing files, yield null.
		/// </summary>
		public static ImageSource GetFileIconFromSHGetFileInfo(string path) {
			var ext = GetLowerExtension(path);
			if (".lnk" == ext) {
				WshShell shell = new WshShell();
				var sc = (IWshShortcut)shell.CreateShortcut(path);
				var il = sc.IconLocation;
				path = sc.TargetPath;
				// IconLocation has the form "file,index"; an empty file part leaves the target's
				// icon to be found below.
				var iconFile = il.Split(',')[0];//"C:\\windows\\system32\\ieframe.dll"
				int iconIndex = Convert.ToInt32(il.Split(',')[1]);//"0"
				if (!string.IsNullOrEmpty(iconFile)) {
					return Imaging.CreateBitmapSourceFromHIcon(
						  GetIconImage(Environment.ExpandEnvironmentVariables(iconFile), iconIndex, bLarge: true).Handle,
						  Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
				} else if (!path.StartsWith("\\\\") && !File.Exists(path)) {
					// A missing target under "Program Files (x86)" is looked up again under
					// "Program Files".
					path = path.Replace("Program Files (x86)", "Program Files");
				}
				ext = GetLowerExtension(path);
			}
			if (!path.StartsWith("\\\\") && ".exe" == ext) {
				return Imaging.CreateBitmapSourceFromHIcon(
					  Icon.ExtractAssociatedIcon(path).Handle,
					  Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
			}
			SHFILEINFO shfi = new SHFILEINFO();
			IntPtr ret = IntPtr.Zero;
			if (!path.StartsWith("\\\\") && File.Exists(path)) {
				ret =
					SHGetFileInfo(path,
					0,
					ref shfi,
					(uint)Marshal.SizeOf(shfi),
					SHGFI_ICON);
			}
			if (ret != IntPtr.Zero) {
				var image = Imaging.CreateBitmapSourceFromHIcon(
					  shfi.hIcon,
					  Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
				// SHGFI_ICON gives the caller ownership of hIcon, so it is destroyed once the
				// bitmap has been built from it.
				DestroyIcon(shfi.hIcon);
				return image;
			}
			return null;
		}

		/// <summary>
		/// Uses the icon of the extension's associated executable, or of the file itself when that
		/// executable is missing and the path is not UNC; the shell32.dll icon at index 0 is used
		/// only when no file name remains.
		/// </summary>
		public static ImageSource GetFileIconFromFile(string path) {


			var file = FindAssociatedExecutable(GetLowerExtension(path));
			if (!path.StartsWith("\\\\") && !File.Exists(file)) {
				file = path;
			}
			if (!string.IsNullOrEmpty(file)) {
				return Imaging.CreateBitmapSourceFromHIcon(
					  Icon.ExtractAssociatedIcon(file).Handle,
					  Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
			} else {
				return Imaging.CreateBitmapSourceFromHIcon(
				  GetIconImage(Environment.ExpandEnvironmentVariables(@"%SystemRoot%\system32\shell32.dll"), 0, bLarge: true).Handle,
				  Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
			}
		}

		/// <summary>
		/// iconLocation is a [file, index] pair, as produced by GetFileIconLocation and the il*
		/// fields; the index string is parsed with Convert.ToInt32.
		/// </summary>
		public static ImageSource GetFileIconFromPath(string[] iconLocation) {
			if (iconLocation == null) {
				return null;
			}

			return Imaging.CreateBitmapSourceFromHIcon(
				  GetIconImage(iconLocation[0], Convert.ToInt32(iconLocation[1]), bLarge: true).Handle,
				  Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
		}


		/// <summary>
		/// Returns a [file, index] pair. Existing folders get ilLF when local, or ilNF when UNC
		/// (checked with the short default timeout). .ico and .exe files are their own icon at
		/// index 0, .dll and .bat files get fixed shell icons, and everything else goes to
		/// GetFileIconLocationFromFile, which hands a .lnk's target back here. Any exception is
		/// shown as a balloon tip and ilNA is returned.
		/// </summary>
		public static string[] GetFileIconLocation(string path) {
			try {
				if (!path.StartsWith("\\\\")) {
					if (Directory.Exists(path)) {
						return ilLF;
					}
				} else {
					if (DirectoryExists(path)) {
						return ilNF;
					}
				}

				switch (GetLowerExtension(path)) {
					case ".ico":
						return new string[] { path, "0" };
					case ".exe":// file, 0
						return new string[] { path, "0" };
					case ".dll":
						return ilDll;
					case ".bat":
						return ilBat;
				}

				return GetFileIconLocationFromFile(path);
			}
			catch (Exception ex) {
				MainWindow.ShowExceptionBalloonTip(ex, System.Windows.Forms.ToolTipIcon.Error, path);
			}
			return ilNA;
		}

		/// <summary>
		/// Resolves what a shortcut points to: a .lnk gives its expanded target (with the Program
		/// Files retry), and a .url or .website gives the URL key of its InternetShortcut section,
		/// or "" when that key is absent. Any other path comes back unchanged.
		/// </summary>
		public static string _GetTargetPath(string path) {
			string ext = GetLowerExtension(path);
			if (".lnk" == ext) {
				WshShell shell = new WshShell();
				var sc = (IWshShortcut)shell.CreateShortcut(path);
				var tp = Environment.ExpandEnvironmentVariables(sc.TargetPath);
				if (!FileExists(tp)) {
					tp = tp.Replace("Program Files (x86)", "Program Files");
				}
				return tp;
			} else if (".url" == ext || ".website" == ext) {
				return new IniFile(path).GetValue("InternetShortcut", "URL", "");
			}
			return path;
		}

		/// <summary>
		/// The constructor uses this to build piTarget from pathAct.
		/// </summary>
		public string GetTargetPath() {
			return _GetTargetPath(pathAct);
		}

		/// <summary>
		/// For a .lnk, an existing icon file named in IconLocation wins: "\"C:\x\a.dll\",3" gives
		/// [C:\x\a.dll, "3"]; otherwise the target's icon location is used. Other files take
		/// FindAssociatedIconLocation's result: a bare .exe gives index 0. A DefaultIcon value such
		/// as "C:\x\i.dll,3" has extension ".dll,3", so it matches neither test and fails
		/// FileExists. It is then split at its last comma below into [C:\x\i.dll, "3"].
		/// </summary>
		public static string[] GetFileIconLocationFromFile(string path) {
			string ext = GetLowerExtension(path);

			if (".lnk" == ext) {
				WshShell shell = new WshShell();
				var sc = (IWshShortcut)shell.CreateShortcut(path);
				var il = Environment.ExpandEnvironmentVariables(sc.IconLocation);

				path = Environment.ExpandEnvironmentVariables(sc.TargetPath);
				ext = GetLowerExtension(path);
				if (!FileExists(path)) {
					path = path.Replace("Program Files (x86)", "Program Files");
				}

				int idx = il.LastIndexOf(',');
				if (idx > 0) {
					// Icon Location EX ""path",0"
					// Icon Location file > next
					string sIconFile = il.SubstringBeforeIndex(idx).Trim('"');
					int nIconIdx = (idx < 0) ? 0 : Convert.ToInt32(il.Substring(idx + 1));
					if (FileExists(sIconFile)) {
						return new string[] { sIconFile, nIconIdx.ToString() };
					}
				}

				return GetFileIconLocation(path);

			} else if (".exe" == ext) {

				return new string[] { path, "0" };

			}

			string proc = FindAssociatedIconLocation(path);
			string procExt = GetLowerExtension(proc);
			if (".exe" == procExt) {
				return new string[] { proc, "0" };
			} else if (".dll" != procExt) {

				// SystemRoot%\system32\rundll32.dll,FileProtocolHandler path % 1
				if (FileExists(proc)) {
					// An existing icon source that is neither .exe nor .dll, such as a plain .ico,
					// gives way to the extension's associated executable when that executable
					// exists.
					string strCmd = FindAssociatedExecutable(ext).Trim('"');
					if (FileExists(strCmd)) {
						return new string[] { strCmd, "0" };
					}
				}
			}

			// %SystemRoot%\system32\shell32.dll,71
			int idx2 = proc.LastIndexOf(',');
			// Splits "file,index" at the last comma; the index is 0 when there is no comma.
			string sFile = proc.SubstringBeforeIndex(idx2).Trim('"');
			int nIdx = (idx2 < 0) ? 0 : Convert.ToInt32(proc.Substring(idx2 + 1));
			if (!FileExists(sFile)) {
				// A bare file name such as "shell32.dll" is looked for in system32; if neither
				// form exists, ilNA is returned.
				sFile = Environment.ExpandEnvironmentVariables(@"%SystemRoot%\system32\") + sFile;
			}
			if (FileExists(sFile)) {
				return new string[] { sFile, nIdx.ToString() };
			}

			return PathInfo.ilNA;
		}

		/// <summary>
		/// Last PathInfo built by processPathList.
		/// </summary>
		public static PathInfo piCur = null;
		/// <summary>
		/// When false, DecodeUrl returns its input unchanged, so URLs keep their %-escapes.
		/// </summary>
		public static bool UrlDecode = true;
		/// <summary>
		/// SharePointClipboardBoth and TargetClipboardBoth choose which layout getCopyPath
		/// produces.
		/// </summary>
		public static bool SharePointClipboardBoth = true;
		public static bool TargetClipboardBoth = true;
		/// <summary>
		/// Default modes: SharePoint is 0 (follow the input's form), 1 (path form) or 2 (URL form),
		/// as read by getFile and getFolder. LinkDescription 0 and 2 mean the file and 1 the
		/// folder, as read by getExecPath. processPathList keys its entries with this SharePoint
		/// value.
		/// </summary>
		public static int SharePoint = 1;
		public static int LinkDescription = 1;
		/// <summary>
		/// Scheme list built from the protocols registered for the current user, plus "file", matched
		/// only where "://" follows. This runs once, in the static initialiser, so protocols
		/// registered later are not recognised until restart.
		/// </summary>
		public static Regex reXtp = new Regex($@"({string.Join("|", EnumUrlProtocols().Append("file"))})(?=://)", RegexOptions.Compiled | RegexOptions.IgnoreCase);

		/// <summary>
		/// Equality and hashing use only path, so two entries with the same path form are equal
		/// even when one came from a URL.
		/// </summary>
		public override bool Equals(object obj) {
			var other = obj as PathInfo;
			return other != null &&
				   path == other.path;
		}

		public override int GetHashCode() {
			return path.GetHashCode();
		}


		/// <summary>
		/// Applies each enabled conversion rule from the settings in list order, each one seeing
		/// the previous result; regex rules ignore case, and plain rules use String.Replace, which
		/// is case-sensitive.
		/// </summary>
		private static string PathConv(string path) {
			var sres = path;

			foreach (var c in App.appSettings.listConverts) {
				if (c.Enable) {
					if (c.RegExp) {
						sres = Regex.Replace(sres, c.Source, c.Destination, RegexOptions.IgnoreCase);
					}
					else {
						sres = sres.Replace(c.Source, c.Destination);
					}
				}
			}
			return sres;
		}

		/// <summary>
		/// Matches a last path segment that holds a dot and ends in extension characters:
		/// "\\srv\s\doc.txt" matches "\doc.txt", and "C:\dir" does not match. reFileUrl also allows
		/// '?', so "/a.pdf?web=1" matches it but not reFilePath.
		/// </summary>
		public static Regex reFilePath = new Regex(@"[\/\\][^\/\\]+\.[a-z0-9_!$#%&'()=~^@{}[\]+\-;]+$", RegexOptions.Compiled | RegexOptions.IgnoreCase);
		public static Regex reFileUrl = new Regex(@"[\/\\][^\/\\]+\.[a-z0-9_!$#%&'()=~^@{}[\]+\-;?]+$", RegexOptions.Compiled | RegexOptions.IgnoreCase);
		/// <summary>
		/// Interpolating the Regex reXtp inserts its pattern text (Regex.ToString), so reXtp must
		/// be initialised above this line. The alternatives are: a URL or UNC path wrapped in tabs,
		/// quotes or angle brackets; a bare URL; a bare UNC path; a drive path; and a quoted drive
		/// path.
		/// </summary>
		public static string repPathUrl = $@"[\t<""]+(({reXtp}://[^\t<>""\r\n]+?)|(\\\\[^\t<>""\r\n]+[^\t<>""\r\n]+?))+[\t>""]+|{reXtp}://[^\t<>\r\n]+|\\\\[^\t<>\r\n]+[^\t<>\r\n]+|[a-z]:[^\t<>""\r\n]+|[""\t<]+[a-z]:[^\t<>\r\n]+["" \s\t>]+";
		public static Regex rePathUrl = new Regex(repPathUrl, RegexOptions.Compiled | RegexOptions.IgnoreCase);
		/// <summary>
		/// Format template: {0} is the server name pattern and {1} the port text. The plain
		/// alternative captures the host in group 1 and the site path in group 2, and the
		/// angle-bracketed one uses groups 3 and 4. The path needs at least one directory segment
		/// before the rest.
		/// </summary>
		public static string repSharePointFormat = @"(?:https?://|\\\\)({0}){1}(?:(?:@[0-9a-z\\-]+)?[\\/]DavWWWRoot)?(?:/:[a-z]:/[a-z])?[\\/]([a-z0-9\\-\\._]+[\\/][^\t<>]+)|<(?:https?://|\\\\)({0}){1}(?:(?:@[0-9a-z\\-]+)?[\\/]DavWWWRoot)?[\\/]([a-z0-9\\-\\._]+[\\/][^\t<>]+)>";
		///#(?:https?://|\\\\){your.sharepoint:port}(?:@ssl)?[\\/]:#DavWWWRoot[\\/]{1~2dir/fname.ext}##file for formated.
		//##<(?:https?://|\\\\){your.sharepoint:port}(?:@ssl)?[\\/]:#DavWWWRoot[\\/]{1~2dir/fname.ext}>
		public static Regex reSharePointCommandPath = new Regex(@"(?:[^\t<>]+=/)([a-z0-9\\-\\._]+/[^\?&\t<>]+)[\?&\t<>]*", RegexOptions.Compiled | RegexOptions.IgnoreCase);
		/// <summary>
		/// Finds a line break followed by one or more "&gt; " quote markers between two characters,
		/// and keeps those characters as pre and post; post must not be the start of a path or URL.
		/// </summary>
		public static Regex reMailQuotationMark = new Regex($@"(?<pre>.)(?:\s?\r?\n(?:>\s)+)+(?<post>(?!{repPathUrl}).)", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Multiline);
		/// <summary>
		/// Matches mail addresses with an optional "email:" or "e-mail:" prefix; each side of the @
		/// needs at least one dot-separated label before its last one.
		/// </summary>
		public static Regex reMailAdr = new Regex(@"(e-?mail\:)?([a-z0-9]+\.)+[a-z0-9]+@([a-z0-9]+\.)+[a-z0-9]+", RegexOptions.Compiled | RegexOptions.IgnoreCase);
		/// <summary>
		/// Matches a lone \n, one that has no \r before it.
		/// </summary>
		public static Regex reLineFeed = new Regex(@"(?<!\r)\n", RegexOptions.Compiled | RegexOptions.IgnoreCase);
		/// <summary>
		/// Greedy, so it spans from the first &lt; or " to the last &gt; or ", and any quoting or
		/// bracketing anywhere in the text counts.
		/// </summary>
		public static Regex reQuoted = new Regex("[<\"].*[>\"]", RegexOptions.Compiled | RegexOptions.IgnoreCase);
		/// <summary>
		/// Matches csf, e and web parameters after the '?', together with any leading '&amp;': in
		/// "a.pdf?csf=1&amp;web=1&amp;e=xy" it finds "csf=1", "&amp;web=1" and "&amp;e=xy".
		/// </summary>
		public static Regex reSharePointParam = new Regex(@"(?<=\?.*?)&?(?:csf|e|web)=[^&]+", RegexOptions.Compiled | RegexOptions.IgnoreCase);

		/// <summary>
		/// Icon locations as [file, index string] pairs for GetIconImage, expanded once at type
		/// load.
		/// </summary>
		public static string[] ilDll = new string[] { Environment.ExpandEnvironmentVariables(@"%SystemRoot%\system32\shell32.dll"), "72" };
		public static string[] ilBat = new string[] { Environment.ExpandEnvironmentVariables(@"%SystemRoot%\system32\imageres.dll"), "63" };
		public static string[] ilLF = new string[] { Environment.ExpandEnvironmentVariables(@"%SystemRoot%\system32\imageres.dll"), "3" };
		public static string[] ilNF = new string[] { Environment.ExpandEnvironmentVariables(@"%SystemRoot%\system32\shell32.dll"), "275" };
		public static string[] ilNA = new string[] { Environment.ExpandEnvironmentVariables(@"%SystemRoot%\system32\shell32.dll"), "0" };
		public static string[] ilCB = new string[] { Environment.ExpandEnvironmentVariables(@"%SystemRoot%\system32\shell32.dll"), "260" };
		public static string[] ilLK = new string[] { Environment.ExpandEnvironmentVariables(@"%SystemRoot%\system32\shell32.dll"), "263" };
		public static string[] ilEx = new string[] { Environment.ExpandEnvironmentVariables(@"%SystemRoot%\explorer.exe"), "0" };
		/// <summary>
		/// Holds the default browser as it was found at type load; a later change of browser is not
		/// seen.
		/// </summary>
		public static string[] ilBr = new string[] { GetPathToDefaultBrowser(), "0" };

		/// <summary>
		/// Colours are ARGB with the alpha in the top byte; fromColorValue reinterprets the uint as
		/// an int and colConv copies the channels into a WPF colour. The underscore variants are
		/// the lighter brushes PathInfoInfo uses when the target does not exist. brushCb, brushSpEx
		/// and brushSpBr are the same instances as the brushes they are assigned from.
		/// </summary>
		public static SolidColorBrush brushEx = new SolidColorBrush(colConv(fromColorValue(0x99F7F9C5)));
		public static SolidColorBrush brushBr = new SolidColorBrush(colConv(fromColorValue(0x99D5F1F9)));
		public static SolidColorBrush brushSp = new SolidColorBrush(colConv(fromColorValue(0x99CCF3D7)));
		public static SolidColorBrush brushCb = brushSp;
		public static SolidColorBrush brushEx_ = new SolidColorBrush(colConv(fromColorValue(0x99FFFFDF)));
		public static SolidColorBrush brushBr_ = new SolidColorBrush(colConv(fromColorValue(0x99EFFFFF)));
		public static SolidColorBrush brushSp_ = new SolidColorBrush(colConv(fromColorValue(0x99E6FFF1)));
		public static SolidColorBrush brushCb_ = brushSp_;
		public static SolidColorBrush brushSpEx = brushEx;
		public static SolidColorBrush brushSpBr = brushBr;
		public static SolidColorBrush brushBrMenu = new SolidColorBrush(colConv(fromColorValue(0xBBEFFFFF)));
		public static SolidColorBrush brushApMenu = new SolidColorBrush(colConv(fromColorValue(0xBBE6FFF1)));

		/// <summary>
		/// Built at type load from the il* pairs, which therefore have to be declared above.
		/// </summary>
		public static ImageSource icoEx = Imaging.CreateBitmapSourceFromHIcon(
				  GetIconImage(ilEx[0], Convert.ToInt32(ilEx[1]), bLarge: true).Handle,
				  Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
		public static ImageSource icoBr = Imaging.CreateBitmapSourceFromHIcon(
				  GetIconImage(ilBr[0], Convert.ToInt32(ilBr[1]), bLarge: true).Handle,
				  Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
		public static ImageSource icoLF = Imaging.CreateBitmapSourceFromHIcon(
				  GetIconImage(ilLF[0], Convert.ToInt32(ilLF[1]), bLarge: true).Handle,
				  Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
		public static ImageSource icoNF = Imaging.CreateBitmapSourceFromHIcon(
				  GetIconImage(ilNF[0], Convert.ToInt32(ilNF[1]), bLarge: true).Handle,
				  Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
		public static ImageSource icoCb = Imaging.CreateBitmapSourceFromHIcon(
				  GetIconImage(ilCB[0], Convert.ToInt32(ilCB[1]), bLarge: true).Handle,
				  Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
		public static ImageSource icoLK = Imaging.CreateBitmapSourceFromHIcon(
				  GetIconImage(ilLK[0], Convert.ToInt32(ilLK[1]), bLarge: true).Handle,
				  Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

		/// <summary>
		/// Per-button view of a parent PathInfo. FileFolder 2 selects the file form and any other
		/// value the folder form; SharePoint is the mode as in getFile; spOtherButton asks for the
		/// opposite form. The result is execPath, an icon and a brush, and the brush is faded when
		/// the target is missing.
		/// </summary>
		public class PathInfoInfo
		{
			public int FileFolder;
			public int SharePoint;
			public bool spOtherButton;

			public bool isExists;
			public string execPath;
			public string[] iconLocation;
			public ImageSource ico;
			public SolidColorBrush brush;

			public PathInfo parent;
			public PathInfoInfo(ref PathInfo parent, int FileFolder, int SharePoint, bool spOtherButton) {
				this.FileFolder = FileFolder;
				this.SharePoint = SharePoint;
				this.spOtherButton = spOtherButton;
				this.parent = parent;
				// Starts from the parent's result and is recomputed below only for the cases that
				// check the path form.
				this.isExists = parent.isExists;

				// bp: this button shows the path form (a plain path, a server item in mode 1, or
				// mode 0 with path input). bx: the same test for the URL form.
				bool bp = ((!parent.isSharePoint && parent.isPath) || (parent.isSharePoint && (SharePoint == 1)) || ((SharePoint == 0) && parent.isOrgPath));
				bool bx = ((!parent.isSharePoint && parent.isXtp) || (parent.isSharePoint && (SharePoint == 2)) || ((SharePoint == 0) && parent.isOrgXtp));

				// (!spOtherButton) == bp equals bp for the main button and its negation for the
				// other one, and a shortcut given as a path always takes this branch. Example: a
				// server item in mode 2 with spOtherButton true has bp false, so the other button
				// gets the UNC path.
				if ((!spOtherButton == bp) || (parent.isShortcut && parent.isPath)) {
					this.execPath = FileFolder == 2 ? parent.path : parent.folderPath;
					// Files reuse the parent's icon location; folders get the UNC or the local
					// folder icon, chosen by a leading \\.
					this.iconLocation = parent.isFile && FileFolder == 2 ? parent.iconLocation : parent.path.StartsWith("\\\\") ? ilNF : ilLF;
					this.ico = parent.isFile && FileFolder == 2 ? Imaging.CreateBitmapSourceFromHIcon(
						  GetIconImage(parent.iconLocation[0], Convert.ToInt32(parent.iconLocation[1]), bLarge: true).Handle,
						  Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions()) : parent.path.StartsWith("\\\\") ? icoNF : icoLF;
					brush = brushEx;
				} else if ((!spOtherButton == bx) || (parent.isShortcut && parent.isXtp)) {
					this.execPath = FileFolder == 2 ? parent.url : parent.folderUrl;
					this.iconLocation = parent.isFile && FileFolder == 2 ? parent.iconLocation : ilBr;
					this.ico = parent.isFile && FileFolder == 2 ? Imaging.CreateBitmapSourceFromHIcon(
						  GetIconImage(parent.iconLocation[0], Convert.ToInt32(parent.iconLocation[1]), bLarge: true).Handle,
						  Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions()) : icoBr;
					brush = brushBr;
				}
				// Existence is rechecked on the path form shown, and on the path form of every
				// server item, with the short default timeout for UNC paths.
				if (!spOtherButton == bp || parent.isSharePoint) {
					string ep = FileFolder == 2 ? parent.path : parent.folderPath;
					this.isExists = DirectoryExists(ep) || FileExists(ep);
				}

				// 有効かつExistsチェック
				if ((!spOtherButton == bp) || (parent.isShortcut && parent.isPath)) {
					brush = isExists ? brushEx : brushEx_;
				} else if ((!spOtherButton == bx) || (parent.isShortcut && parent.isXtp)) {
					brush = isExists ? brushBr : brushBr_;
				}
			}
		}



		/// <summary>
		/// Counts from the last processPathList over successful entries only; nUncFolder and
		/// nUncFile count every entry flagged isFolder or isFile, local or UNC.
		/// </summary>
		public static int nXtp = 0;
		public static int nPath = 0;
		public static int nSharePoint = 0;
		public static int nUncFolder = 0;
		public static int nUncFile = 0;
		/// <summary>
		/// The first pattern matches a run of backslashes that ends in a quote, the second the
		/// trailing backslashes; both are used by EncodeCommandLineValue.
		/// </summary>
		private readonly static Regex _commandLineEscapePattern = new Regex(@"(\\*)""");
		private readonly static Regex _lastBackSlashPattern = new Regex(@"(\\+)$");
		/// <summary>
		/// listPathInfo maps each entry's file form, getExecPath(0, SharePoint), to the first
		/// PathInfo that produced it; cpPathInfo keeps every input string with its PathInfo,
		/// failures included.
		/// </summary>
		public static OrderedDictionary listPathInfo = null;
		public static MatchCollection mPathUrl = null;
		public static List<KeyValuePair<string, PathInfo>> cpPathInfo = null;

		public string pathOrg; //'org is original path/URL, ''act is actual path/URL, "path" is path, "url" is URL.
		public string pathAct; //PathConv(pathOrg_Clean()) 


		public string path;
		public string url;
		public string folderPath;
		public string folderUrl;
		public string fileName;

		public bool isXtp;
		public bool isPath;
		public bool isSharePoint;
		public bool isFolder;
		public bool isFile;
		public bool isUnc;
		public bool isLocal;
		public bool isLocalFile;
		public bool isLocalFolder;
		public bool isUncFile;
		public bool isUncFolder;

		public string[] iconLocation;

		public bool isOrgXtp;
		public bool isOrgPath;
		public bool succeed;
		public bool isExists;
		public bool isShortcut;
		public PathInfo piTarget;
		/// <summary>
		/// Order matters: conversion rules run before the URL test, slash direction follows that
		/// test, and decoding and server matching work on the normalised text. A UriFormatException
		/// ends construction early with succeed false, and every flag after that point stays false
		/// and iconLocation null.
		/// </summary>
		public PathInfo(string pathOrg) {
			pathOrg = PathConv(pathOrg);
			this.succeed = false;
			this.pathOrg = pathOrg.Trim();
			// reXtp is not anchored, so a known scheme followed by "://" anywhere in the text
			// marks it as a URL.
			this.isOrgXtp = reXtp.IsMatch(this.pathOrg);
			this.isOrgPath = !this.isOrgXtp;

			if (this.isOrgPath) {
				this.pathOrg = this.pathOrg.Replace('/', '\\');
			}
			if (this.isOrgXtp) {
				this.pathOrg = this.pathOrg.Replace('\\', '/');
			}

			// Strips surrounding quotes, angle brackets and whitespace that come along with pasted
			// text.
			this.pathAct = this.pathOrg.Trim('"', '<', '>', ' ', '\r', '\n', '\t');
			if (this.isOrgXtp) {
				// Double-encoded text resolves fully over the two passes: "a%2520b" becomes
				// "a%20b" and then "a b".
				this.pathAct = DecodeUrl(this.pathAct);
			}
			// 二回行う。そうしないと一回でパスになる。
			if (this.isOrgXtp) {
				this.pathAct = DecodeUrl(this.pathAct);
			}
			bool pathFormat = reFilePath.IsMatch(this.pathAct);
			// When the value does not end in a file-like segment, the extension stays empty and it
			// is never treated as a shortcut.
			string ext = string.Empty;
			if (pathFormat) {
				ext = GetLowerExtension(pathAct);
			}
			this.isShortcut = ".lnk" == ext || ".url" == ext || ".website" == ext;
			// For a shortcut given as a path, piTarget is a second PathInfo built for the resolved
			// target, or this entry itself when nothing resolves; for every other entry it stays
			// null.
			if (this.isShortcut && this.isOrgPath) {
				this.piTarget = new PathInfo(GetTargetPath());
				if (this.piTarget.pathAct == "") {
					this.piTarget = this;
				}
			}

			MatchCollection mSharePoint = null;

			var servers = new List<SharePointServer>(App.appSettings.listSharePointServers);
			// The online entry goes into a copy, so the settings list stays as it is. The loop
			// stops at the first server that matches, so the online entry is always tried first.
			servers.Insert(0, SharePointServer.spServerOnline);  // オンラインを、先頭におく・・・
			SharePointServer spServer = null;
			foreach (var sv in servers) {
				// Server names have '-' and '.' escaped unless the entry is marked RegExp; the
				// port text is built with ':' for URL input and '@' for path input.
				var repSp = string.Format(repSharePointFormat,
						sv.RegExp ? sv.ServerName : Regex.Replace(sv.ServerName, @"([\-.])", "\\$1"),
						sv.getPortNumber(this.isOrgXtp ? ':' : '@'));
				mSharePoint = Regex.Matches(this.pathOrg, repSp, RegexOptions.IgnoreCase);
				if (mSharePoint != null && mSharePoint.Count > 0) {
					spServer = sv;
					break;
				}
			}

			// True here whenever a server entry matched; the .aspx command case clears it further
			// down.
			this.isSharePoint = spServer != null;
			if (!this.isSharePoint && this.isOrgXtp && !reQuoted.IsMatch(this.pathOrg) && this.pathOrg.Contains(' ')) {
				this.pathAct = pathAct.SubstringBeforeAny(" ");
			}
			// Both forms start from pathAct and differ only in slash direction until the server
			// branch rebuilds them.
			this.path = this.url = this.pathAct;
			this.path = this.path.Replace('/', '\\');
			this.url = this.url.Replace('\\', '/');

			bool bSharePointCommand = false;

			if (this.isSharePoint) {
				// Finds the highest-numbered successful group, which is the site path of whichever
				// alternative matched; the host is in the group just before it.
				int l = mSharePoint[0].Groups.Count - 1;
				for (; l > 0; l--) {
					if (mSharePoint[0].Groups[l].Success) {
						break;
					}
				}

				string cmdFilePath = mSharePoint[0].Groups[l].Value; // SharePointのパスから
				if (this.isOrgXtp) {
					cmdFilePath = DecodeUrl(cmdFilePath).SubstringBeforeAny("\n\r");
				}
				string url_org = cmdFilePath;
				bool IgnoreQuery = cmdFilePath.IndexOf(".aspx?") >= 0;
				// Three outcomes. If a path is found in a query value, it replaces both forms.
				// Otherwise a URL that is not an .aspx page loses its query. Otherwise an .aspx
				// page becomes a command entry: it is treated as a URL only, with an empty path
				// and isSharePoint cleared.
				var m = reSharePointCommandPath.Match(cmdFilePath);
				if (m.Success) {
					this.url = url_org = cmdFilePath = m.Groups[1].Value; // 「?」が含まれていた場合は、「?」以後を除外したパスを検出
				} else if (this.isOrgXtp && !IgnoreQuery) {
					cmdFilePath = cmdFilePath.SubstringBeforeAny("?");
				} else if (IgnoreQuery) {
					// SharePoint_14.000.6141_Server_Site_FeatureUpgrade.pdf?csf=1&web=1&e=8yUsdi
					bSharePointCommand = true;
				}

				string host = mSharePoint[0].Groups[l - 1].Value; // SharePointのサーバ名からパスを生成
				this.path = bSharePointCommand ? string.Empty : @"\\" + host
							+ spServer.getPortNumber('@') + @"\DavWWWRoot\" + cmdFilePath.Replace('/', '\\');
				this.url = bSharePointCommand ? this.url : spServer.getXtp() + "://" + host
							+ spServer.getPortNumber(':') + @"/" + url_org.Replace('\\', '/');
				this.succeed = true;
				this.isSharePoint = !bSharePointCommand;
			}
			else {
				try {
					Uri uriResult = new Uri(this.pathAct.Replace('\\', '/'));
					this.succeed = uriResult.IsAbsoluteUri;
				}
				catch (UriFormatException) {
					this.succeed = false;
					return;
				}
			}
			// Server items end as both URL and path, command entries as URL only, and everything
			// else keeps its input kind.
			this.isXtp = (this.isSharePoint || this.isOrgXtp) || bSharePointCommand;
			this.isPath = (this.isSharePoint || this.isOrgPath) && !bSharePointCommand;
			pathFormat = reFilePath.IsMatch(this.path);
			// isLocalFile, isLocalFolder, isUncFile and isUncFolder keep these pattern-based
			// values. Only isFolder and isFile are replaced below by the directory check, under
			// which a missing path counts as a file.
			this.isFolder = this.isPath && !pathFormat;
			this.isFile = this.isPath && pathFormat;
			this.isUnc = this.isPath && this.path.StartsWith("\\\\");
			this.isLocal = this.isPath && !this.isUnc;

			this.isUncFile = this.isUnc && this.isFile;
			this.isUncFolder = this.isUnc && this.isFolder;
			this.isLocalFile = this.isLocal && this.isFile;
			this.isLocalFolder = this.isLocal && this.isFolder;

			if (this.isPath) {
				this.isFolder = DirectoryExists(this.path);
				this.isFile = !isFolder;
			}

			// URLs are never checked and count as existing; UNC checks use the short default
			// timeout.
			this.isExists = this.isPath ? FileExists(this.path) || DirectoryExists(this.path) : true;

			// The last file-like segment without its slashes; "" for folders and URLs.
			this.fileName = !this.isFile ? string.Empty : reFilePath.Match(this.path).Value.Trim('/', '\\');

			// folderPath drops the last file-like segment. folderUrl does the same on url with
			// reFileUrl, so a query after the file name goes too.
			this.folderPath = !this.isPath ? string.Empty : (this.isFolder ? this.path : reFilePath.Replace(this.path, string.Empty)).Replace('/', '\\');
			this.folderUrl = (this.isFolder ? this.url : reFileUrl.Replace(this.url, string.Empty)).Replace('\\', '/');

			this.iconLocation = !this.isPath ? null :
								this.isFolder ? this.isLocal ? ilLF : ilNF :
								GetFileIconLocation(this.path);
		}
		/// <summary>
		/// Rechecks folder, file and existence with a longer UNC timeout, refreshes iconLocation
		/// when the target exists, and returns the new isExists.
		/// </summary>
		public bool isExistsTimeout(int timeout = 500) {
			if (this.isPath) {
				this.isFolder = DirectoryExists(this.path, timeout);
				this.isFile = !isFolder;
			}

			this.isExists = this.isPath ? FileExists(this.path, timeout) || DirectoryExists(this.path, 500) : true;


			if (this.isExists) {
				this.iconLocation = !this.isPath ? null :
									this.isFolder ? this.isLocal ? ilLF : ilNF :
									GetFileIconLocation(this.path);
			}
			return this.isExists;
		}



		/// <summary>
		/// Characters in EncodeSpecificChar's list are %-encoded first and decoded back by
		/// UrlDecode, so they come out as they went in; a literal '+' therefore survives instead of
		/// turning into a space. Example: "a+b%20c" becomes "a+b c".
		/// </summary>
		public static string DecodeUrl(string url) {
			if (!UrlDecode) {
				return url;
			}
			return HttpUtility.UrlDecode(EncodeSpecificChar(url).Replace("％E3％80％80", "　"));
		}

		//ブラウザー側ではencodeしませんが WebBrowserに渡す時に変更を加える
		public static string EncodeSpecificChar(string url) {
			// Each listed character is replaced by its HttpUtility.UrlEncode form, so "&" becomes
			// "%26"; characters that UrlEncode leaves alone stay as they are.
			string encodeChars = @"!#$&'()+,;=@[]^`{}~""";
			for (int i = 0; i < encodeChars.Length; i++) {
				var c = encodeChars[i];
				url = url.Replace(c.ToString(), HttpUtility.UrlEncode(c.ToString()));
			}
			return url;
		}

		/// <summary>
		/// Encodes an argument for passing on the command line process
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static string EncodeCommandLineValue(string value) {
			// `say "hi"` becomes "say \"hi\"" inside quotes, and C:\a b\ becomes "C:\a b\\", so
			// the closing quote is not escaped. Values without a space or tab are not quoted, and
			// null or "" give "", which drops out of a joined line.
			if (string.IsNullOrEmpty(value))
				return "";

			// Don't encode spaces...only quoted
			var containsSpace = value.IndexOfAny(new[] { ' ', '\t' }) != -1;

			// Escape quotes
			value = _commandLineEscapePattern.Replace(value, @"$1\$&");

			// Escape last back slash
			if (containsSpace)
				value = @"""" + _lastBackSlashPattern.Replace(value, @"$1$1") + @"""";

			return value;
		}

		/// <summary>
		/// Encodes an argument array into a single string
		/// </summary>
		/// <param name="values"></param>
		/// <returns></returns>
		public static string EncodeCommandLineValues(IEnumerable<string> values) {
			if (values == null)
				throw new ArgumentNullException("values");
			// Each element is encoded as in EncodeCommandLineValue and the results are joined with
			// single spaces.
			return string.Join(" ", values.Select(v => EncodeCommandLineValue(v)));
		}

		/// <summary>
		/// Returns the form that matches the input: url for URL input, path for path input.
		/// </summary>
		public string getOrgLikePath() {
			return !this.isOrgPath ? this.url : this.path;
		}

		private static System.Drawing.Color fromColorValue(uint col) {
			return System.Drawing.Color.FromArgb((int)col);
		}
		private static System.Windows.Media.Color colConv(System.Drawing.Color col) {
			return System.Windows.Media.Color.FromArgb(col.A, col.R, col.G, col.B);
		}
		/// <summary>
		/// LinkDescription 0 and 2 give the file form, 1 the folder form, and any other value gives
		/// "".
		/// </summary>
		public string getExecPath(int LinkDescription, int SharePoint, bool spOther=false) {
			string ans = string.Empty;
			switch (LinkDescription) {
				case 0:ans=getFile(SharePoint, spOther); break;
				case 1:ans=getFolder(SharePoint, spOther); break;
				case 2: ans = getFile(SharePoint, spOther); break;
			}
			return ans;
		}

		/// <summary>
		/// Delegates to piTarget, which is this entry itself when a shortcut could not be resolved.
		/// </summary>
		public string getTargetPath(int LinkDescription, int SharePoint, bool spOther = false) {
			return this.piTarget.getExecPath(LinkDescription, SharePoint, spOther);
		}
		/// <summary>
		/// For server items, mode 1 (or 0 with path input) gives folderPath and mode 2 (or 0 with
		/// URL input) gives folderUrl, swapped when spOther is set. Other entries give folderPath
		/// when isOrgXtp equals spOther and url otherwise, so a local path with spOther false gives
		/// its folder and a URL gives the URL itself.
		/// </summary>
		public string getFolder(int SharePoint, bool spOther= false) {
			if (this.isSharePoint && ((SharePoint == 1) || ((SharePoint == 0) && this.isOrgPath))) {
				return spOther ? this.folderUrl : this.folderPath;
			} else if (this.isSharePoint && ((SharePoint == 2) || ((SharePoint == 0) && this.isOrgXtp))) {
				return spOther ? this.folderPath : this.folderUrl;
			} else {
				return this.isOrgXtp == spOther ? this.folderPath : this.url;
			}
		}
		/// <summary>
		/// Same selection as getFolder, applied to the full path and url.
		/// </summary>
		public string getFile(int SharePoint, bool spOther = false) {
			if (this.isSharePoint && ((SharePoint == 1) || ((SharePoint == 0) && this.isOrgPath))) {
				return spOther ? this.url : this.path;
			} else if (this.isSharePoint && ((SharePoint == 2) || ((SharePoint == 0) && this.isOrgXtp))) {
				return spOther ? this.path : this.url;
			} else {
				return this.isOrgXtp == spOther ? this.path : this.url;
			}
		}
		public string getCopyPath(int LinkDescription, int SharePoint, bool ignoreSharePointClipboardBoth=false) {
			string ans = string.Empty;
			// Link & SharePointのときダブる
			if (!ignoreSharePointClipboardBoth && SharePointClipboardBoth && this.isSharePoint) {
				switch (LinkDescription) {
					case 0: ans = (this.getExecPath(LinkDescription, 1)+ "\r\n" + this.getExecPath(LinkDescription, 2)).TrimEnd(); break;
					case 1: ans = ("<" + this.getExecPath(LinkDescription, 1) + ">\r\n<" + this.getExecPath(LinkDescription, 2) +">\r\n"+this.fileName).TrimEnd(); break;
					case 2: ans = ("<" + this.getExecPath(LinkDescription, 1) + ">\r\n<" + this.getExecPath(LinkDescription, 2) + ">").TrimEnd(); break;
				}
			} else if (TargetClipboardBoth && this.isShortcut) {
				switch (LinkDescription) {
					case 0: ans = (this.getTargetPath(LinkDescription, 1) + "\r\n" + this.getExecPath(LinkDescription, 2)).TrimEnd(); break;
					case 1: ans = ("<" + this.getTargetPath(LinkDescription, 1) + ">\r\n" + this.piTarget.fileName+ "\r\n<" + this.getExecPath(LinkDescription, 2) + ">\r\n" + this.fileName).TrimEnd(); break;
					case 2: ans = ("<" + this.getTargetPath(LinkDescription, 1) + ">\r\n<" + this.getExecPath(LinkDescription, 2) + ">").TrimEnd(); break;
				}
			} else {
				switch (LinkDescription) {
					case 0: ans = (this.getExecPath(LinkDescription, SharePoint)); break;
					case 1: ans = ("<"+this.getExecPath(LinkDescription, SharePoint)+">\r\n"+this.fileName).TrimEnd(); break;
					case 2: ans = "<" + this.getExecPath(LinkDescription, SharePoint) +">"; break;
				}
			}
			return ans;
		}

		/// <summary>
		/// These read the counters left by the last processPathList.
		/// </summary>
		public static bool hasXtp() {
			return 0 != nXtp;
		}

		public static bool hasPath() {
			return 0 != nPath;
		}
		public static bool hasSharePoint() {
			return 0 != nSharePoint;
		}

		public static bool hasUncFolder() {
			return 0 != nUncFolder;
		}
		public static bool hasUncFile() {
			return 0 != nUncFile;
		}

		public static bool isEmpty() {
			return nXtp + nPath + nSharePoint + nUncFolder + nUncFile == 0;
		}
		public static bool hasEntry() {
			return !isEmpty();
		}

		/// <summary>
		/// Takes everything after the last dot, lowercased and prefixed with '.', even across
		/// separators: "C:\A.TXT" gives ".txt", "C:\a.b\c" gives ".b\c", and a name with no dot
		/// gives "".
		/// </summary>
		public static string GetLowerExtension(string path) {
			return path.Contains('.') ? "." + (path.Split('.').Last()).ToLower() : "";
		}
		/// <summary>
		/// Rebuilds all shared list state from scratch, so only the latest list counts. Failed
		/// entries go only to cpPathInfo and add no counts. Successful ones are keyed in
		/// listPathInfo by their file form in the current SharePoint mode, and the first entry with
		/// a given key is kept.
		/// </summary>
		public static void processPathList(StringCollection list) {
			nUncFile = nUncFolder = nSharePoint = nPath = nXtp = 0;
			listPathInfo = new OrderedDictionary();
			cpPathInfo = new List<KeyValuePair<string, PathInfo>>();
			foreach (string s in list) {
				PathInfo spI = new PathInfo(s);
				piCur = spI;
				cpPathInfo.Add(new KeyValuePair<string, PathInfo>(s, spI));
				if (spI.succeed) {
					nXtp += spI.isXtp ? 1 : 0;
					nPath += spI.isPath ? 1 : 0;
					nSharePoint += spI.isSharePoint ? 1 : 0;
					nUncFolder += spI.isFolder ? 1 : 0;
					nUncFile += spI.isFile ? 1 : 0;

					// 同一フォルダの場合、上書きしない。
					var key = spI.getExecPath(0, SharePoint);
					if (!listPathInfo.Contains(key)) {
						listPathInfo.Add(key, spI);
					}
				}
			}
		}

		/// <summary>
		/// Local paths are checked directly. A UNC path is checked on a thread-pool task and
		/// reports false when the timeout (milliseconds, 5 by default) runs out first; the task
		/// keeps running and its result is discarded.
		/// </summary>
		public static bool FileExists(string path, int timeout=5) {
			if (!path.StartsWith("\\\\")) {
				return File.Exists(path);
			}
			var task = Task.Run(() => File.Exists(path));

			return task.Wait(timeout) && task.Result;
		}
		/// <summary>
		/// Same timeout rule as FileExists, applied to directories.
		/// </summary>
		public static bool DirectoryExists(string path, int timeout = 5) {
			if (!path.StartsWith("\\\\")) {
				return Directory.Exists(path);
			}
			var task = Task.Run(() => Directory.Exists(path));

			return task.Wait(timeout) && task.Result;
		}
	}
}
