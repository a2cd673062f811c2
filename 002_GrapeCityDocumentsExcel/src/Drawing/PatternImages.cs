/*
 * Maps a PatternType value to embedded binary data by decoding one of the Base64 string constants
 * held in this class. GetPatternBytes does the lookup through a switch and decodes a fresh byte
 * array on each call. It returns null for any enum value that has no case. GetPatternStream builds
 * on it by wrapping those bytes in a MemoryStream, and it turns both a missing pattern and any
 * exception from decoding into a null result. The class has no mutable state and cannot be
 * instantiated, so the two static methods can be called in any order.
 */
using System;
using System.IO;

namespace GrapeCity.Documents.Excel.Drawing
{
	/// <summary>
	/// 实现Excel中的图案填充。
	/// </summary>
	internal class PatternImages
	{
		/// <summary>
		/// These constants hold Base64 text, one per fill pattern, and only GetPatternBytes reads
		/// them, decoding each through Convert.FromBase64String. Each of the 48 constants is paired
		/// with exactly one case of the switch there. A new pattern needs both a constant here and
		/// a matching case, or GetPatternBytes returns null for it. Because they are const, the
		/// text is fixed at compile time. Any edited string must stay valid Base64, otherwise
		/// decoding throws FormatException.
		/// </summary>
		private const string Percent5Png = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAIAQAAAADsdIMmAAAABGdBTUEAALGOfPtRkwAAAAlwSFlzAAALiQAAC4kBN8nLrQAAABl0RVh0U29mdHdhcmUATWljcm9zb2Z0IE9mZmljZX/tNXEAAAAPSURBVBjTY2hggAAOCAUAB8gAiaYNXbgAAAAASUVORK5CYII=";
		private const string Percent50Png = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAIAQAAAADsdIMmAAAABGdBTUEAALGOfPtRkwAAAAlwSFlzAAALiQAAC4kBN8nLrQAAABl0RVh0U29mdHdhcmUATWljcm9zb2Z0IE9mZmljZX/tNXEAAAAOSURBVBjTY1jFEMqAhAEhRAP9PQOkaAAAAABJRU5ErkJggg==";
		private const string LightDownwardDiagonalPng = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAIAQAAAADsdIMmAAAABGdBTUEAALGOfPtRkwAAAAlwSFlzAAALiQAAC4kBN8nLrQAAABl0RVh0U29mdHdhcmUATWljcm9zb2Z0IE9mZmljZX/tNXEAAAASSURBVBjTY+hgcGFQYhBkgNIAEw4B//87bJQAAAAASUVORK5CYII=";
		private const string LightVerticalPng = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAIAQAAAADsdIMmAAAABGdBTUEAALGOfPtRkwAAAAlwSFlzAAALiQAAC4kBN8nLrQAAABl0RVh0U29mdHdhcmUATWljcm9zb2Z0IE9mZmljZX/tNXEAAAAMSURBVBjTY+hgQIEAIhAEQV+NDU8AAAAASUVORK5CYII=";
		private const string DashedDownwardDiagonalPng = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAIAQAAAADsdIMmAAAABGdBTUEAALGOfPtRkwAAAAlwSFlzAAALiQAAC4kBN8nLrQAAABl0RVh0U29mdHdhcmUATWljcm9zb2Z0IE9mZmljZX/tNXEAAAAUSURBVBjTY2AAgg4GFwYlBkEQEwAJjwEAiXTD2QAAAABJRU5ErkJggg==";
		private const string ZigZagPng = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAIAQAAAADsdIMmAAAABGdBTUEAALGOfPtRkwAAAAlwSFlzAAALiQAAC4kBN8nLrQAAABl0RVh0U29mdHdhcmUATWljcm9zb2Z0IE9mZmljZX/tNXEAAAASSURBVBjTY2hkcGJQYZBggNIAErIB/6JeFGMAAAAASUVORK5CYII=";
		private const string DivotPng = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAIAQAAAADsdIMmAAAABGdBTUEAALGOfPtRkwAAAAlwSFlzAAALiQAAC4kBN8nLrQAAABl0RVh0U29mdHdhcmUATWljcm9zb2Z0IE9mZmljZX/tNXEAAAAWSURBVBjTY2BgEGDgAGIGhgYGRoYGAATLASqQR516AAAAAElFTkSuQmCC";
		private const string SmallGridPng = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAIAQAAAADsdIMmAAAABGdBTUEAALGOfPtRkwAAAAlwSFlzAAALiQAAC4kBN8nLrQAAABl0RVh0U29mdHdhcmUATWljcm9zb2Z0IE9mZmljZX/tNXEAAAAPSURBVBjTY/jP0AGGUBoALEoFL7Mcn5kAAAAASUVORK5CYII=";
		private const string LargeGridPng = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAIAQAAAADsdIMmAAAABGdBTUEAALGOfPtRkwAAAAlwSFlzAAALiQAAC4kBN8nLrQAAABl0RVh0U29mdHdhcmUATWljcm9zb2Z0IE9mZmljZX/tNXEAAAANSURBVBjTY/jP0IAMASeBBIC6bfmtAAAAAElFTkSuQmCC";
		private const string SmallCheckerBoardPng = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAIAQAAAADsdIMmAAAABGdBTUEAALGOfPtRkwAAAAlwSFlzAAALiQAAC4kBN8nLrQAAABl0RVh0U29mdHdhcmUATWljcm9zb2Z0IE9mZmljZX/tNXEAAAARSURBVBjTY5jJkAaEMxmgNAAf8AP9sCONuQAAAABJRU5ErkJggg==";
		private const string LargeCheckerBoardPng = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAIAQAAAADsdIMmAAAABGdBTUEAALGOfPtRkwAAAAlwSFlzAAALiQAAC4kBN8nLrQAAABl0RVh0U29mdHdhcmUATWljcm9zb2Z0IE9mZmljZX/tNXEAAAAPSURBVBjTY/jAAIH8EAgALgAD/cemawsAAAAASUVORK5CYII=";
		private const string OutlinedDiamondPng = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAIAQAAAADsdIMmAAAABGdBTUEAALGOfPtRkwAAAAlwSFlzAAALiQAAC4kBN8nLrQAAABl0RVh0U29mdHdhcmUATWljcm9zb2Z0IE9mZmljZX/tNXEAAAAWSURBVBjTY2hicGHQYBAAYheGJgZGABFdAe5YcHDrAAAAAElFTkSuQmCC";
		private const string SolidDiamondPng = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAIAQAAAADsdIMmAAAABGdBTUEAALGOfPtRkwAAAAlwSFlzAAALiQAAC4kBN8nLrQAAABl0RVh0U29mdHdhcmUATWljcm9zb2Z0IE9mZmljZX/tNXEAAAAWSURBVBjTYxBgsGCoYfgHxBYMAgwMABbGAoewncQ7AAAAAElFTkSuQmCC";
		private const string DottedGridPng = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAIAQAAAADsdIMmAAAABGdBTUEAALGOfPtRkwAAAAlwSFlzAAALiQAAC4kBN8nLrQAAABl0RVh0U29mdHdhcmUATWljcm9zb2Z0IE9mZmljZX/tNXEAAAAPSURBVBjTY1jFwMDQgMAAFIYCK89+zh8AAAAASUVORK5CYII=";
		private const string DottedDiamondPng = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAIAQAAAADsdIMmAAAABGdBTUEAALGOfPtRkwAAAAlwSFlzAAALiQAAC4kBN8nLrQAAABl0RVh0U29mdHdhcmUATWljcm9zb2Z0IE9mZmljZX/tNXEAAAASSURBVBjTY2hgYGBQAmIOCA0ACaQAzbKRICkAAAAASUVORK5CYII=";
		private const string ShinglePng = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAIAQAAAADsdIMmAAAABGdBTUEAALGOfPtRkwAAAAlwSFlzAAALiQAAC4kBN8nLrQAAABl0RVh0U29mdHdhcmUATWljcm9zb2Z0IE9mZmljZX/tNXEAAAAYSURBVBjTY2BmaGHwYDBg4GFgYmBkYAQADBsBEG1MLX4AAAAASUVORK5CYII=";
		private const string TrellisPng = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAIAQAAAADsdIMmAAAABGdBTUEAALGOfPtRkwAAAAlwSFlzAAALiQAAC4kBN8nLrQAAABl0RVh0U29mdHdhcmUATWljcm9zb2Z0IE9mZmljZX/tNXEAAAATSURBVBjTY/jPkMbwn2EmA5QGADESBfual/j3AAAAAElFTkSuQmCC";
		private const string SpherePng = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAIAQAAAADsdIMmAAAABGdBTUEAALGOfPtRkwAAAAlwSFlzAAALiQAAC4kBN8nLrQAAABl0RVh0U29mdHdhcmUATWljcm9zb2Z0IE9mZmljZX/tNXEAAAAXSURBVBjTYyhn6GToB8JyhhkMPxh+AAAjQwUesapZ2AAAAABJRU5ErkJggg==";
		private const string WavePng = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAIAQAAAADsdIMmAAAABGdBTUEAALGOfPtRkwAAAAlwSFlzAAALiQAAC4kBN8nLrQAAABl0RVh0U29mdHdhcmUATWljcm9zb2Z0IE9mZmljZX/tNXEAAAASSURBVBjTY2BgkGBQZTjAAKUBC0YB+/HjqBAAAAAASUVORK5CYII=";
		private const string DiagonalBrickPng = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAIAQAAAADsdIMmAAAABGdBTUEAALGOfPtRkwAAAAlwSFlzAAALiQAAC4kBN8nLrQAAABl0RVh0U29mdHdhcmUATWljcm9zb2Z0IE9mZmljZX/tNXEAAAAYSURBVBjTY2BkYGJgYeBgkGBQYXBiaAQAA1ABD5Xm9n8AAAAASUVORK5CYII=";
		private const string HorizontalBrickPng = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAIAQAAAADsdIMmAAAABGdBTUEAALGOfPtRkwAAAAlwSFlzAAALiQAAC4kBN8nLrQAAABl0RVh0U29mdHdhcmUATWljcm9zb2Z0IE9mZmljZX/tNXEAAAASSURBVBjTY/jP0ACG/xk4QBAAJsIDl8COI4oAAAAASUVORK5CYII=";
		private const string WeavePng = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAIAQAAAADsdIMmAAAABGdBTUEAALGOfPtRkwAAAAlwSFlzAAALiQAAC4kBN8nLrQAAABl0RVh0U29mdHdhcmUATWljcm9zb2Z0IE9mZmljZX/tNXEAAAAWSURBVBjTY+hgCGFQYnBl6GAQAdKBABUCAlO6A3/2AAAAAElFTkSuQmCC";
		private const string PlaidPng = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAIAQAAAADsdIMmAAAABGdBTUEAALGOfPtRkwAAAAlwSFlzAAALiQAAC4kBN8nLrQAAABl0RVh0U29mdHdhcmUATWljcm9zb2Z0IE9mZmljZX/tNXEAAAARSURBVBjTY1jFEMoAwh8gEAAnogW/Cy+KWwAAAABJRU5ErkJggg==";
		private const string DashedUpwardDiagonalPng = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAIAQAAAADsdIMmAAAABGdBTUEAALGOfPtRkwAAAAlwSFlzAAALiQAAC4kBN8nLrQAAABl0RVh0U29mdHdhcmUATWljcm9zb2Z0IE9mZmljZX/tNXEAAAAUSURBVBjTY2AAAkEGJQYXhg4QEwAGgQEAgN9nqQAAAABJRU5ErkJggg==";
		private const string DashedHorizontalPng = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAIAQAAAADsdIMmAAAABGdBTUEAALGOfPtRkwAAAAlwSFlzAAALiQAAC4kBN8nLrQAAABl0RVh0U29mdHdhcmUATWljcm9zb2Z0IE9mZmljZX/tNXEAAAAPSURBVBjTY/jAAAH8EAoADokBAFPXqV0AAAAASUVORK5CYII=";
		private const string DashedVerticalPng = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAIAQAAAADsdIMmAAAABGdBTUEAALGOfPtRkwAAAAlwSFlzAAALiQAAC4kBN8nLrQAAABl0RVh0U29mdHdhcmUATWljcm9zb2Z0IE9mZmljZX/tNXEAAAAPSURBVBjTY2hggEAOCAQAGJACITMt/IMAAAAASUVORK5CYII=";
		private const string SmallConfettiPng = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAIAQAAAADsdIMmAAAABGdBTUEAALGOfPtRkwAAAAlwSFlzAAALiQAAC4kBN8nLrQAAABl0RVh0U29mdHdhcmUATWljcm9zb2Z0IE9mZmljZX/tNXEAAAAYSURBVBjTY2hg4GBwYGBiEGBgZFBgYAEAC6MBAFi6nMsAAAAASUVORK5CYII=";
		private const string LargeConfettiPng = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAIAQAAAADsdIMmAAAABGdBTUEAALGOfPtRkwAAAAlwSFlzAAALiQAAC4kBN8nLrQAAABl0RVh0U29mdHdhcmUATWljcm9zb2Z0IE9mZmljZX/tNXEAAAAYSURBVBjTY9jIYMDAzCDNcIPhAAMPQy8AGEwDMdOvyxMAAAAASUVORK5CYII=";
		private const string LightHorizontalPng = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAIAQAAAADsdIMmAAAABGdBTUEAALGOfPtRkwAAAAlwSFlzAAALiQAAC4kBN8nLrQAAABl0RVh0U29mdHdhcmUATWljcm9zb2Z0IE9mZmljZX/tNXEAAAAOSURBVBjTY/jPAAFQGgAV+gH/jS51fQAAAABJRU5ErkJggg==";
		private const string NarrowVerticalPng = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAIAQAAAADsdIMmAAAABGdBTUEAALGOfPtRkwAAAAlwSFlzAAALiQAAC4kBN8nLrQAAABl0RVh0U29mdHdhcmUATWljcm9zb2Z0IE9mZmljZX/tNXEAAAAMSURBVBjTYwhlQIEAFVACqci2AtQAAAAASUVORK5CYII=";
		private const string NarrowHorizontalPng = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAIAQAAAADsdIMmAAAABGdBTUEAALGOfPtRkwAAAAlwSFlzAAALiQAAC4kBN8nLrQAAABl0RVh0U29mdHdhcmUATWljcm9zb2Z0IE9mZmljZX/tNXEAAAAOSURBVBjTY/jPwMCAhAEj7AP9I/kXSwAAAABJRU5ErkJggg==";
		private const string DarkVerticalPng = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAIAQAAAADsdIMmAAAABGdBTUEAALGOfPtRkwAAAAlwSFlzAAALiQAAC4kBN8nLrQAAABl0RVh0U29mdHdhcmUATWljcm9zb2Z0IE9mZmljZX/tNXEAAAAMSURBVBjTYzjDgAIBMxAGYefsDuQAAAAASUVORK5CYII=";
		private const string DarkHorizontalPng = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAIAQAAAADsdIMmAAAABGdBTUEAALGOfPtRkwAAAAlwSFlzAAALiQAAC4kBN8nLrQAAABl0RVh0U29mdHdhcmUATWljcm9zb2Z0IE9mZmljZX/tNXEAAAAQSURBVBjTY/jP8J8BBKA0ACfoA/1cUGG3AAAAAElFTkSuQmCC";
		private const string LightUpwardDiagonalPng = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAIAQAAAADsdIMmAAAABGdBTUEAALGOfPtRkwAAAAlwSFlzAAALiQAAC4kBN8nLrQAAABl0RVh0U29mdHdhcmUATWljcm9zb2Z0IE9mZmljZX/tNXEAAAASSURBVBjTYxBkUGJwYehggNIADPIB/9VOCssAAAAASUVORK5CYII=";
		private const string DarkDownwardDiagonalPng = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAIAQAAAADsdIMmAAAABGdBTUEAALGOfPtRkwAAAAlwSFlzAAALiQAAC4kBN8nLrQAAABl0RVh0U29mdHdhcmUATWljcm9zb2Z0IE9mZmljZX/tNXEAAAATSURBVBjTYzjDkMZgzDCTAUoDACGIA/2C951cAAAAAElFTkSuQmCC";
		private const string DarkUpwardDiagonalPng = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAIAQAAAADsdIMmAAAABGdBTUEAALGOfPtRkwAAAAlwSFlzAAALiQAAC4kBN8nLrQAAABl0RVh0U29mdHdhcmUATWljcm9zb2Z0IE9mZmljZX/tNXEAAAATSURBVBjTYzBmSGM4wzCTAUoDABzAA/1IfLE1AAAAAElFTkSuQmCC";
		private const string WideDownwardDiagonalPng = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAIAQAAAADsdIMmAAAABGdBTUEAALGOfPtRkwAAAAlwSFlzAAALiQAAC4kBN8nLrQAAABl0RVh0U29mdHdhcmUATWljcm9zb2Z0IE9mZmljZX/tNXEAAAAYSURBVBjTYzjI8IChgMGCQYaBj4GdoRkAHykC/skcqbwAAAAASUVORK5CYII=";
		private const string WideUpwardDiagonalPng = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAIAQAAAADsdIMmAAAABGdBTUEAALGOfPtRkwAAAAlwSFlzAAALiQAAC4kBN8nLrQAAABl0RVh0U29mdHdhcmUATWljcm9zb2Z0IE9mZmljZX/tNXEAAAAYSURBVBjTY2hmYGfgY5BhsGAoYHjAcBAAEMcC/uSjuc4AAAAASUVORK5CYII=";
		private const string Percent60Png = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAIAQAAAADsdIMmAAAABGdBTUEAALGOfPtRkwAAAAlwSFlzAAALiQAAC4kBN8nLrQAAABl0RVh0U29mdHdhcmUATWljcm9zb2Z0IE9mZmljZX/tNXEAAAARSURBVBjTY3jHEMqwG4ihNAAoCgSngiOVhAAAAABJRU5ErkJggg==";
		private const string Percent70Png = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAIAQAAAADsdIMmAAAABGdBTUEAALGOfPtRkwAAAAlwSFlzAAALiQAAC4kBN8nLrQAAABl0RVh0U29mdHdhcmUATWljcm9zb2Z0IE9mZmljZX/tNXEAAAAOSURBVBjTYyhnuMuAhAEo+AVRxSwMpgAAAABJRU5ErkJggg==";
		private const string Percent75Png = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAIAQAAAADsdIMmAAAABGdBTUEAALGOfPtRkwAAAAlwSFlzAAALiQAAC4kBN8nLrQAAABl0RVh0U29mdHdhcmUATWljcm9zb2Z0IE9mZmljZX/tNXEAAAARSURBVBjTYyhn+M9wF4ihNAAyRAaljuEAhQAAAABJRU5ErkJggg==";
		private const string Percent80Png = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAIAQAAAADsdIMmAAAABGdBTUEAALGOfPtRkwAAAAlwSFlzAAALiQAAC4kBN8nLrQAAABl0RVh0U29mdHdhcmUATWljcm9zb2Z0IE9mZmljZX/tNXEAAAARSURBVBjTY3jP8J/hHxBDaQA+YgfXArI7agAAAABJRU5ErkJggg==";
		private const string Percent90Png = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAIAQAAAADsdIMmAAAABGdBTUEAALGOfPtRkwAAAAlwSFlzAAALiQAAC4kBN8nLrQAAABl0RVh0U29mdHdhcmUATWljcm9zb2Z0IE9mZmljZX/tNXEAAAARSURBVBjTY/jPAILfGSB0PQA/CAdxGFHVXwAAAABJRU5ErkJggg==";
		/// <summary>
		/// Percent10 through Percent40 come after Percent90 rather than in numeric order. The
		/// lookup goes by switch case label, so declaration order has no effect on which string a
		/// pattern receives.
		/// </summary>
		private const string Percent10Png = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAIAQAAAADsdIMmAAAABGdBTUEAALGOfPtRkwAAAAlwSFlzAAALiQAAC4kBN8nLrQAAABl0RVh0U29mdHdhcmUATWljcm9zb2Z0IE9mZmljZX/tNXEAAAARSURBVBjTY2hgYGDgAGIoDQALgAERB1REGQAAAABJRU5ErkJggg==";
		private const string Percent20Png = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAIAQAAAADsdIMmAAAABGdBTUEAALGOfPtRkwAAAAlwSFlzAAALiQAAC4kBN8nLrQAAABl0RVh0U29mdHdhcmUATWljcm9zb2Z0IE9mZmljZX/tNXEAAAARSURBVBjTY+hgYGBQAmIoDQANnAFVZcGIBQAAAABJRU5ErkJggg==";
		private const string Percent25Png = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAIAQAAAADsdIMmAAAABGdBTUEAALGOfPtRkwAAAAlwSFlzAAALiQAAC4kBN8nLrQAAABl0RVh0U29mdHdhcmUATWljcm9zb2Z0IE9mZmljZX/tNXEAAAAOSURBVBjTY+hgUGJAwgAW6AKpajx7ugAAAABJRU5ErkJggg==";
		private const string Percent30Png = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAIAQAAAADsdIMmAAAABGdBTUEAALGOfPtRkwAAAAlwSFlzAAALiQAAC4kBN8nLrQAAABl0RVh0U29mdHdhcmUATWljcm9zb2Z0IE9mZmljZX/tNXEAAAATSURBVBjTY1jF4MKwikGQAUoDAB1qA1PQKOThAAAAAElFTkSuQmCC";
		private const string Percent40Png = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAIAQAAAADsdIMmAAAABGdBTUEAALGOfPtRkwAAAAlwSFlzAAALiQAAC4kBN8nLrQAAABl0RVh0U29mdHdhcmUATWljcm9zb2Z0IE9mZmljZX/tNXEAAAAUSURBVBjTY1jFEMqwiiGQAUKLAgAg4AO5xCZ6WgAAAABJRU5ErkJggg==";

