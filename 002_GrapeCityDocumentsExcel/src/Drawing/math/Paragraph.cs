/*
 * Holds a TextRun format and an ordered list of Line2 runs created on first access. Clone copies
 * both through TextRun.Clone and Line2.Clone, and Line2.Clone in turn calls Shape2.Clone on each
 * item.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class Paragraph
    {
        private TextRun format;

        private List<Line2> runs;

        public TextRun Format { get => format; set => format = value; }

        public List<Line2> Runs { get => runs ?? (runs = new List<Line2>()); set => runs = value; }

        public Paragraph Clone()
        {
            Paragraph clone = (Paragraph)MemberwiseClone();
            if (format != null)
            {
                clone.format = format.Clone();
            }
            // Clone checks the field rather than the Runs getter, so a list that was never created
            // stays null in the clone instead of being allocated. Null lines inside the list are
            // kept as null in the same positions.
            if (runs != null)
            {
                clone.runs = new List<Line2>(runs.Count);
                foreach (var line in runs)
                    clone.runs.Add(line?.Clone());
            }
            else
            {
                clone.runs = null;
            }
            return clone;
        }
    }
}
