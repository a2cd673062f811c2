/*
 * Extension methods converting fonts between the Excel library's XLFont and GDI+ Font, mapping
 * bold, italic, strikeout and underline both ways with sizes in points.
 */
using C1.Excel;
using System;
using System.Drawing;

internal static class XLFontConverter
{
    public static Font ToFont(this XLFont xlFont)
    {
        FontStyle style = 0;
        if (xlFont.Bold)
        {
            style |= FontStyle.Bold;
        }

        if (xlFont.Italic)
        {
            style |= FontStyle.Italic;
        }

        if (xlFont.Strikeout)
        {
            style |= FontStyle.Strikeout;
        }

        // Any underline style other than none becomes plain Underline, so converting back yields
        // Single.
        if (xlFont.Underline != 0)
        {
            style |= FontStyle.Underline;
        }

        if (xlFont.Bold)
        {
            style |= FontStyle.Bold;
        }

        return new Font(xlFont.FontName, Convert.ToSingle(xlFont.FontSize), style, GraphicsUnit.Point);
    }

    public static XLFont ToXLFont(this Font font, Color ForeColor)
    {
        // Script is always None and the color comes from the caller, since a GDI+ Font carries
        // neither.
        return new XLFont(font.Name, font.Size, font.Bold, font.Italic, font.Strikeout, XLFontScript.None, font.Underline ? XLUnderlineStyle.Single : XLUnderlineStyle.None, ForeColor, font.GdiCharSet);
    }
}
