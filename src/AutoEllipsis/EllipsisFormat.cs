using System;

namespace AutoEllipsis
{
	/// <summary>
	/// Specifies the text trimming behavior.
	/// </summary>
	[Flags]
	public enum EllipsisFormat
	{
		/// <summary>
		/// No trimming.
		/// </summary>
		None = 0,

		/// <summary>
		/// Trims characters from the end of the string and inserts an ellipsis.
		/// This is useful for single-line strings.
		/// </summary>
		End = 0x0001,

		/// <summary>
		/// Trims characters from the start of the string and inserts an ellipsis.
		/// This is useful for single-line strings.
		/// </summary>
		Start = 0x0002,

		/// <summary>
		/// Trims characters from the middle of the string and inserts an
		/// ellipsis, keeping both the start and end of the string visible.
		/// This is useful for single-line strings.
		/// </summary>
		Middle = 0x0003,

		/// <summary>
		/// Trims characters from the middle of a file path and inserts an ellipsis,
		/// keeping both the root ("c:\users") and file name ("first.txt") visible.
		/// Examples: "c:\documents and settings\...\first.txt",
		///           "\\computer name\shared folder name\...\first.txt"
		/// </summary>
		Path = 0x0004,


		/// <summary>
		/// This flag is used to specify whether or not auto ellipses
		/// should wrap on word boundaries or character boundaries.
		/// </summary>
		Word = 0x0008,
	}
}