		#region(Static)Constructor


		/// <summary>
		/// The private parameterless constructor stops code outside the class from creating
		/// instances, so callers reach the data only through the static methods.
		/// </summary>
		private PatternImages()
		{
		}

		#endregion

		#region 公共Static方法

		/// <summary>
		/// 根据图案类型返回图案位图。
		/// </summary>
		public static System.IO.Stream GetPatternStream(PatternType patternType)
		{
			// The try block covers the decode inside GetPatternBytes as well as the stream
			// creation. A FormatException from a malformed constant, or any other exception,
			// therefore ends in the empty catch and falls through to the null return instead of
			// reaching the caller.
			try
			{

				// A fresh array is decoded on every call, so the stream built below is the only
				// holder of these bytes, and nothing written to it affects later calls.
				byte[] data = GetPatternBytes(patternType);
				// Null here means the pattern had no case in GetPatternBytes. The
				// MemoryStream(byte[]) constructor wraps the array without copying and starts at
				// position 0. Its capacity is fixed, so the stream can be read from the start but
				// cannot grow if written to.
				if (data != null)
					return new MemoryStream(data);

			}
			catch (Exception)
			{
			}
			// This line is reached both when no case matched and when an exception was swallowed,
			// and callers cannot tell these apart. The result must be null-checked before use. For
			// example, a PatternType value without a case gives null bytes, skips the
			// MemoryStream, and returns null here.
			return null;
		}


