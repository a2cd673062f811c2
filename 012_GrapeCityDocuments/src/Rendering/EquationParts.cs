/*
 * Decodes a compact byte stream of preset-shape geometry into formula nodes and path commands,
 * then evaluates them to build an IPath. Each ShapeExpression is either a constant or a formula
 * whose operands refer, by index, to earlier nodes in a shared expressions list, so nodes must be
 * added to that list in stream order before anything references them. Evaluation is lazy and
 * cached per node, so a node shared by several parents is computed once. PathFigure reads a header
 * and then its PathCommands, and each command reads its operands through ReadOperand. At render
 * time each command's AppendTo evaluates, scales and optionally mirrors its points and appends
 * them to the path, passing the current point on through ref parameters so that ArcCommand can
 * place its arc relative to where the previous command ended.
 */
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Word.Layout;
using System;

#pragma warning disable 1591
#pragma warning disable 0419
namespace GrapeCity.Documents.Rendering
{
  /// <summary>
  /// A node in a formula tree: either a constant, computed at construction, or a formula with up to
  /// three operand nodes that is evaluated through the Evaluators table.
  /// </summary>
  internal class ShapeExpression
  {
    /// <summary>
    /// A constant node is marked computed, so Evaluate returns the value directly and never uses
    /// _evaluator, which stays null here.
    /// </summary>
    internal ShapeExpression(double value)
    {
      this._value = value;
      this._computed = true;
    }

    /// <summary>
    /// Decodes one expression record and moves data past it. A flag byte comes first; if bit 0 is
    /// set, a 4-byte integer constant follows, 5 bytes in all. Otherwise a formula byte follows,
    /// then the first operand, then either the second and third operands announced by bits 1 and 2,
    /// or, when any of the high four bits is set, implied operands that consume no further bytes.
    /// </summary>
    internal unsafe ShapeExpression(ref byte* data, System.Collections.Generic.List<ShapeExpression> expressions)
    {
      int flags = *data;
      if ((flags & 1) != 0)
      {
        // Constant value.
        this._value = PresetShapeData.ReadInt32(data + 1);
        this._computed = true;
        // Skips the flag byte plus the four constant bytes.
        data = data + 5;
      }
      else
      {
        // The formula byte chooses the evaluator, so it must be a valid ShapeFormula index into
        // Evaluators.
        this._formula = (GrapeCity.Documents.Word.Layout.ShapeFormula)(*(data + 1));
        this._evaluator = ShapeExpression.Evaluators[(int)(this._formula)];
        // Skips the flag and formula bytes before the operands are read.
        data = data + 2;
        this._first = ShapeExpression.ReadOperand(ref data, expressions);
        // With the high nibble zero, operands two and three come from the stream and are present
        // only when bits 1 and 2 are set; an absent operand stays null, so the chosen formula must
        // not read it.
        if ((flags & 240) == 0)
        {
          if ((flags & 2) != 0)
          {
            this._second = ShapeExpression.ReadOperand(ref data, expressions);
          }
          if ((flags & 4) != 0)
          {
            this._third = ShapeExpression.ReadOperand(ref data, expressions);
          }
        }
        else
        {
          // In the compact form the second operand is fixed at One and the high nibble picks a
          // shared constant for the third. For example, flags 0x40 with MulDiv gives first * 1 /
          // 4, a quarter of the first operand. Nibble values not listed leave the third operand
          // unset.
          this._second = ShapeExpression.One;
          switch (flags & 240)
          {
            case 32:
              this._third = ShapeExpression.Two;
              break;
            case 48:
              this._third = ShapeExpression.Three;
              break;
            case 64:
              this._third = ShapeExpression.Four;
              break;
            case 80:
              this._third = ShapeExpression.Five;
              break;
            case 96:
              this._third = ShapeExpression.Six;
              break;
            case 112:
              this._third = ShapeExpression.Eight;
              break;
            case 128:
              this._third = ShapeExpression.Ten;
              break;
            case 144:
              this._third = ShapeExpression.Twelve;
              break;
            case 160:
              this._third = ShapeExpression.Sixteen;
              break;
            case 176:
              this._third = ShapeExpression.ThirtyTwo;
              break;
          }
        }
      }
    }

