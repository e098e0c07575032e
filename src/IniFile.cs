using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace PathUrlSharePoint_Launcher
{
    /// <summary>
    /// An INI file, read and written as the Windows profile functions whose names it takes do:
    /// sections in [ ], key=value lines, section and key names matched without regard to case. It
    /// is kept in UTF-8; a file that doesn't exist reads as empty and is made at the first write.
    /// Nothing is thrown or caught on the way, since App's first-chance handler is not ready yet
    /// while the settings and languages load.
    /// </summary>
    public class IniFile
    {
        public string filePath { get; private set; }

        public IniFile(string path)
        {
            filePath = path;
        }

        /// <summary>
        /// A null key removes the whole section.
        /// </summary>
        public string this[string section, string key, string Default]
        {
            get { return GetValue(section, key, Default); }
            set
            {
                var lines = ReadLines();
                if (key == null)
                {
                    int start = FindSection(lines, section, out int end);
                    if (start >= 0)
                    {
                        lines.RemoveRange(start - 1, end - start + 1);
                    }
                }
                else
                {
                    int start = FindOrAddSection(lines, section, out int end);
                    int at = FindKey(lines, start, end, key);
                    if (at < 0)
                    {
                        lines.Insert(end, key + "=" + value);
                    }
                    else
                    {
                        lines[at] = key + "=" + value;
                    }
                }
                Save(lines);
            }
        }

        public bool this[string section, string key, bool Default]
        {
            get { return bool.TryParse(GetValue(section, key, null), out bool b) ? b : Default; }
            set { this[section, key, (string)null] = value.ToString(); }
        }

        public int this[string section, string key, int Default]
        {
            get { return int.TryParse(GetValue(section, key, null), out int i) ? i : Default; }
            set { this[section, key, (string)null] = value.ToString(); }
        }

        public string GetValue(string section, string key, string Default)
        {
            var lines = ReadLines();
            int start = FindSection(lines, section, out int end);
            int at = start < 0 ? -1 : FindKey(lines, start, end, key);
            return at < 0 ? Default : lines[at].SubstringAfter('=').Trim();
        }

        public string[] GetPrivateProfileSectionNames()
        {
            return ReadLines().Where(IsHeader).Select(SectionName).ToArray();
        }

        /// <summary>
        /// The section's lines as they stand, blank ones left out; none for a missing section.
        /// </summary>
        public string[] GetPrivateProfileSection(string section)
        {
            var lines = ReadLines();
            int start = FindSection(lines, section, out int end);
            return start < 0 ? new string[] { } : lines.GetRange(start, end - start).Where(l => l.Trim().Length > 0).ToArray();
        }

        public void WritePrivateProfileSection(string section, string[] sectionLines)
        {
            var lines = ReadLines();
            int start = FindOrAddSection(lines, section, out int end);
            lines.RemoveRange(start, end - start);
            lines.InsertRange(start, sectionLines);
            Save(lines);
        }

        private List<string> ReadLines()
        {
            return File.Exists(filePath) ? File.ReadAllLines(filePath, Encoding.UTF8).ToList() : new List<string>();
        }

        /// <summary>
        /// As WritePrivateProfileString does, a read-only file is left as it is; the settings window
        /// tells of it.
        /// </summary>
        private void Save(List<string> lines)
        {
            if (!File.Exists(filePath) || (File.GetAttributes(filePath) & FileAttributes.ReadOnly) == 0)
            {
                File.WriteAllLines(filePath, lines, Encoding.UTF8);
            }
        }

        private static bool IsHeader(string line)
        {
            return line.TrimStart().StartsWith("[") && line.Contains("]");
        }

        private static string SectionName(string line)
        {
            return line.SubstringAfter('[').SubstringBefore(']').Trim();
        }

        /// <summary>
        /// Returns the index of the section's first line after its header, or -1; end is the index
        /// after its last line that isn't blank.
        /// </summary>
        private static int FindSection(List<string> lines, string section, out int end)
        {
            int header = lines.FindIndex(l => IsHeader(l) && string.Equals(SectionName(l), section, StringComparison.OrdinalIgnoreCase));
            end = header < 0 ? -1 : lines.FindIndex(header + 1, IsHeader);
            if (end < 0)
            {
                end = lines.Count;
            }
            while (end > header + 1 && lines[end - 1].Trim().Length == 0)
            {
                end--;
            }
            return header < 0 ? -1 : header + 1;
        }

        private static int FindOrAddSection(List<string> lines, string section, out int end)
        {
            int start = FindSection(lines, section, out end);
            if (start < 0)
            {
                lines.Add("[" + section + "]");
                start = end = lines.Count;
            }
            return start;
        }

        private static int FindKey(List<string> lines, int start, int end, string key)
        {
            for (int i = start; i < end; i++)
            {
                if (lines[i].Contains('=') && string.Equals(lines[i].SubstringBefore('=').Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
