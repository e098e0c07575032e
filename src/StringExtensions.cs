/*
 * String helpers that cut at a delimiter, any of several characters, or an index. When nothing is
 * found the original string is returned unchanged; otherwise the replace text is appended after
 * the before part or prepended to the after part, so ja-JP cut before - with replace * gives ja*.
 */
using System;

namespace PathUrlSharePoint_Launcher
{
    static class StringExtensions
    {
        public static string SubstringBefore(this string s, char delimiter, string replace = "")
        {
            return s.SubstringBeforeIndex(s.IndexOf(delimiter), replace);
        }

        public static string SubstringBefore(this string s, string delimiter, string replace = "")
        {
            return s.SubstringBeforeIndex(s.IndexOf(delimiter), replace);
        }

        public static string SubstringBeforeAny(this string s, string anyOf, string replace = "")
        {
            return s.SubstringBeforeIndex(s.IndexOfAny(anyOf.ToCharArray()), replace);
        }

        public static string SubstringBeforeIndex(this string s, int idx, string replace = "")
        {
            if (idx < 0 || idx >= s.Length)
            {
                return s;
            }

            return s.Substring(0, idx) + replace;
        }

        public static string SubstringAfter(this string s, char delimiter, string replace = "")
        {
            return s.SubstringAfterIndex(s.IndexOf(delimiter), replace);
        }

        public static string SubstringAfter(this string s, string delimiter, string replace = "")
        {
            int idx = s.IndexOf(delimiter);
            // Moves the index to the delimiter's last character so the +1 in SubstringAfterIndex
            // lands just past it: a::b after :: gives idx 1, then 2, then b.
            return s.SubstringAfterIndex(idx < 0 ? idx : idx + delimiter.Length - 1, replace);
        }

        public static string SubstringAfterAny(this string s, string anyOf, string replace = "")
        {
            return s.SubstringAfterIndex(s.IndexOfAny(anyOf.ToCharArray()), replace);
        }

        public static string SubstringAfterIndex(this string s, int idx, string replace = "")
        {
            if (idx < 0 || idx >= s.Length)
            {
                return s;
            }

            // A delimiter at the last character yields only the replace text, so lang= gives an
            // empty string.
            return replace + s.Substring(idx + 1);
        }

        /// <summary>
        /// Looks the text up as a key in the current language's section, returning the text itself
        /// when the key is missing.
        /// </summary>
        public static string localized(this string s)
        {
            return App.iniLang.GetValue(App.GetLanguage(), s, s);
        }

    }
}