    /// <summary>
    /// Reads one operand reference and advances data. A byte below 253 indexes expressions, so it
    /// can only refer to nodes already added to the list. 253 and 254 map to the shared Zero and
    /// Large nodes, and 255 is followed by a 4-byte integer. For example, 255 followed by an
    /// encoded 8 consumes five bytes and returns the shared Eight node, while an encoded 7 yields a
    /// new constant node.
    /// </summary>
    internal static unsafe ShapeExpression ReadOperand(ref byte* data, System.Collections.Generic.List<ShapeExpression> expressions)
    {
      int index = *data++;
      if (index < 253)
      {
        return expressions[index];
      }
      else if (index == 253)
      {
        return ShapeExpression.Zero;
      }
      else if (index == 254)
      {
        return ShapeExpression.Large;
      }
      else
      {
        int number = PresetShapeData.ReadInt32(data);
        data = data + 4;
        // Listed constants return the shared static nodes instead of allocating; any other value
        // gets its own constant node.
        switch (number)
        {
          case 1:
            return ShapeExpression.One;
          case 2:
            return ShapeExpression.Two;
          case 3:
            return ShapeExpression.Three;
          case 4:
            return ShapeExpression.Four;
          case 5:
            return ShapeExpression.Five;
          case 6:
            return ShapeExpression.Six;
          case 8:
            return ShapeExpression.Eight;
          case 10:
            return ShapeExpression.Ten;
          case 12:
            return ShapeExpression.Twelve;
          case 16:
            return ShapeExpression.Sixteen;
          case 32:
            return ShapeExpression.ThirtyTwo;
          default:
            return new ShapeExpression(number);
        }
      }
    }

    internal GrapeCity.Documents.Word.Layout.ShapeFormula Formula => this._formula;

    internal ShapeExpression First => this._first;

    internal ShapeExpression Second => this._second;

    internal ShapeExpression Third => this._third;

    /// <summary>
    /// Evaluate overwrites this value unless HasValue is true, so a value set here survives only
    /// alongside HasValue.
    /// </summary>
    internal double Value
    {
      // Value of this node.
      get { return this._value; }
      set { this._value = value; }
    }

    /// <summary>
    /// Clearing this makes the next Evaluate on a formula node recompute through its evaluator.
    /// </summary>
    internal bool HasValue
    {
      // True if this node is computed.
      get { return _computed; }
      set { this._computed = value; }
    }

    /// <summary>
    /// The first call runs the evaluator, which recursively evaluates the operands, and caches the
    /// result. Later calls, including calls from other parents that share this node, return the
    /// cached value.
    /// </summary>
    internal double Evaluate()
    {
      if (!this._computed)
      {
        this._value = this._evaluator(this);
        this._computed = true;
      }
      return this._value;
    }

    /// <summary>
    /// Scales the evaluated value by the AngleToRadians factor, for values that feed trigonometric
    /// calls or arc angles.
    /// </summary>
    internal double EvaluateRadians()
    {
      return this.Evaluate() * 2.9088820866572157e-07;
    }

    /// <summary>
    /// RadiansToAngle below is the reciprocal of this factor. The evaluators use both as literals,
    /// so changing a constant here does not change them.
    /// </summary>
    private const double AngleToRadians = 2.9088820866572157e-07;
    /// <summary>
    /// Indexed by the integer value of ShapeFormula; slots that are given no evaluator stay null.
    /// </summary>
    private static readonly System.Func<ShapeExpression, double>[] Evaluators;
    private readonly System.Func<ShapeExpression, double> _evaluator;
    private double _value;
    private readonly GrapeCity.Documents.Word.Layout.ShapeFormula _formula;
    private readonly ShapeExpression _first;
    private readonly ShapeExpression _second;
    private readonly ShapeExpression _third;
    private bool _computed;
    internal static readonly ShapeExpression Zero;
    internal static readonly ShapeExpression Large;
    internal static readonly ShapeExpression One;
    internal static readonly ShapeExpression Two;
    internal static readonly ShapeExpression Three;
    internal static readonly ShapeExpression Four;
    internal static readonly ShapeExpression Five;
    internal static readonly ShapeExpression Six;
    internal static readonly ShapeExpression Eight;
    internal static readonly ShapeExpression Ten;
    internal static readonly ShapeExpression Twelve;
    internal static readonly ShapeExpression Sixteen;
    internal static readonly ShapeExpression ThirtyTwo;
    private const double RadiansToAngle = 3.437746770784939e+06;

