using System;

namespace GrapeCity.Documents.Buffers
{
    /// <summary>
    /// A number of a CFF DICT or charstring: an integer (<see cref="ir"/>) or a real (<see cref="is"/>).
    /// </summary>
    internal abstract class iq
    {
        /// <summary>The value as an integer (a real is truncated).</summary>
        internal abstract int m { get; }

        /// <summary>The value as a real.</summary>
        internal abstract float k { get; }

        /// <summary>True for an integer operand.</summary>
        internal abstract bool l { get; }
    }

    /// <summary>An integer operand.</summary>
    internal sealed class ir : iq
    {
        readonly int _value;

        internal ir(int value)
        {
            _value = value;
        }

        internal override int m => _value;

        internal override float k => _value;

        internal override bool l => true;

        public override string ToString() => _value.ToString();
    }

    /// <summary>A real operand.</summary>
    internal class @is : iq
    {
        readonly float _value;

        internal @is(float value)
        {
            _value = value;
        }

        internal override int m => (int)_value;

        internal override float k => _value;

        internal override bool l => false;

        public override string ToString() => _value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>A real operand read from a DICT, with its encoded bytes so it is written back unchanged.</summary>
    internal sealed class it : @is
    {
        /// <summary>The encoded bytes, the 30 operator byte included.</summary>
        internal readonly byte[] a;

        internal it(float value, byte[] encoded) : base(value)
        {
            a = encoded;
        }
    }

    /// <summary>
    /// The argument stack of the charstring interpreter. Operators pop their arguments from the
    /// top (<see cref="e"/>, <see cref="f"/>, <see cref="g"/>) or take them in order from the bottom
    /// (<see cref="j"/>).
    /// </summary>
    internal sealed class iu
    {
        readonly iq[] _items;
        int _bottom;
        int _top;

        internal iu(int capacity)
        {
            _items = new iq[capacity];
        }

        /// <summary>The count of operands on the stack.</summary>
        internal int i_ => _top - _bottom;

        /// <summary>Clears the stack.</summary>
        internal void a()
        {
            _bottom = 0;
            _top = 0;
        }

        /// <summary>Pushes an operand.</summary>
        internal void b(iq value)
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
        internal iq e()
        {
            if (_top == _bottom)
                throw new System.IO.InvalidDataException("The charstring argument stack is empty.");
            return _items[--_top];
        }

        /// <summary>Pops the top operand as an integer.</summary>
        internal int f() => e().m;

        /// <summary>Pops the top operand as a real.</summary>
        internal float g() => e().k;

        /// <summary>Takes the bottom operand (the first pushed) as a real.</summary>
        internal float j()
        {
            if (_top == _bottom)
                throw new System.IO.InvalidDataException("The charstring argument stack is empty.");
            var v = _items[_bottom++];
            if (_bottom == _top)
                _bottom = _top = 0;
            return v.k;
        }
    }

    /// <summary>
    /// One command of a glyph outline decoded from a charstring; <see cref="c"/>, <see cref="d"/>
    /// is the point it ends at.
    /// </summary>
    public abstract class CharStringCommand
    {
        internal float c;
        internal float d;

        protected CharStringCommand(float x, float y)
        {
            c = x;
            d = y;
        }

        public float x => c;

        public float y => d;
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
        internal float a, b;
        /// <summary>The second control point.</summary>
        internal float g, h;

        public CubicCurveCommand(float control1X, float control1Y, float control2X, float control2Y, float x, float y) : base(x, y)
        {
            a = control1X;
            b = control1Y;
            g = control2X;
            h = control2Y;
        }

        public float x1 => a;
        public float y1 => b;
        /// <summary>The end point.</summary>
        public float x2 => c;
        public float y2 => d;
        /// <summary>The second control point.</summary>
        public float x3 => g;
        public float y3 => h;
    }
}