		/// <summary>
		/// 根据图案类型返回图案位图。
		/// </summary>
		public static byte[] GetPatternBytes(PatternType patternType)
		{
			// The variable starts as null. Any patternType without a case, including an integer
			// cast to PatternType outside its declared members, leaves it null, and the method
			// returns null instead of throwing.
			byte[] data = null;
			// The switch has no default branch, and every branch only assigns data and breaks, so
			// each call decodes at most one Base64 constant. Unlike GetPatternStream, this method
			// has no try/catch. A FormatException from Convert.FromBase64String therefore
			// propagates to callers that use it directly.
			switch (patternType)
			{
				// Each case decodes its constant into a new byte array. Two calls with the same
				// pattern return equal contents in distinct arrays, so a caller may modify the
				// returned array without changing what other callers receive.
				case PatternType.Percent5:
					data = Convert.FromBase64String(Percent5Png);
					break;
				// Percent50 is grouped with Percent5 at the top, away from the other Percent cases
				// further down. Case order in a switch does not affect the result, because the
				// compiler rejects duplicate case labels, so each value matches at most one case.
				case PatternType.Percent50:
					data = Convert.FromBase64String(Percent50Png);
					break;
				case PatternType.LightDownwardDiagonal:
					data = Convert.FromBase64String(LightDownwardDiagonalPng);
					break;
				case PatternType.LightVertical:
					data = Convert.FromBase64String(LightVerticalPng);
					break;
				case PatternType.DashedDownwardDiagonal:
					data = Convert.FromBase64String(DashedDownwardDiagonalPng);
					break;
				case PatternType.ZigZag:
					data = Convert.FromBase64String(ZigZagPng);
					break;
				case PatternType.Divot:
					data = Convert.FromBase64String(DivotPng);
					break;
				case PatternType.SmallGrid:
					data = Convert.FromBase64String(SmallGridPng);
					break;
				case PatternType.LargeGrid:
					data = Convert.FromBase64String(LargeGridPng);
					break;
				case PatternType.SmallCheckerBoard:
					data = Convert.FromBase64String(SmallCheckerBoardPng);
					break;
				case PatternType.LargeCheckerBoard:
					data = Convert.FromBase64String(LargeCheckerBoardPng);
					break;
				// The diamond, grid and brick cases follow the same shape as all others: decode
				// the one paired constant and leave the switch. A mismatch between a case and its
				// constant would silently return another pattern's data, since nothing checks the
				// pairing.
				case PatternType.OutlinedDiamond:
					data = Convert.FromBase64String(OutlinedDiamondPng);
					break;
				case PatternType.SolidDiamond:
					data = Convert.FromBase64String(SolidDiamondPng);
					break;
				case PatternType.DottedGrid:
					data = Convert.FromBase64String(DottedGridPng);
					break;
				case PatternType.DottedDiamond:
					data = Convert.FromBase64String(DottedDiamondPng);
					break;
				case PatternType.Shingle:
					data = Convert.FromBase64String(ShinglePng);
					break;
				case PatternType.Trellis:
					data = Convert.FromBase64String(TrellisPng);
					break;
				case PatternType.Sphere:
					data = Convert.FromBase64String(SpherePng);
					break;
				case PatternType.Wave:
					data = Convert.FromBase64String(WavePng);
					break;
				case PatternType.DiagonalBrick:
					data = Convert.FromBase64String(DiagonalBrickPng);
					break;
				case PatternType.HorizontalBrick:
					data = Convert.FromBase64String(HorizontalBrickPng);
					break;
				case PatternType.Weave:
					data = Convert.FromBase64String(WeavePng);
					break;
				case PatternType.Plaid:
					data = Convert.FromBase64String(PlaidPng);
					break;
				case PatternType.DashedUpwardDiagonal:
					data = Convert.FromBase64String(DashedUpwardDiagonalPng);
					break;
				case PatternType.DashedHorizontal:
					data = Convert.FromBase64String(DashedHorizontalPng);
					break;
				case PatternType.DashedVertical:
					data = Convert.FromBase64String(DashedVerticalPng);
					break;
				case PatternType.SmallConfetti:
					data = Convert.FromBase64String(SmallConfettiPng);
					break;
				case PatternType.LargeConfetti:
					data = Convert.FromBase64String(LargeConfettiPng);
					break;
				case PatternType.LightHorizontal:
					data = Convert.FromBase64String(LightHorizontalPng);
					break;
				case PatternType.NarrowVertical:
					data = Convert.FromBase64String(NarrowVerticalPng);
					break;
				case PatternType.NarrowHorizontal:
					// From here on the constants are qualified with the class name. Inside the
					// class this resolves to the same constants as the unqualified names above, so
					// behaviour is identical either way.
					data = Convert.FromBase64String(PatternImages.NarrowHorizontalPng);
					break;
				case PatternType.DarkVertical:
					data = Convert.FromBase64String(PatternImages.DarkVerticalPng);
					break;
				case PatternType.DarkHorizontal:
					data = Convert.FromBase64String(PatternImages.DarkHorizontalPng);
					break;
				case PatternType.LightUpwardDiagonal:
					data = Convert.FromBase64String(PatternImages.LightUpwardDiagonalPng);
					break;
				case PatternType.DarkDownwardDiagonal:
					data = Convert.FromBase64String(PatternImages.DarkDownwardDiagonalPng);
					break;
				case PatternType.DarkUpwardDiagonal:
					data = Convert.FromBase64String(PatternImages.DarkUpwardDiagonalPng);
					break;
				case PatternType.WideDownwardDiagonal:
					data = Convert.FromBase64String(PatternImages.WideDownwardDiagonalPng);
					break;
				case PatternType.WideUpwardDiagonal:
					data = Convert.FromBase64String(PatternImages.WideUpwardDiagonalPng);
					break;
				// The remaining Percent cases start here, split from Percent5 and Percent50 above.
				// Adding or moving one only needs its label to stay unique, because ordering among
				// cases has no effect.
				case PatternType.Percent60:
					data = Convert.FromBase64String(PatternImages.Percent60Png);
					break;
				case PatternType.Percent70:
					data = Convert.FromBase64String(PatternImages.Percent70Png);
					break;
				case PatternType.Percent75:
					data = Convert.FromBase64String(PatternImages.Percent75Png);
					break;
				case PatternType.Percent80:
					data = Convert.FromBase64String(PatternImages.Percent80Png);
					break;
				case PatternType.Percent90:
					data = Convert.FromBase64String(PatternImages.Percent90Png);
					break;
				case PatternType.Percent10:
					data = Convert.FromBase64String(PatternImages.Percent10Png);
					break;
				case PatternType.Percent20:
					data = Convert.FromBase64String(PatternImages.Percent20Png);
					break;
				case PatternType.Percent25:
					data = Convert.FromBase64String(PatternImages.Percent25Png);
					break;
				case PatternType.Percent30:
					data = Convert.FromBase64String(PatternImages.Percent30Png);
					break;
				// This is the last case. A pattern added to PatternType without a case here falls
				// past the switch with data still null, and GetPatternStream turns that into a
				// null stream.
				case PatternType.Percent40:
					data = Convert.FromBase64String(PatternImages.Percent40Png);
					break;
			}

			// Returns either the freshly decoded bytes or null. The method checks only that the
			// Base64 text decodes; it does not inspect what the decoded bytes contain.
			return data;
		}

		#endregion

	}
}