    /// <summary>
    /// Builds the shared constants and the evaluator table. The table is sized by the number of
    /// enum names, which requires ShapeFormula values to run contiguously from zero.
    /// </summary>
    static ShapeExpression()
    {
      ShapeExpression.Zero = new ShapeExpression(0);
      ShapeExpression.Large = new ShapeExpression(100000);
      ShapeExpression.One = new ShapeExpression(1);
      ShapeExpression.Two = new ShapeExpression(2);
      ShapeExpression.Three = new ShapeExpression(3);
      ShapeExpression.Four = new ShapeExpression(4);
      ShapeExpression.Five = new ShapeExpression(5);
      ShapeExpression.Six = new ShapeExpression(6);
      ShapeExpression.Eight = new ShapeExpression(8);
      ShapeExpression.Ten = new ShapeExpression(10);
      ShapeExpression.Twelve = new ShapeExpression(12);
      ShapeExpression.Sixteen = new ShapeExpression(16);
      ShapeExpression.ThirtyTwo = new ShapeExpression(32);
      {
        int length = System.Enum.GetNames(typeof(GrapeCity.Documents.Word.Layout.ShapeFormula)).Length;
        System.Func<ShapeExpression, double>[] evaluators = new System.Func<ShapeExpression, double>[length];
        evaluators[(int)GrapeCity.Documents.Word.Layout.ShapeFormula.MulDiv] = ShapeExpression.MultiplyDivide;
        evaluators[(int)GrapeCity.Documents.Word.Layout.ShapeFormula.AddSub] = ShapeExpression.AddSubtract;
        evaluators[(int)GrapeCity.Documents.Word.Layout.ShapeFormula.AddDiv] = ShapeExpression.AddDivide;
        evaluators[(int)GrapeCity.Documents.Word.Layout.ShapeFormula.IfElse] = ShapeExpression.IfElse;
        evaluators[(int)GrapeCity.Documents.Word.Layout.ShapeFormula.Abs] = ShapeExpression.Absolute;
        evaluators[(int)GrapeCity.Documents.Word.Layout.ShapeFormula.At2] = ShapeExpression.ArcTan;
        evaluators[(int)GrapeCity.Documents.Word.Layout.ShapeFormula.Cat2] = ShapeExpression.CosArcTan;
        evaluators[(int)GrapeCity.Documents.Word.Layout.ShapeFormula.Cos] = ShapeExpression.Cosine;
        evaluators[(int)GrapeCity.Documents.Word.Layout.ShapeFormula.Max] = ShapeExpression.Maximum;
        evaluators[(int)GrapeCity.Documents.Word.Layout.ShapeFormula.Min] = ShapeExpression.Minimum;
        evaluators[(int)GrapeCity.Documents.Word.Layout.ShapeFormula.Mod] = ShapeExpression.Modulus;
        evaluators[(int)GrapeCity.Documents.Word.Layout.ShapeFormula.Pin] = ShapeExpression.Pin;
        evaluators[(int)GrapeCity.Documents.Word.Layout.ShapeFormula.Sat2] = ShapeExpression.SinArcTan;
        evaluators[(int)GrapeCity.Documents.Word.Layout.ShapeFormula.Sin] = ShapeExpression.Sine;
        evaluators[(int)GrapeCity.Documents.Word.Layout.ShapeFormula.Sqrt] = ShapeExpression.SquareRoot;
        evaluators[(int)GrapeCity.Documents.Word.Layout.ShapeFormula.Tan] = ShapeExpression.Tangent;
        evaluators[(int)GrapeCity.Documents.Word.Layout.ShapeFormula.Val] = ShapeExpression.Identity;
        ShapeExpression.Evaluators = evaluators;
      }
    }

    /// <summary>
    /// MulDiv: first * second / third. A zero third gives infinity or NaN under double arithmetic
    /// rather than an exception.
    /// </summary>
    private static double MultiplyDivide(ShapeExpression node)
    {
      double x = node.First.Evaluate();
      double y = node.Second.Evaluate();
      double z = node.Third.Evaluate();
      return x * y / z;
    }

    /// <summary>
    /// AddSub: first + second - third; for example, 10, 5 and 3 give 12.
    /// </summary>
    private static double AddSubtract(ShapeExpression node)
    {
      double x = node.First.Evaluate();
      double y = node.Second.Evaluate();
      double z = node.Third.Evaluate();
      return x + y - z;
    }

    /// <summary>
    /// AddDiv: (first + second) / third; for example, 4, 6 and 2 give 5.
    /// </summary>
    private static double AddDivide(ShapeExpression node)
    {
      double x = node.First.Evaluate();
      double y = node.Second.Evaluate();
      double z = node.Third.Evaluate();
      return (x + y) / z;
    }

