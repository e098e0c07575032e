using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;

namespace AutoEllipsis
{
	/// <summary>
	/// Fits a text into a number of lines of a given width: it is broken with "\n" where a line is
	/// full, and only text that needs more lines loses characters, with "..." where they were.
	/// </summary>
	public static class Ellipsis
	{
		private const string EllipsisChars = "...";

		/// <summary>
		/// The root that Path keeps: a drive, \\server\share, or scheme://host.
		/// </summary>
		private static Regex reRoot = new Regex(@"^(?:[a-z]:|\\\\[^\\/]+[\\/][^\\/]+|[a-z][a-z0-9+.\-]*://[^\\/]+)", RegexOptions.IgnoreCase);
		private static char[] separators = { '\\', '/' };
		private static char[] wordBreaks = { ' ', '\\', '/' };

		public static string Compact(string text, bool isSharePoint, double width, int lines, Typeface typeface, double emSize, EllipsisFormat options)
		{
			return Fit(text, isSharePoint, width, lines, s => new FormattedText(s, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, emSize, Brushes.Black, 1.0).WidthIncludingTrailingWhitespace, options);
		}

		public static string Compact(string text, bool isSharePoint, double width, int lines, System.Drawing.Font font, double emSize, EllipsisFormat options)
		{
			using (var sized = new System.Drawing.Font(font.FontFamily, (float)emSize))
			{
				return Fit(text, isSharePoint, width, lines, s => System.Windows.Forms.TextRenderer.MeasureText(s, sized).Width, options);
			}
		}

		/// <summary>
		/// The fitting that both forms of Compact share, with the width of a text measured by measure.
		/// A SharePoint entry's root is the same long one on every row, so it is not kept.
		/// </summary>
		public static string Fit(string text, bool isSharePoint, double width, int lines, Func<string, double> measure, EllipsisFormat options)
		{
			bool word = (options & EllipsisFormat.Word) != 0;
			bool trims = (options & (EllipsisFormat.Middle | EllipsisFormat.Path)) != 0;
			var all = Wrap(text, width, measure, word, trims ? lines : int.MaxValue);
			if (all.Count <= lines || !trims)
			{
				return string.Join("\n", all);
			}

			// Path alone trims the middle of the folders.
			var side = (options & EllipsisFormat.Middle) == 0 ? EllipsisFormat.Middle : options & EllipsisFormat.Middle;
			string root = string.Empty, folders = text, file = string.Empty;
			if ((options & EllipsisFormat.Path) != 0 && !isSharePoint)
			{
				root = reRoot.Match(text).Value;
				int last = text.LastIndexOfAny(separators);
				file = last < root.Length ? string.Empty : text.Substring(last);
				folders = text.Substring(root.Length, text.Length - root.Length - file.Length);
			}
			Func<int, List<string>> cut = keep => Wrap(root + Cut(folders, keep, side) + file, width, measure, word, lines);
			if (cut(0).Count > lines)
			{
				// Not even the root and the file name fit: the whole text loses characters.
				root = file = string.Empty;
				folders = text;
			}

			// The most characters kept that still fit.
			return string.Join("\n", cut(Largest(0, folders.Length - 1, keep => cut(keep).Count <= lines)));
		}

		/// <summary>
		/// Keeps keep characters of s, taking the others out at the given side.
		/// </summary>
		private static string Cut(string s, int keep, EllipsisFormat side)
		{
			switch (side)
			{
				case EllipsisFormat.End:
					return s.Substring(0, keep) + EllipsisChars;
				case EllipsisFormat.Start:
					return EllipsisChars + s.Substring(s.Length - keep);
				default:
					return s.Substring(0, keep / 2) + EllipsisChars + s.Substring(s.Length - (keep - keep / 2));
			}
		}

		/// <summary>
		/// Breaks text into lines no wider than width, stopping once there are more than max. With
		/// word a line ends only after a space or separator, where the line holds one.
		/// </summary>
		private static List<string> Wrap(string text, double width, Func<string, double> measure, bool word, int max)
		{
			var result = new List<string>();
			while (text.Length > 0 && result.Count <= max)
			{
				// The longest start that fits, at least one character.
				int n = Largest(1, text.Length, length => measure(text.Substring(0, length)) <= width);
				if (word && n < text.Length && text.LastIndexOfAny(wordBreaks, n - 1) > 0)
				{
					n = text.LastIndexOfAny(wordBreaks, n - 1) + 1;
				}
				result.Add(text.Substring(0, n));
				text = text.Substring(n);
			}
			return result;
		}

		/// <summary>
		/// The largest n from lo to hi for which fits holds, or lo; fits holds up to some n and no further.
		/// </summary>
		private static int Largest(int lo, int hi, Func<int, bool> fits)
		{
			while (lo < hi)
			{
				int mid = (lo + hi + 1) / 2;
				if (fits(mid))
				{
					lo = mid;
				}
				else
				{
					hi = mid - 1;
				}
			}
			return lo;
		}
	}
}
