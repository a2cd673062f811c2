using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.ColorSpaces
{
    /// <summary>
    /// Converts lengths between the units of a graphics (at its resolution, dots per inch) and
    /// PDF points (1/72 inch).
    /// </summary>
    internal sealed class UnitConverter
    {
        public UnitConverter(float resolution)
        {
            Resolution = resolution > 0 ? resolution : 72f;
        }

        /// <summary>Gets the units per inch of the graphics.</summary>
        public float Resolution { get; }

        /// <summary>Converts a length in graphics units to points.</summary>
        public float ToPoints(float value) => value * 72f / Resolution;

        /// <summary>Converts a length in points to graphics units.</summary>
        public float FromPoints(float value) => value * Resolution / 72f;
    }

    /// <summary>
    /// The current transformation matrix of content with the matrices saved by q.
    /// </summary>
    internal sealed class MatrixState
    {
        private readonly Stack<Matrix3x2> m_Saved = new Stack<Matrix3x2>();

        /// <summary>Gets the current matrix, relative to the one the content started with.</summary>
        public Matrix3x2 Current { get; private set; } = Matrix3x2.Identity;

        /// <summary>Gets how many q are open (saved and not restored).</summary>
        public int Depth => m_Saved.Count;

        /// <summary>True when the content leaves the matrix as it found it, with no q open.</summary>
        public bool IsIdentity => m_Saved.Count == 0 && Current.IsIdentity;

        public void Save() => m_Saved.Push(Current);

        /// <summary>Restores the matrix saved last; false when none is open (a Q too many).</summary>
        public bool Restore()
        {
            if (m_Saved.Count == 0)
                return false;
            Current = m_Saved.Pop();
            return true;
        }

        public void Concat(Matrix3x2 m) => Current = m * Current;

        public MatrixState Clone()
        {
            var copy = new MatrixState { Current = Current };
            var saved = m_Saved.ToArray();
            // ToArray gives the top first: push from the bottom.
            for (int i = saved.Length - 1; i >= 0; i--)
                copy.m_Saved.Push(saved[i]);
            return copy;
        }
    }

    /// <summary>
    /// What a content stream leaves behind at its end that content appended to it would run in:
    /// the matrix with the open q, the text object and marked content not closed, and the Q
    /// without a q (which would undo a state saved before the content).
    /// </summary>
    internal sealed class ContentState
    {
        /// <summary>Gets the matrix state.</summary>
        public MatrixState Matrices { get; private set; } = new MatrixState();

        /// <summary>Gets how many Q stand without their q: appending to such content is not safe.</summary>
        public int NoOpt { get; internal set; }

        /// <summary>Gets whether a text object (BT) is open.</summary>
        public bool InText { get; internal set; }

        /// <summary>Gets how many marked-content sequences (BMC, BDC) are open.</summary>
        public int MarkedDepth { get; internal set; }

        /// <summary>Takes one operator of the content into account.</summary>
        internal void Apply(string op, List<IPdfObject> operands)
        {
            switch (op)
            {
                case "q": Matrices.Save(); break;
                case "Q":
                    if (!Matrices.Restore())
                        NoOpt++;
                    break;
                case "cm":
                    if (operands.Count >= 6)
                    {
                        float N(int i) => operands[operands.Count - 6 + i] is IPdfNumber n ? n.AsFloat() : 0f;
                        Matrices.Concat(new Matrix3x2(N(0), N(1), N(2), N(3), N(4), N(5)));
                    }
                    break;
                case "BT": InText = true; break;
                case "ET": InText = false; break;
                case "BMC":
                case "BDC": MarkedDepth++; break;
                case "EMC":
                    if (MarkedDepth > 0)
                        MarkedDepth--;
                    break;
            }
        }

        public ContentState Clone() => new ContentState { Matrices = Matrices.Clone(), NoOpt = NoOpt, InText = InText, MarkedDepth = MarkedDepth };
    }

    /// <summary>
    /// The operators content appended after a content stream must write first to close what the
    /// content left open (ET for a text object, EMC for each marked-content sequence).
    /// </summary>
    internal sealed class ContentClosers
    {
        private readonly List<string> m_Operators = new List<string>();

        public IReadOnlyList<string> Operators => m_Operators;

        public bool IsEmpty() => m_Operators.Count == 0;

        internal void Set(ContentState state)
        {
            m_Operators.Clear();
            if (state.InText)
                m_Operators.Add("ET");
            for (int i = 0; i < state.MarkedDepth; i++)
                m_Operators.Add("EMC");
        }
    }

    /// <summary>
    /// Reads a content stream through to its end for the state it leaves (see <see cref="ContentState"/>),
    /// so that new content can be appended to it as it is or after wrapping it.
    /// </summary>
    internal sealed class PdfReader
    {
        private readonly ContentSource m_Source;

        public PdfReader(ContentSource source, PageResources resources, UnitConverter units)
        {
            m_Source = source;
            Resources = resources;
            Units = units;
        }

        /// <summary>Gets the resources of the content.</summary>
        public PageResources Resources { get; }

        /// <summary>Gets the units of the graphics that draws after the content.</summary>
        public UnitConverter Units { get; }

        /// <summary>The state the content leaves.</summary>
        public readonly ContentState state = new ContentState();

        /// <summary>What must be closed before content is appended.</summary>
        public readonly ContentClosers Iresults = new ContentClosers();

        /// <summary>Reads all the operators of the content.</summary>
        public void ReadContentStream()
        {
            var operands = new List<IPdfObject>();
            try
            {
                while (m_Source.ReadOperator(operands, out var op))
                {
                    if (op == "BI")
                        m_Source.ReadInlineImage(out _, out _);
                    else
                        state.Apply(op, operands);
                }
            }
            catch (Exception) when (m_Source.SuppressErrors)
            {
                // Content that cannot be read to its end counts as far as it was read.
            }
            Iresults.Set(state);
        }
    }

    /// <summary>
    /// Writes content operators after existing content: as they come when the existing content
    /// leaves a clean state, or after the existing content wrapped in q ... Q with what it left
    /// open closed.
    /// </summary>
    internal sealed class PdfWriter : ContentWriter
    {
        private readonly EldeRaDocument m_Doc;
        private int m_Wrapped;

        /// <summary>
        /// Makes a writer that appends to dest (from its end); state is what the content already
        /// in dest leaves (null for a new state).
        /// </summary>
        public PdfWriter(EldeRaDocument doc, Stream dest, ContentState state, bool ownsStream)
            : base(doc, SeekEnd(dest), null, ownsStream)
        {
            m_Doc = doc;
            State = state?.Clone() ?? new ContentState();
        }

        private static Stream SeekEnd(Stream s)
        {
            s.Seek(0, SeekOrigin.End);
            return s;
        }

        /// <summary>Gets the state of the content written so far.</summary>
        public ContentState State { get; }

        /// <summary>Saves the graphics state (q), so that content written next can be undone with <see cref="Finish"/>.</summary>
        public void UpdateState()
        {
            StartNewLine();
            WriteOperator("q");
            m_Wrapped++;
        }

        /// <summary>
        /// Copies the content of src (from its start) to the output; with analyze, the state it
        /// leaves is taken into <see cref="State"/>.
        /// </summary>
        public void Write(Stream src, bool analyze)
        {
            src.Seek(0, SeekOrigin.Begin);
            var ms = new MemoryStream();
            src.CopyTo(ms);
            var bytes = ms.ToArray();
            StartNewLine();
            Write(bytes);
            StartNewLine();
            if (analyze)
            {
                var reader = new ContentSource(m_Doc, new MemoryStream(bytes, false), true);
                var operands = new List<IPdfObject>();
                while (reader.ReadOperator(operands, out var op))
                {
                    if (op == "BI")
                        reader.ReadInlineImage(out _, out _);
                    else
                        State.Apply(op, operands);
                }
            }
        }

        /// <summary>Closes what the content written left open: its text object and marked content.</summary>
        public void Convert()
        {
            var closers = new ContentClosers();
            closers.Set(State);
            foreach (var op in closers.Operators)
            {
                StartNewLine();
                WriteOperator(op);
            }
            State.InText = false;
            State.MarkedDepth = 0;
        }

        /// <summary>Restores the graphics state: Q for each q the content left open and for those of <see cref="UpdateState"/>.</summary>
        public void Finish()
        {
            int open = State.Matrices.Depth + m_Wrapped;
            for (int i = 0; i < open; i++)
            {
                StartNewLine();
                WriteOperator("Q");
            }
            while (State.Matrices.Restore())
            {
            }
            m_Wrapped = 0;
            StartNewLine();
            Flush();
        }
    }
}