    /// <summary>
    /// IfElse returns the second operand when the first is strictly positive, and the third
    /// otherwise (including for zero or NaN). All three operands are evaluated in either case.
    /// </summary>
    private static double IfElse(ShapeExpression node)
    {
      double x = node.First.Evaluate();
      double y = node.Second.Evaluate();
      double z = node.Third.Evaluate();
      return x > 0 ? y : z;
    }

    /// <summary>
    /// Abs of the first operand only; the other operands are not evaluated.
    /// </summary>
    private static double Absolute(ShapeExpression node)
    {
      return System.Math.Abs(node.First.Evaluate());
    }

    /// <summary>
    /// At2 passes the second operand as the y argument of Atan2 and the first as x, then scales the
    /// radian result by the RadiansToAngle factor. For example, 1 and 1 give π/4 times that factor.
    /// </summary>
    private static double ArcTan(ShapeExpression node)
    {
      double y = node.First.Evaluate();
      double x = node.Second.Evaluate();
      return System.Math.Atan2(x, y) * 3.437746770784939e+06;
    }

    /// <summary>
    /// Cat2: first times the cosine of the angle of the vector (second, third). For example, 10, 3
    /// and 4 give 10 * 3/5 = 6.
    /// </summary>
    private static double CosArcTan(ShapeExpression node)
    {
      double x = node.First.Evaluate();
      double y = node.Second.Evaluate();
      double z = node.Third.Evaluate();
      return System.Math.Cos(System.Math.Atan2(z, y)) * x;
    }

    /// <summary>
    /// Cos: first times the cosine of the second operand, after the second is scaled by the
    /// AngleToRadians factor.
    /// </summary>
    private static double Cosine(ShapeExpression node)
    {
      double x = node.First.Evaluate();
      double y = node.Second.Evaluate();
      return System.Math.Cos(y * 2.9088820866572157e-07) * x;
    }

    /// <summary>
    /// On a tie, or when the first operand is NaN, the second is returned.
    /// </summary>
    private static double Maximum(ShapeExpression node)
    {
      double x = node.First.Evaluate();
      double y = node.Second.Evaluate();
      return x > y ? x : y;
    }

    /// <summary>
    /// On a tie, or when the first operand is NaN, the second is returned.
    /// </summary>
    private static double Minimum(ShapeExpression node)
    {
      double x = node.First.Evaluate();
      double y = node.Second.Evaluate();
      return x < y ? x : y;
    }

    /// <summary>
    /// Mod: the Euclidean length sqrt(first² + second² + third²); for example, 3, 4 and 0 give 5.
    /// </summary>
    private static double Modulus(ShapeExpression node)
    {
      double x = node.First.Evaluate();
      double y = node.Second.Evaluate();
      double z = node.Third.Evaluate();
      return System.Math.Sqrt(x * x + y * y + z * z);
    }

    /// <summary>
    /// Pin clamps the second operand between the first (lower) and the third (upper), testing the
    /// lower bound first. For example, 0, 15 and 10 give 10, and 0, -3 and 10 give 0.
    /// </summary>
    private static double Pin(ShapeExpression node)
    {
      double x = node.First.Evaluate();
      double y = node.Second.Evaluate();
      double z = node.Third.Evaluate();
      return y < x ? x : (y > z ? z : y);
    }

    /// <summary>
    /// Sat2: first times the sine of the angle of the vector (second, third). For example, 10, 3
    /// and 4 give 8.
    /// </summary>
    private static double SinArcTan(ShapeExpression node)
    {
      double x = node.First.Evaluate();
      double y = node.Second.Evaluate();
      double z = node.Third.Evaluate();
      return System.Math.Sin(System.Math.Atan2(z, y)) * x;
    }

    /// <summary>
    /// Sin: first times the sine of the second operand, after the second is scaled by the
    /// AngleToRadians factor.
    /// </summary>
    private static double Sine(ShapeExpression node)
    {
      double x = node.First.Evaluate();
      double y = node.Second.Evaluate();
      return System.Math.Sin(y * 2.9088820866572157e-07) * x;
    }

    /// <summary>
    /// A negative operand yields NaN rather than an exception.
    /// </summary>
    private static double SquareRoot(ShapeExpression node)
    {
      return System.Math.Sqrt(node.First.Evaluate());
    }

