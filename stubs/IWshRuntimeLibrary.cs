// Stand-in for the Windows Script Host COM library IWshRuntimeLibrary, whose interop assembly no
// registry serves: only the members that PathInfo calls. CreateShortcut reads a Shell Link (.lnk)
// file as its published format lays it out; a path that doesn't exist, or a file that is no Shell
// Link, gives an empty shortcut, as WSH's does.
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace IWshRuntimeLibrary
{
    public class WshShell
    {
        public object CreateShortcut(string path)
        {
            return new IWshShortcut(path);
        }
    }

    public class IWshShortcut
    {
        private const uint HasLinkTargetIDList = 0x1, HasLinkInfo = 0x2, HasName = 0x4, HasIconLocation = 0x40, IsUnicode = 0x80;
        private const uint EnvironmentVariableDataBlock = 0xA0000001;
        private static readonly Guid LinkCLSID = new Guid("00021401-0000-0000-C000-000000000046");

        public string TargetPath { get; private set; } = string.Empty;

        /// <summary>
        /// "icon path,index": the icon location string and the header's icon index.
        /// </summary>
        public string IconLocation { get; private set; } = ",0";

        public IWshShortcut(string path)
        {
            byte[] b = File.Exists(path) ? File.ReadAllBytes(path) : new byte[0];
            if (b.Length < 0x4C || BitConverter.ToInt32(b, 0) != 0x4C || new Guid(b.Skip(4).Take(16).ToArray()) != LinkCLSID)
            {
                return;
            }
            uint flags = BitConverter.ToUInt32(b, 0x14);
            int pos = 0x4C;
            if ((flags & HasLinkTargetIDList) != 0)
            {
                pos += 2 + BitConverter.ToUInt16(b, pos);
            }
            if ((flags & HasLinkInfo) != 0)
            {
                TargetPath = LinkInfoTarget(b, pos);
                pos += BitConverter.ToInt32(b, pos);
            }

            // The strings name, relative path, working directory, arguments and icon location, each
            // there when its flag is set: a character count, then the characters.
            var encoding = (flags & IsUnicode) != 0 ? Encoding.Unicode : Encoding.Default;
            string iconFile = string.Empty;
            for (uint flag = HasName; flag <= HasIconLocation; flag <<= 1)
            {
                if ((flags & flag) != 0)
                {
                    int length = BitConverter.ToUInt16(b, pos) * ((flags & IsUnicode) != 0 ? 2 : 1);
                    if (flag == HasIconLocation)
                    {
                        iconFile = encoding.GetString(b, pos + 2, length);
                    }
                    pos += 2 + length;
                }
            }
            IconLocation = iconFile + "," + BitConverter.ToInt32(b, 0x38);

            // Without link info, the target stands in the environment-variable block among the extra
            // data blocks (its Unicode form follows 260 bytes of ANSI).
            for (; TargetPath.Length == 0 && pos + 8 <= b.Length && BitConverter.ToInt32(b, pos) >= 8; pos += BitConverter.ToInt32(b, pos))
            {
                if (BitConverter.ToUInt32(b, pos + 4) == EnvironmentVariableDataBlock)
                {
                    TargetPath = CString(b, pos + 8 + 260, Encoding.Unicode);
                }
            }
        }

        /// <summary>
        /// The local base path with the common path suffix, or the share name with the suffix.
        /// </summary>
        private static string LinkInfoTarget(byte[] b, int info)
        {
            bool unicode = BitConverter.ToInt32(b, info + 4) >= 0x24;
            uint infoFlags = BitConverter.ToUInt32(b, info + 8);
            string suffix = OffsetString(b, info, unicode, 0x18, 0x20);
            if ((infoFlags & 1) != 0)
            {
                return OffsetString(b, info, unicode, 0x10, 0x1C) + suffix;
            }
            if ((infoFlags & 2) != 0)
            {
                int link = info + BitConverter.ToInt32(b, info + 0x14);
                string share = OffsetString(b, link, BitConverter.ToInt32(b, link + 8) > 0x14, 0x08, 0x14);
                return suffix.Length == 0 ? share : share + "\\" + suffix;
            }
            return string.Empty;
        }

        /// <summary>
        /// The string at start plus the offset that stands at start + ansiField, or at start +
        /// unicodeField for the Unicode form.
        /// </summary>
        private static string OffsetString(byte[] b, int start, bool unicode, int ansiField, int unicodeField)
        {
            return unicode ? CString(b, start + BitConverter.ToInt32(b, start + unicodeField), Encoding.Unicode)
                           : CString(b, start + BitConverter.ToInt32(b, start + ansiField), Encoding.Default);
        }

        /// <summary>
        /// The null-terminated string at start.
        /// </summary>
        private static string CString(byte[] b, int start, Encoding encoding)
        {
            int step = encoding == Encoding.Unicode ? 2 : 1, end = start;
            while (end + step <= b.Length && (b[end] != 0 || b[end + step - 1] != 0))
            {
                end += step;
            }
            return encoding.GetString(b, start, end - start);
        }
    }
}
