using System;
using System.Collections.Generic;
using System.IO;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The texts the page setup reads from a loaded file and the header pictures it prints: the
    /// areas of the print names (Print_Titles' whole rows and whole columns, Print_Area), the
    /// lengths of a VML style in points, and a picture's type by its file name or its bytes.
    /// </summary>
    internal static class PrintAreaText
    {
        /// <summary>
        /// The areas of a name's formula (=Sheet1!$1:$2,Sheet1!$A:$B) without sheet names, joined
        /// by commas: all of them, or only the whole rows or whole columns.
        /// </summary>
        internal static string SelectAreas(string formula, bool? rows)
        {
            if (string.IsNullOrWhiteSpace(formula))
            {
                return null;
            }
            string text = formula.Trim();
            if (text.StartsWith("=", StringComparison.Ordinal))
            {
                text = text.Substring(1);
            }
            List<string> areas = new List<string>();
            foreach (string part in SplitAreas(text))
            {
                string area = part.Trim();
                int bang = area.LastIndexOf('!');
                if (bang >= 0)
                {
                    area = area.Substring(bang + 1);
                }
                if (area.Length == 0)
                {
                    continue;
                }
                if (rows.HasValue && IsWholeLines(area, rows.Value) == false)
                {
                    continue;
                }
                areas.Add(area);
            }
            return areas.Count > 0 ? string.Join(",", areas) : null;
        }

        /// <summary>The areas of a reference list, split at the commas outside quoted sheet names.</summary>
        internal static IEnumerable<string> SplitAreas(string text)
        {
            int start = 0;
            bool quoted = false;
            for (int index = 0; index < text.Length; index++)
            {
                char c = text[index];
                if (c == '\'')
                {
                    quoted = !quoted;
                }
                else if (c == ',' && !quoted)
                {
                    yield return text.Substring(start, index - start);
                    start = index + 1;
                }
            }
            yield return text.Substring(start);
        }

        /// <summary>Whether an area is whole rows ($1:$6, both ends digits) or whole columns ($A:$B, both ends letters).</summary>
        internal static bool IsWholeLines(string area, bool rows)
        {
            string[] ends = area.Replace("$", string.Empty).Split(':');
            foreach (string end in ends)
            {
                if (end.Length == 0)
                {
                    return false;
                }
                foreach (char c in end)
                {
                    if (rows ? !char.IsDigit(c) : !char.IsLetter(c))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>A length of a VML style in points: pt, in, cm, mm, pc, px (96 an inch), or EMU when it has no unit.</summary>
        internal static double ToPoints(double value, string unit)
        {
            switch ((unit ?? "pt").Trim().ToLowerInvariant())
            {
                case "pt":
                    return value;
                case "in":
                    return value * 72d;
                case "cm":
                    return value * 72d / 2.54d;
                case "mm":
                    return value * 72d / 25.4d;
                case "pc":
                    return value * 12d;
                case "px":
                    return value * 0.75d;
                case "":
                    return value / 12700d;
                default:
                    return value;
            }
        }

        /// <summary>The picture's type by its file's extension, else by its first bytes.</summary>
        internal static Drawing.ImageType GetImageType(string fileName, byte[] data)
        {
            switch ((Path.GetExtension(fileName) ?? string.Empty).ToLowerInvariant())
            {
                case ".png":
                    return Drawing.ImageType.PNG;
                case ".jpg":
                case ".jpeg":
                    return Drawing.ImageType.JPG;
                case ".gif":
                    return Drawing.ImageType.GIF;
                case ".ico":
                    return Drawing.ImageType.ICO;
                case ".svg":
                    return Drawing.ImageType.SVG;
                case ".emf":
                    return Drawing.ImageType.EMF;
                case ".wmf":
                    return Drawing.ImageType.WMF;
            }
            return GetImageType(data);
        }

        /// <summary>The picture's type by its signature: PNG, JPEG, GIF, ICO, EMF, WMF or SVG text; Unknown otherwise.</summary>
        internal static Drawing.ImageType GetImageType(byte[] data)
        {
            if (data == null || data.Length < 4)
            {
                return Drawing.ImageType.Unknown;
            }
            if (data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47)
            {
                return Drawing.ImageType.PNG;
            }
            if (data[0] == 0xFF && data[1] == 0xD8)
            {
                return Drawing.ImageType.JPG;
            }
            if (data[0] == (byte)'G' && data[1] == (byte)'I' && data[2] == (byte)'F')
            {
                return Drawing.ImageType.GIF;
            }
            if (data[0] == 0 && data[1] == 0 && data[2] == 1 && data[3] == 0)
            {
                return Drawing.ImageType.ICO;
            }
            if (data[0] == 0xD7 && data[1] == 0xCD && data[2] == 0xC6 && data[3] == 0x9A)
            {
                return Drawing.ImageType.WMF;
            }
            if (data.Length >= 44 && data[0] == 1 && data[1] == 0 && data[2] == 0 && data[3] == 0
                && data[40] == 0x20 && data[41] == 0x45 && data[42] == 0x4D && data[43] == 0x46)
            {
                return Drawing.ImageType.EMF;
            }
            string head = System.Text.Encoding.UTF8.GetString(data, 0, Math.Min(data.Length, 256)).TrimStart('\uFEFF', ' ', '\t', '\r', '\n');
            if (head.StartsWith("<svg", StringComparison.Ordinal) || (head.StartsWith("<?xml", StringComparison.Ordinal) && head.Contains("<svg")))
            {
                return Drawing.ImageType.SVG;
            }
            return Drawing.ImageType.Unknown;
        }
    }
}