    /// <summary>
    /// Tan: first times the tangent of the second operand, after the second is scaled by the
    /// AngleToRadians factor.
    /// </summary>
    private static double Tangent(ShapeExpression node)
    {
      double x = node.First.Evaluate();
      double y = node.Second.Evaluate();
      return System.Math.Tan(y * 2.9088820866572157e-07) * x;
    }

    /// <summary>
    /// Val passes the first operand's value through unchanged.
    /// </summary>
    private static double Identity(ShapeExpression node)
    {
      return node.First.Evaluate();
    }
  }

  /// <summary>
  /// Four operands read in stream order. The empty constructor leaves all four null for callers
  /// that assign them through the setters.
  /// </summary>
  internal class QuadOperands
  {
    internal QuadOperands()
    {
    }

    internal unsafe QuadOperands(ref byte* data, System.Collections.Generic.List<ShapeExpression> expressions)
    {
      this._first = ShapeExpression.ReadOperand(ref data, expressions);
      this._second = ShapeExpression.ReadOperand(ref data, expressions);
      this._third = ShapeExpression.ReadOperand(ref data, expressions);
      this._fourth = ShapeExpression.ReadOperand(ref data, expressions);
    }

    internal ShapeExpression First
    {
      get { return this._first; }
      set { this._first = value; }
    }

    internal ShapeExpression Second
    {
      get { return this._second; }
      set { this._second = value; }
    }

    internal ShapeExpression Third
    {
      get { return this._third; }
      set { this._third = value; }
    }

    internal ShapeExpression Fourth
    {
      get { return this._fourth; }
      set { this._fourth = value; }
    }
    private ShapeExpression _first;
    private ShapeExpression _second;
    private ShapeExpression _third;
    private ShapeExpression _fourth;
  }

  /// <summary>
  /// An X/Y operand pair. The reading constructor consumes X's operand bytes before Y's, so their
  /// order in the stream is fixed.
  /// </summary>
  internal class PairOperands
  {
    internal PairOperands()
    {
    }

    internal unsafe PairOperands(ref byte* data, System.Collections.Generic.List<ShapeExpression> expressions)
    {
      this._x = ShapeExpression.ReadOperand(ref data, expressions);
      this._y = ShapeExpression.ReadOperand(ref data, expressions);
    }

    internal ShapeExpression X
    {
      get { return this._x; }
      set { this._x = value; }
    }

    internal ShapeExpression Y
    {
      get { return this._y; }
      set { this._y = value; }
    }
    private ShapeExpression _x;
    private ShapeExpression _y;
  }

  /// <summary>
  /// Base type for path segments. ReadCommand decodes a command and AppendTo renders it; the base
  /// AppendTo adds nothing, and that is the behaviour the shared EndCommand uses.
  /// </summary>
  internal class PathCommand
  {
    internal PathCommand(PathCommandKind kind)
    {
      this._kind = kind;
    }

    /// <summary>
    /// Reads a command-kind byte and then that kind's operands, advancing data past them. Point
    /// commands read operand pairs, while ArcTo reads four single operands. An unrecognised kind
    /// byte throws, because the length of its operands cannot be known.
    /// </summary>
    internal static unsafe PathCommand ReadCommand(ref byte* data, System.Collections.Generic.List<ShapeExpression> expressions)
    {
      PathCommandKind type = (PathCommandKind)(*data++);
      switch (type)
      {
        case PathCommandKind.CloseFigure:
          // A close command carries no operands and reuses one static instance.
          return PathCommand.EndCommand;
        case PathCommandKind.MoveTo:
          {
            PairOperands point = new PairOperands(ref data, expressions);
            return new BeginFigureCommand() { Point = point };
          }
        case PathCommandKind.LineTo:
          {
            PairOperands point = new PairOperands(ref data, expressions);
            return new LineCommand() { Point = point };
          }
        case PathCommandKind.QuadraticBezierTo:
          {
            PairOperands point1 = new PairOperands(ref data, expressions);
            PairOperands point2 = new PairOperands(ref data, expressions);
            return new QuadraticCommand() { ControlPoint = point1, EndPoint = point2 };
          }
        case PathCommandKind.CubicBezierTo:
          {
            PairOperands point1 = new PairOperands(ref data, expressions);
            PairOperands point2 = new PairOperands(ref data, expressions);
            PairOperands point3 = new PairOperands(ref data, expressions);
            // The cubic end point is stored through CubicCommand.Kind.
            return new CubicCommand() { FirstControl = point1, SecondControl = point2, Kind = point3 };
          }
        case PathCommandKind.ArcTo:
          {
            ShapeExpression x = ShapeExpression.ReadOperand(ref data, expressions);
            ShapeExpression y = ShapeExpression.ReadOperand(ref data, expressions);
            ShapeExpression startAngle = ShapeExpression.ReadOperand(ref data, expressions);
            ShapeExpression sweepAngle = ShapeExpression.ReadOperand(ref data, expressions);
            return new ArcCommand() { Width = x, Height = y, StartAngle = startAngle, SweepAngle = sweepAngle };
          }
        default:
          throw new System.Exception("Shouldn't get here.");
      }
    }

