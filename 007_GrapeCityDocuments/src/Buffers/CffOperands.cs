using System;

namespace GrapeCity.Documents.Buffers
{
    /// <summary>
    /// A number of a CFF DICT or charstring: an integer (<see cref="CffIntegerOperand"/>) or a real (<see cref="CffRealOperand"/>).
    /// </summary>
    internal abstract class CffOperand
    {
        /// <summary>The value as an integer (a real is truncated).</summary>
        internal abstract int IntValue { get; }

        /// <summary>The value as a real.</summary>
        internal abstract float FloatValue { get; }

        /// <summary>True for an integer operand.</summary>
        internal abstract bool IsInteger { get; }
    }

    /// <summary>An integer operand.</summary>
    internal sealed class CffIntegerOperand : CffOperand
    {
        readonly int _value;

        internal CffIntegerOperand(int value)
        {
            _value = value;
        }

        internal override int IntValue => _value;

        internal override float FloatValue => _value;

        internal override bool IsInteger => true;

        public override string ToString() => _value.ToString();
    }

    /// <summary>A real operand.</summary>
    internal class CffRealOperand : CffOperand
    {
        readonly float _value;

        internal CffRealOperand(float value)
        {
            _value = value;
        }

        internal override int IntValue => (int)_value;

        internal override float FloatValue => _value;

        internal override bool IsInteger => false;

        public override string ToString() => _value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>A real operand read from a DICT, with its encoded bytes so it is written back unchanged.</summary>
    internal sealed class CffEncodedRealOperand : CffRealOperand
    {
        /// <summary>The encoded bytes, the 30 operator byte included.</summary>
        internal readonly byte[] Encoded;

        internal CffEncodedRealOperand(float value, byte[] encoded) : base(value)
        {
            Encoded = encoded;
        }
    }

    /// <summary>
    /// The argument stack of the charstring interpreter. Operators pop their arguments from the
    /// top (<see cref="Pop"/>, <see cref="PopInt"/>, <see cref="PopFloat"/>) or take them in order from the bottom
    /// (<see cref="TakeBottom"/>).
    /// </summary>
    internal sealed class CharStringArgumentStack
    {
        readonly CffOperand[] _items;
        int _bottom;
        int _top;

        internal CharStringArgumentStack(int capacity)
        {
            _items = new CffOperand[capacity];
        }

        /// <summary>The count of operands on the stack.</summary>
        internal int Count => _top - _bottom;

        /// <summary>Clears the stack.</summary>
        internal void Clear()
        {
            _bottom = 0;
            _top = 0;
        }

        /// <summary>Pushes an operand.</summary>
        internal void Push(CffOperand value)
        {
            if (_bottom > 0 && _top == _items.Length)
            {
                Array.Copy(_items, _bottom, _items, 0, _top - _bottom);
                _top -= _bottom;
                _bottom = 0;
            }
            if (_top == _items.Length)
                throw new System.IO.InvalidDataException("The charstring argument stack overflows.");
            _items[_top++] = value;
        }

        /// <summary>Pops the top operand.</summary>
        internal CffOperand Pop()
        {
            if (_top == _bottom)
                throw new System.IO.InvalidDataException("The charstring argument stack is empty.");
            return _items[--_top];
        }

        /// <summary>Pops the top operand as an integer.</summary>
        internal int PopInt() => Pop().IntValue;

        /// <summary>Pops the top operand as a real.</summary>
        internal float PopFloat() => Pop().FloatValue;

        /// <summary>Takes the bottom operand (the first pushed) as a real.</summary>
        internal float TakeBottom()
        {
            if (_top == _bottom)
                throw new System.IO.InvalidDataException("The charstring argument stack is empty.");
            var v = _items[_bottom++];
            if (_bottom == _top)
                _bottom = _top = 0;
            return v.FloatValue;
        }
    }

    /// <summary>
    /// One command of a glyph outline decoded from a charstring; <see cref="EndX"/>, <see cref="EndY"/>
    /// is the point it ends at.
    /// </summary>
    public abstract class CharStringCommand
    {
        internal float EndX;
        internal float EndY;

        protected CharStringCommand(float x, float y)
        {
            EndX = x;
            EndY = y;
        }

        public float x => EndX;

        public float y => EndY;
    }

    /// <summary>Starts a new contour at the point.</summary>
    public sealed class MoveCommand : CharStringCommand
    {
        public MoveCommand(float x, float y) : base(x, y)
        {
        }
    }

    /// <summary>A straight line to the point.</summary>
    public sealed class LineCommand : CharStringCommand
    {
        public LineCommand(float x, float y) : base(x, y)
        {
        }
    }

    /// <summary>A cubic Bezier curve with two control points to the end point.</summary>
    public sealed class CubicCurveCommand : CharStringCommand
    {
        /// <summary>The first control point.</summary>
        internal float Control1X, Control1Y;
        /// <summary>The second control point.</summary>
        internal float Control2X, Control2Y;

        public CubicCurveCommand(float control1X, float control1Y, float control2X, float control2Y, float x, float y) : base(x, y)
        {
            Control1X = control1X;
            Control1Y = control1Y;
            Control2X = control2X;
            Control2Y = control2Y;
        }

        public float x1 => Control1X;
        public float y1 => Control1Y;
        /// <summary>The end point.</summary>
        public float x2 => EndX;
        public float y2 => EndY;
        /// <summary>The second control point.</summary>
        public float x3 => Control2X;
        public float y3 => Control2Y;
    }
}