    internal PathCommandKind Kind => this._kind;

    /// <summary>
    /// Overrides evaluate their operands, scale them, mirror them within width and height when
    /// flipped, append the result to the path, and write their end point into currentX and currentY
    /// for the next command.
    /// </summary>
    internal virtual void AppendTo(IPath path, bool flipH, bool flipV, float scaleX, float scaleY, float width, float height, ref float currentX, ref float currentY)
    {
    }
    private readonly PathCommandKind _kind;
    internal static readonly PathCommand EndCommand = new PathCommand(PathCommandKind.CloseFigure);
  }

  internal class ArcCommand : PathCommand
  {
    internal ArcCommand() : base(PathCommandKind.ArcTo)
    {
    }

    internal ShapeExpression Width
    {
      get { return this._width; }
      set { this._width = value; }
    }

    internal ShapeExpression Height
    {
      get { return this._height; }
      set { this._height = value; }
    }

    internal ShapeExpression StartAngle
    {
      get { return this._startAngle; }
      set { this._startAngle = value; }
    }

    internal ShapeExpression SweepAngle
    {
      get { return this._sweepAngle; }
      set { this._sweepAngle = value; }
    }

    /// <summary>
    /// Draws an elliptical arc that starts at the current point. Width and Height act as radii,
    /// StartAngle gives the position of the current point on the ellipse, which fixes the centre,
    /// and SweepAngle says how far to travel.
    /// </summary>
    internal override void AppendTo(IPath path, bool flipH, bool flipV, float scaleX, float scaleY, float width, float height, ref float currentX, ref float currentY)
    {
      double angle = this._startAngle.EvaluateRadians();
      double sweepAngle = this._sweepAngle.EvaluateRadians();
      float x = (float)this._width.Evaluate() * scaleX;
      float y = (float)this._height.Evaluate() * scaleY;
      bool sweepDirection;
      bool isLargeArc;
      // A sweep larger than π in magnitude is split into two segments: the first covers the part
      // beyond π and the second a further half turn, so each spans at most π and can be given
      // ArcSize.Small. For example, a sweep of 3π/2 becomes a π/2 segment followed by a π segment.
      if (sweepAngle > System.Math.PI)
      {
        sweepAngle -= System.Math.PI;
        sweepDirection = true;
        isLargeArc = true;
      }
      else if (sweepAngle < -System.Math.PI)
      {
        sweepAngle += System.Math.PI;
        sweepDirection = false;
        isLargeArc = true;
      }
      else
      {
        sweepDirection = sweepAngle >= 0;
        isLargeArc = false;
      }
      // The offset of the start point from the ellipse centre; subtracting it from the current
      // point gives the centre.
      float sn = (float)(System.Math.Cos(angle)) * x;
      float cs = (float)(System.Math.Sin(angle)) * y;

      angle += sweepAngle;

      // The end of the first segment, still measured from the centre.
      float x1 = (float)(System.Math.Cos(angle)) * x;
      float y1 = (float)(System.Math.Sin(angle)) * y;

      float x2 = 0;
      float y2 = 0;

      if (isLargeArc)
      {
        // For a split arc, the final end point lies a further half turn along the sweep direction.
        angle += sweepDirection ? System.Math.PI : -System.Math.PI;
        x2 = (float)(System.Math.Cos(angle)) * x;
        y2 = (float)(System.Math.Sin(angle)) * y;
      }

      // Mirroring negates the offsets about the centre and reverses the sweep direction; flipping
      // both axes reverses it twice, which leaves the direction unchanged.
      if (flipH)
      {
        sn = -sn;
        x1 = -x1;
        x2 = -x2;
        sweepDirection = !sweepDirection;
      }
      if (flipV)
      {
        cs = -cs;
        y1 = -y1;
        y2 = -y2;
        sweepDirection = !sweepDirection;
      }

      // Converts centre-relative points to path coordinates, taking the centre as the current
      // point minus the start offset. For example, start 0, sweep π/2, radii 10 and current point
      // (10, 0) give offset (10, 0), centre (0, 0) and end (0, 10), drawn clockwise.
      x1 = x1 + currentX - sn;
      y1 = y1 + currentY - cs;

      x2 = x2 + currentX - sn;
      y2 = y2 + currentY - cs;

      // The same segment object is reused for the second half of a split arc, with only its end
      // point changed.
      ArcSegment seg =
      new ArcSegment
      {
        Size = new System.Drawing.SizeF(x, y),
        SweepDirection = (sweepDirection ? SweepDirection.Clockwise : SweepDirection.CounterClockwise),
        Point = new System.Drawing.PointF(x1, y1),
        ArcSize = ArcSize.Small
      };
      path.AddArc(seg);

      // The current point moves to the end of the last segment drawn, so a following command
      // starts from there.
      if (!isLargeArc)
      {
        currentX = x1;
        currentY = y1;
      }
      else
      {
        seg.Point = new System.Drawing.PointF(x2, y2);
        path.AddArc(seg);
        currentX = x2;
        currentY = y2;
      }
    }
    private ShapeExpression _width;
    private ShapeExpression _height;
    private ShapeExpression _startAngle;
    private ShapeExpression _sweepAngle;
  }

  internal class BeginFigureCommand : PathCommand
  {
    internal BeginFigureCommand() : base(PathCommandKind.MoveTo)
    {
    }

    internal PairOperands Point
    {
      get { return this._point; }
      set { this._point = value; }
    }

    /// <summary>
    /// Scales before mirroring, so width and height must already be in scaled units; a flipped x
    /// becomes width - x. Starts a new figure and resets the current point to its start.
    /// </summary>
    internal override void AppendTo(IPath path, bool flipH, bool flipV, float scaleX, float scaleY, float width, float height, ref float currentX, ref float currentY)
    {
      float x = (float)this._point.X.Evaluate() * scaleX;
      float y = (float)this._point.Y.Evaluate() * scaleY;
      if (flipH) x = width - x;
      if (flipV) y = height - y;
      path.BeginFigure(new System.Drawing.PointF(x, y));
      currentX = x;
      currentY = y;
    }
    private PairOperands _point;
  }

  internal class LineCommand : PathCommand
  {
    internal LineCommand() : base(PathCommandKind.LineTo)
    {
    }

    internal PairOperands Point
    {
      get { return this._point; }
      set { this._point = value; }
    }

    /// <summary>
    /// Uses the same scale-then-mirror rule, and the line's end becomes the current point.
    /// </summary>
    internal override void AppendTo(IPath path, bool flipH, bool flipV, float scaleX, float scaleY, float width, float height, ref float currentX, ref float currentY)
    {
      float x = (float)this._point.X.Evaluate() * scaleX;
      float y = (float)this._point.Y.Evaluate() * scaleY;
      if (flipH) x = width - x;
      if (flipV) y = height - y;
      path.AddLine(new System.Drawing.PointF(x, y));
      currentX = x;
      currentY = y;
    }
    private PairOperands _point;
  }

  internal class QuadraticCommand : PathCommand
  {
    internal QuadraticCommand() : base(PathCommandKind.QuadraticBezierTo)
    {
    }

    internal PairOperands ControlPoint
    {
      get { return this._controlPoint; }
      set { this._controlPoint = value; }
    }

    internal PairOperands EndPoint
    {
      get { return this._endPoint; }
      set { this._endPoint = value; }
    }

    /// <summary>
    /// The control point and the end point are both mirrored, but only the end point becomes the
    /// current point.
    /// </summary>
    internal override void AppendTo(IPath path, bool flipH, bool flipV, float scaleX, float scaleY, float width, float height, ref float currentX, ref float currentY)
    {
      float x1 = (float)this._controlPoint.X.Evaluate() * scaleX;
      float y1 = (float)this._controlPoint.Y.Evaluate() * scaleY;
      float x2 = (float)this._endPoint.X.Evaluate() * scaleX;
      float y2 = (float)this._endPoint.Y.Evaluate() * scaleY;
      if (flipH)
      {
        x1 = width - x1;
        x2 = width - x2;
      }
      if (flipV)
      {
        y1 = height - y1;
        y2 = height - y2;
      }
      path.AddQuadraticBezier(new System.Drawing.PointF(x1, y1),
        new System.Drawing.PointF(x2, y2));
      currentX = x2;
      currentY = y2;
    }
    private PairOperands _controlPoint;
    private PairOperands _endPoint;
  }

  internal class CubicCommand : PathCommand
  {
    internal CubicCommand() : base(PathCommandKind.CubicBezierTo)
    {
    }

    internal PairOperands FirstControl
    {
      get { return this._firstControl; }
      set { this._firstControl = value; }
    }

    internal PairOperands SecondControl
    {
      get { return this._secondControl; }
      set { this._secondControl = value; }
    }

    /// <summary>
    /// Holds the cubic end point. Because it is declared new, it hides PathCommand.Kind, so a
    /// reference typed as PathCommand still reads the command kind.
    /// </summary>
    internal new PairOperands Kind
    {
      get { return this._endPoint; }
      set { this._endPoint = value; }
    }

    /// <summary>
    /// Both control points and the end point are scaled and mirrored alike; only the end point
    /// becomes the current point.
    /// </summary>
    internal override void AppendTo(IPath path, bool flipH, bool flipV, float scaleX, float scaleY, float width, float height, ref float currentX, ref float currentY)
    {
      float x1 = (float)this._firstControl.X.Evaluate() * scaleX;
      float y1 = (float)this._firstControl.Y.Evaluate() * scaleY;
      float x2 = (float)this._secondControl.X.Evaluate() * scaleX;
      float y2 = (float)this._secondControl.Y.Evaluate() * scaleY;
      float x3 = (float)this._endPoint.X.Evaluate() * scaleX;
      float y3 = (float)this._endPoint.Y.Evaluate() * scaleY;
      if (flipH)
      {
        x1 = width - x1;
        x2 = width - x2;
        x3 = width - x3;
      }
      if (flipV)
      {
        y1 = height - y1;
        y2 = height - y2;
        y3 = height - y3;
      }
      path.AddBezier(new System.Drawing.PointF(x1, y1), new System.Drawing.PointF(x2, y2),
        new System.Drawing.PointF(x3, y3));
      currentX = x3;
      currentY = y3;
    }
    private PairOperands _firstControl;
    private PairOperands _secondControl;
    private PairOperands _endPoint;
  }

  /// <summary>
  /// One figure: header flags plus an ordered list of commands. The parameterless constructor gives
  /// an empty, closed figure with Normal fill.
  /// </summary>
  internal class PathFigure
  {
    internal PathFigure()
    {
      this._commands = new System.Collections.Generic.List<PathCommand>();
    }

    /// <summary>
    /// In the header byte, the low four bits give FillMode, bit value 16 sets Closed, and 32 and 64
    /// announce optional 2-byte StartX and StartY. A single count byte follows, so a figure holds
    /// at most 255 commands. For example, flags 0x30 mean fill value 0, closed, StartX present, and
    /// StartY absent and left at 0.
    /// </summary>
    internal unsafe PathFigure(ref byte* data, System.Collections.Generic.List<ShapeExpression> expressions)
    {
      int flags = *data;
      this._fillMode = (ColorTint)((flags) & 15);
      this._closed = (((flags) & 16) != 0);
      ++data;
      if ((flags & 32) != 0)
      {
        this._startX = PresetShapeData.ReadUInt16(data);
        data = data + 2;
      }
      if ((flags & 64) != 0)
      {
        this._startY = PresetShapeData.ReadUInt16(data);
        data = data + 2;
      }
      int count = *data++;
      this._commands = new System.Collections.Generic.List<PathCommand>(count);
      for (int i = 0; i < count; ++i)
      {
        // Commands resolve index operands against the shared expressions list, so every node they
        // reference must already be in it.
        this._commands.Add(PathCommand.ReadCommand(ref data, expressions));
      }
    }

    internal System.Collections.Generic.List<PathCommand> Commands => this._commands;

    internal ColorTint FillMode
    {
      get { return this._fillMode; }
      set { this._fillMode = value; }
    }

    internal bool Closed
    {
      get { return this._closed; }
      set { this._closed = value; }
    }

    internal int StartX
    {
      get { return this._startX; }
      set { this._startX = value; }
    }

    internal int StartY
    {
      get { return this._startY; }
      set { this._startY = value; }
    }
    private readonly System.Collections.Generic.List<PathCommand> _commands;
    private int _startX;
    private int _startY;
    /// <summary>
    /// These initial values matter only for the parameterless constructor; the reading constructor
    /// overwrites both.
    /// </summary>
    private ColorTint _fillMode = ColorTint.Normal;
    private bool _closed = true;
  }
}
