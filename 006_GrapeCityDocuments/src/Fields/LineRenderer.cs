/*
 * Turns a Word LineFormat into pen settings and draws the shapes at its line ends.
 * LineRenderer.Create checks the fill, colour and width and returns null when no line should be
 * drawn. Otherwise the private constructor copies colour, width, cap, join, miter limit, dash
 * pattern and the head and tail end settings into readonly fields. CreatePen builds a Pen from
 * those fields. OffsetPointAlongArc, FindArcEndpoint and ClipBezierEndpoint shorten a straight
 * segment, an elliptical arc or a cubic Bézier by the length MeasureEnd reports for an end, so the
 * stroke stops where the end shape begins. DrawEnd then fills that shape at the endpoint, turned
 * along the segment, and in every one of these methods the bool selects the head-end settings when
 * false and the tail-end settings when true.
 */
namespace GrapeCity.Documents.Fields;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Numerics;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Word;

// LineFormat 的渲染要点：
// 1.尺寸及配色信息：Line 的 Fill、Width
// 2.外观设置：箭头、线帽、虚线样式
internal class LineRenderer
{
    #region 固定的 dash 模式：Flat 线帽用 FlatDashPatterns，其他线帽用 RoundDashPatterns

    /// <summary>
    /// Both tables are indexed by the integer value of LineDashType, because the constructor casts
    /// the dash type straight to an index. FlatDashPatterns serves Flat caps and RoundDashPatterns
    /// serves every other cap.
    /// </summary>
    internal static readonly float[][] FlatDashPatterns;
    internal static readonly float[][] RoundDashPatterns;

    static LineRenderer()
    {
        // Sizing by the number of enum names gives one slot per declared dash type. Slots never
        // assigned, such as slot 0, stay null, so only the Dot..SysDashDotDot range that the
        // constructor reads may be used.
        var _count = Enum.GetNames(typeof(LineDashType)).Length;
        var _dashPattern = new float[_count][];
        var _dashPattern2 = new float[_count][];

        // In most pairs the second table shortens every dash by one unit and lengthens every gap
        // by one, so the period is unchanged. For example, {4, 3} becomes {3, 4}, both summing to
        // 7, and a dash of 1 becomes 0.
        _dashPattern[1] = new float[] { 1, 3 };
        _dashPattern2[1] = new float[] { 0, 4 };
        _dashPattern[2] = new float[] { 4, 3 };
        _dashPattern2[2] = new float[] { 3, 4 };
        _dashPattern[3] = new float[] { 8, 3 };
        _dashPattern2[3] = new float[] { 7, 4 };
        _dashPattern[4] = new float[] { 4, 3, 1, 3 };
        _dashPattern2[4] = new float[] { 3, 4, 0, 4 };
        _dashPattern[5] = new float[] { 8, 3, 1, 3 };
        _dashPattern2[5] = new float[] { 7, 4, 0, 4 };
        _dashPattern[6] = new float[] { 8, 3, 1, 3, 1, 3 };
        _dashPattern2[6] = new float[] { 7, 4, 0, 4, 0, 4 };

        // Entries 7 and 8 do not follow that rule: {3, 1} pairs with the single value {2}, and {1}
        // pairs with {0, 2}.
        _dashPattern[7] = new float[] { 3, 1 };
        _dashPattern2[7] = new float[] { 2 };
        _dashPattern[8] = new float[] { 1 };
        _dashPattern2[8] = new float[] { 0, 2 };
        _dashPattern[9] = new float[] { 3, 1, 1, 1 };
        _dashPattern2[9] = new float[] { 2, 2, 0, 2 };
        _dashPattern[10] = new float[] { 3, 1, 1, 1, 1, 1 };
        _dashPattern2[10] = new float[] { 2, 2, 0, 2, 0, 2 };
        FlatDashPatterns = _dashPattern;
        RoundDashPatterns = _dashPattern2;
    }

    #endregion

    /// <summary>
    /// 初始化一个 LineRenderer 实例
    /// </summary>
    internal static LineRenderer Create(LineFormat format)
    {
        // Returns null, meaning no line is drawn, when the fill flag is off, when the fill is
        // neither solid nor gradient, when the colour is fully transparent, or when the width is
        // not positive.
        FillFormat _lineFill = format.Fill;
        if (!_lineFill.cr_)
            return null;

        Color _lineColor;
        switch (_lineFill.Type)
        {
            case FillType.Solid:
                _lineColor = ColorConverter.g(_lineFill.SolidFill);
                break;
            case FillType.Gradient:
                // A gradient line is reduced to one colour, taken from its first stop; the other
                // stops are ignored.
                _lineColor =
                    ColorConverter.g(_lineFill.GradientFill.Stops[0].Color);
                break;
            default:
                return null;
        }

        // Alpha 0 means fully transparent, so such a line is skipped in the same way as a zero or
        // negative width.
        if (_lineColor.A != 0 && format.Width > 0)
            return new LineRenderer(format, _lineColor);

        return null;
    }

    /// <summary>
    /// Copies every setting the other methods need into readonly fields, so no later call reads the
    /// LineFormat again.
    /// </summary>
    private LineRenderer(LineFormat lineFormat, Color lineColor)
    {
        penColor = lineColor;
        lineWidth = lineFormat.Width;

        // The raw value is scaled by 0.01 before it becomes the pen's miter limit, so 800 becomes
        // 8.
        miterLimit = ((LineFormatBase)lineFormat).b * 0.01f;

        //head and tail segments 
        LineEnd _priorEnd = lineFormat.HeadEnd;
        // Head and tail settings are kept apart; MeasureEnd and DrawEnd choose one set through
        // their bool argument.
        headEndLength = _priorEnd.Length;
        this.headEndWidth = _priorEnd.Width;
        headEndType = _priorEnd.Type;

        LineEnd _endPoint = lineFormat.TailEnd;
        this.tailEndLength = _endPoint.Length;
        this.tailEndWidth = _endPoint.Width;
        this.tailEndType = _endPoint.Type;

        // Any cap type other than Round or Square falls through to Flat, and Flat also selects
        // FlatDashPatterns below.
        LineCapType _endCapStyle = lineFormat.CapType;
        switch (_endCapStyle)
        {
            case LineCapType.Round:
                this.lineCap = PenLineCap.Round;
                break;
            case LineCapType.Square:
                this.lineCap = PenLineCap.Square;
                break;
            default:
                //LineCapType.Flat
                this.lineCap = PenLineCap.Flat;
                break;
        }

        // Round and Bevel map directly; every other join type becomes Miter, the one join whose
        // corners miterLimit bounds.
        LineJoinType _joinStyle = lineFormat.JoinType;
        if (_joinStyle == LineJoinType.Round)
            this.lineJoin = PenLineJoin.Round;
        else if (_joinStyle == LineJoinType.Bevel)
            this.lineJoin = PenLineJoin.Bevel;
        else
            this.lineJoin = PenLineJoin.Miter;

        // Solid returns before any dash code runs and leaves dashPattern null. That is fine
        // because CreatePen reads dashPattern only for Custom.
        LineDashType _dashType = lineFormat.DashType;
        if (_dashType == LineDashType.Solid)
        {
            this.dashStyle = DashStyle.Solid;
            return;
        }

        // Preset dash types are read from the static tables by casting the enum to an index. The
        // tables' slot order must therefore match the enum's numeric values throughout this range.
        if (_dashType >= LineDashType.Dot
            && _dashType <= LineDashType.SysDashDotDot)
        {
            this.dashPattern = lineCap == PenLineCap.Flat ? FlatDashPatterns[(int)_dashType] : RoundDashPatterns[(int)_dashType];
            this.dashStyle = DashStyle.Custom;
            return;
        }

        // Any other dash type defaults to a solid stroke; only a Custom type with at least one
        // stop replaces that default.
        this.dashStyle = DashStyle.Solid;

        if (_dashType == LineDashType.Custom)
        {
            DashStopList _customDashScheme = lineFormat.CustomDashScheme;
            var _count = _customDashScheme.Count;
            if (_count > 0)
            {
                // Each stop adds one dash entry and one space entry, so the list is sized at twice
                // the stop count.
                var _dashPattern = new List<float>(_count * 2);
                for (var _i = 0; _i < _count; _i++)
                {
                    var _dashStop = _customDashScheme[_i];
                    // Stop lengths are scaled by 0.01, so a DashLength of 300 and a SpaceLength of
                    // 100 give 3 and 1.
                    var _dashLength = _dashStop.DashLength * 0.01f;
                    var _spaceLength = _dashStop.SpaceLength * 0.01f;
                    // When lineCap is not the zero value of PenLineCap, the same shift as between
                    // the two static tables is applied: 3 and 1 become 2 and 2, keeping a period
                    // of 4. The dash is clamped at 0, so a dash shorter than one unit never turns
                    // negative.
                    if (lineCap != 0)
                    {
                        _dashLength = Math.Max(0f, _dashLength - 1.0f);
                        _spaceLength++;
                    }

                    _dashPattern.Add(_dashLength);
                    _dashPattern.Add(_spaceLength);
                }

                // Only a non-empty scheme switches the style to Custom; an empty scheme leaves the
                // stroke Solid.
                this.dashPattern = _dashPattern.ToArray();
                this.dashStyle = DashStyle.Custom;
            }
        }
    }

    /// <summary>
    /// Line 的宽度
    /// </summary>
    internal float Width
    {
        get { return lineWidth; }
    }

    /// <summary>
    /// Line 的颜色
    /// </summary>
    internal Color Color
    {
        get { return penColor; }
    }

    /// <summary>
    /// 是否有起始箭头
    /// </summary>
    internal bool HasHeadEnd
    {
        get { return headEndType != 0; }
    }

    /// <summary>
    /// 是否有终止箭头
    /// </summary>
    internal bool HasTailEnd
    {
        get { return tailEndType != 0; }
    }

    /// <summary>
    /// Builds a new Pen on every call from the stored fields, so changes the caller makes to it do
    /// not affect this renderer.
    /// </summary>
    internal Pen CreatePen()
    {
        var _pen = new Pen(penColor, lineWidth)
        {
            LineCap = lineCap,
            LineJoin = lineJoin,
            MiterLimit = miterLimit,
            DashStyle = dashStyle
        };

        // DashPattern is assigned only for Custom, because dashPattern remains null for a Solid
        // style.
        if (dashStyle == DashStyle.Custom)
        {
            _pen.DashPattern = dashPattern;
        }

        return _pen;
    }

    /// <summary>
    /// 从线段的总长度中扣除箭头的长度，再计算该箭头的最终的终点位置。
    /// </summary>
    /// <param name="head">传入的 bool 为 true，表示终点为 TailEnd，否则为 false，表示终点为 HeadEnd。</param>
    /// <param name="startPoint">线段的起点</param>
    /// <param name="endPoint">线段的终点</param>
    /// <param name="arMainDist">传入线段的总长度，返回扣除箭头长度之后的长度。</param>
    internal PointF OffsetPointAlongArc(bool head, PointF startPoint,
        PointF endPoint, ref float arMainDist)
    {
        // Keeps the full length so the ratio below can still be formed after arMainDist has been
        // reduced through the ref argument.
        var _actualLength = arMainDist;

        // The out width is discarded; only the end's length matters when shortening a segment this
        // way.
        arMainDist -= MeasureEnd(head, out float _);
        var _transRatio = arMainDist / _actualLength;

        // The segment is treated as straight and the point is interpolated from startPoint toward
        // endPoint by the shortened fraction. For example, start (0,0), end (10,0), length 10 and
        // an end length of 2 give a ratio of 0.8 and the point (8,0).
        var _x = (endPoint.X - startPoint.X) * _transRatio
                 + startPoint.X;
        var _y = (endPoint.Y - startPoint.Y) * _transRatio
                 + startPoint.Y;

        return new PointF(_x, _y);
    }

    /// <summary>
    /// 在椭圆弧上从给定的角度开始扫描，找到与给定点的距离等于箭头长度的位置。
    /// </summary>
    internal bool FindArcEndpoint(bool branch2,
        float x0, float y0, float xRadius,
        float yRadius, ref float angleAtStart,
        ref float outPointX, ref float outPointY,
        out PointF outPoint)
    {
        // The end length is the target distance measured from the point passed in through
        // outPointX and outPointY. The out width is a second target, used for outPoint only when
        // it is larger than the length.
        var _expectDist = MeasureEnd(branch2, out var _arrowWidth);
        var _targetX = outPointX;
        var _targetY = outPointY;

        outPoint = PointF.Empty;
        var _fAngle = angleAtStart;
        var _outFAngle = _fAngle;

        var _found = false;

        // When branch2 is false the search moves forward by increasing the angle; otherwise it
        // moves backward. The two halves mirror each other step for step.
        if (!branch2)
        { //前向扫描

            //逐步搜索，每次步长 1 度
            _fAngle += AngleFor1Lat;
            // The coarse walk stops at the first angle whose point is at least the end length
            // away. If the distance stops growing before that, the method returns false with
            // outPoint empty and every ref argument unchanged.
            var _actualDist = DistanceToTarget(_fAngle);

            while (_actualDist < _expectDist)
            {
                _fAngle += AngleFor1Lat;
                var _newDist = DistanceToTarget(_fAngle);
                if (_actualDist >= _newDist)
                    return false;

                _actualDist = _newDist;
            }

            //二分搜索
            var _lo = angleAtStart;
            var _hi = _fAngle;
            const float _threshold = 0.1f;
            while (Math.Abs(_actualDist - _expectDist) > _threshold)
            {
                _fAngle = (_lo + _hi) * 0.5f;
                _actualDist = DistanceToTarget(_fAngle);
                if (_actualDist < _expectDist)
                    _lo = _fAngle;
                else
                    _hi = _fAngle;
            }

            //如果定义了箭头的宽度，则计算箭头的宽度
            if (_expectDist < _arrowWidth)
            {
                // The second search runs only when the out width exceeds the end length. In every
                // other case found stays false, so outPoint ends up equal to the clipped end
                // point.
                _outFAngle = _fAngle;
                _found = true;
                while (_actualDist < _arrowWidth)
                {
                    _outFAngle += AngleFor1Lat;
                    var _thisDist = DistanceToTarget(_outFAngle);
                    if (_actualDist >= _thisDist) //距离不再增大则说明已经找过头了
                    {
                        // If the width distance cannot be reached before the distance stops
                        // growing, found is reset. outPoint then falls back to the clipped end
                        // point instead of the method returning false.
                        _found = false;
                        break;
                    }

                    _actualDist = _thisDist;
                }

                if (_found)
                {
                    // This bracket starts again at the start angle and uses the same 0.1
                    // threshold.
                    _lo = angleAtStart;
                    _hi = _outFAngle;
                    while (Math.Abs(_actualDist - _arrowWidth) > _threshold)
                    {
                        _outFAngle = (_lo + _hi) * 0.5f;
                        _actualDist = DistanceToTarget(_outFAngle);
                        if (_actualDist < _arrowWidth)
                            _lo = _outFAngle;
                        else
                            _hi = _outFAngle;
                    }
                }
            }
        }
        else
        {
            //反向扫描

            //逐步搜索，每次步长 1 度
            _fAngle -= AngleFor1Lat;
            // This walk mirrors the forward one with decreasing angles. The bisection below
            // therefore keeps the smaller angle in _bottom and the start angle in _top.
            var _distA = DistanceToTarget(_fAngle);
            while (_distA < _expectDist)
            {
                _fAngle -= AngleFor1Lat;
                var _distB = DistanceToTarget(_fAngle);
                if (_distA >= _distB)
                    return false;

                _distA = _distB;
            }

            //二分搜索
            var _bottom = _fAngle;
            var _top = angleAtStart;
            while (Math.Abs(_distA - _expectDist) > 0.1f)
            {
                _fAngle = (_bottom + _top) * 0.5f;
                _distA = DistanceToTarget(_fAngle);
                // In this direction a distance that is too short means the angle is still too
                // close to the start, so _top moves down toward _bottom.
                if (_distA < _expectDist)
                    _top = _fAngle;
                else
                    _bottom = _fAngle;
            }

            //如果定义了箭头的宽度，则计算箭头的宽度
            if (_expectDist < _arrowWidth)
            {
                _outFAngle = _fAngle;
                _found = true;
                while (_distA < _arrowWidth)
                {
                    _outFAngle -= AngleFor1Lat;
                    var _distB = DistanceToTarget(_outFAngle);

                    if (_distA >= _distB)
                    {
                        _found = false;
                        break;
                    }

                    _distA = _distB;
                }

                if (_found)
                {
                    _bottom = _outFAngle;
                    _top = angleAtStart;
                    while (Math.Abs(_distA - _arrowWidth) > 0.1f)
                    {
                        _outFAngle = (_bottom + _top) * 0.5f;
                        _distA = DistanceToTarget(_outFAngle);
                        if (_distA < _arrowWidth)
                            _top = _outFAngle;
                        else
                            _bottom = _outFAngle;
                    }
                }
            }
        }

        // On success the caller's angle moves to the clipped end, and outPointX and outPointY are
        // replaced by the point at that angle on the ellipse centred at (x0, y0) with the given
        // radii.
        angleAtStart = _fAngle;
        outPointX = xRadius * (float)Math.Cos(_fAngle) + x0;
        outPointY = yRadius * (float)Math.Sin(_fAngle) + y0;
        if (_found)
            outPoint = new PointF(xRadius * (float)Math.Cos(_outFAngle) + x0, yRadius * (float)Math.Sin(_outFAngle) + y0);
        else
            outPoint = new PointF(outPointX, outPointY);

        return true;

        //把参数方程中的 t 替换为 angle，求出该位置到给定点的距离。
        float DistanceToTarget(float angle)
        {
            // Evaluates the ellipse at x0 + xRadius·cos(angle), y0 + yRadius·sin(angle) against
            // the target copied at the start. Later values of outPointX and outPointY therefore
            // never move the target during a search.
            var _x = xRadius * (float)Math.Cos(angle) + x0;
            var _y = yRadius * (float)Math.Sin(angle) + y0;
            return GeometryUtil.gh(_x - _targetX, _y - _targetY);
        }
    }

    /// <summary>
    /// 在三次贝塞尔曲线的起点或终点处截去箭头的长度，并求出箭头的位置。
    /// </summary>
    internal bool ClipBezierEndpoint(bool branch2,
        ref PointF startPoint,
        ref PointF control1, ref PointF control2,
        ref PointF endPoint, out PointF arrowPoint)
    {
        // Local copies of all four original points are taken before any ref argument is rewritten,
        // because BezierPoint reads those copies. The width search that runs after clipping
        // therefore still follows the original curve.
        var _maxLength = MeasureEnd(branch2, out var _width);
        var _startX = startPoint.X;
        var _startY = startPoint.Y;
        var _control1X = control1.X;
        var _control1Y = control1.Y;
        var _control2X = control2.X;
        var _control2Y = control2.Y;
        var _endX = endPoint.X;
        var _endY = endPoint.Y;

        // Forward mode trims the start of the curve; backward mode trims its end.
        if (!branch2) //前向
        {
            var _scanRatio = 0.01f;
            var _anchorPoint = startPoint;
            // t advances in steps of 0.01 from the start, measuring from the original startPoint.
            // The walk returns false when the distance stops growing or t passes 0.95, leaving the
            // curve unchanged and arrowPoint at control1.
            var _dist = GeometryUtil.gi(_anchorPoint, BezierPoint(_scanRatio));
            arrowPoint = control1;
            while (_dist < _maxLength)
            {
                _scanRatio += 0.01f;
                var _newDist = GeometryUtil.gi(_anchorPoint, BezierPoint(_scanRatio));
                if (_dist >= _newDist || _scanRatio > 0.95f)
                    return false;

                _dist = _newDist;
            }

            //二分法查找精确的 t
            var _bottom = 0f;
            var _top = _scanRatio;
            while (Math.Abs(_dist - _maxLength) > 0.1f)
            {
                _scanRatio = (_bottom + _top) * 0.5f;
                _dist = GeometryUtil.gi(_anchorPoint, BezierPoint(_scanRatio));
                if (_dist < _maxLength)
                    _bottom = _scanRatio;
                else
                    _top = _scanRatio;
            }

            //在 t 处分割曲线，保留后半段的控制点
            control2 = LerpCoords(_control2X, _control2Y, _endX, _endY, _scanRatio);
            control1 = LerpPoints(LerpCoords(_control1X, _control1Y, _control2X, _control2Y, _scanRatio), control2, _scanRatio);

            //求箭头特点点坐标
            startPoint = BezierPoint(_scanRatio);
            arrowPoint = startPoint;

            //如果定义了箭头的宽度，则计算箭头的宽度
            if (_maxLength < _width)
            {
                // The width search continues from the clipped t. If it stalls or passes 0.95, the
                // method still returns true with arrowPoint at the clipped start.
                while (_dist < _width)
                {
                    _scanRatio += 0.01f;
                    var _newDist = GeometryUtil.gi(_anchorPoint, BezierPoint(_scanRatio));
                    if (_dist >= _newDist || _scanRatio > 0.95f)
                        return true;

                    _dist = _newDist;
                }

                //二分法查找精确的 t
                _bottom = 0f;
                _top = _scanRatio;
                while (Math.Abs(_dist - _width) > 0.1f)
                {
                    _scanRatio = (_bottom + _top) * 0.5f;
                    _dist = GeometryUtil.gi(_anchorPoint, BezierPoint(_scanRatio));
                    if (_dist < _width)
                        _bottom = _scanRatio;
                    else
                        _top = _scanRatio;
                }

                //求箭头特点点坐标
                arrowPoint = BezierPoint(_scanRatio);
            }
        }
        else //如果是从尾部往前扫描
        {
            // Backward mode starts at t = 0.99, walks down to 0.05, and measures from the original
            // endPoint; if it fails, arrowPoint is control2.
            var _scanRatio = 0.99f;
            var _anchorPoint = endPoint;
            var _dist = GeometryUtil.gi(BezierPoint(_scanRatio), _anchorPoint);
            arrowPoint = control2;
            while (_dist < _maxLength)
            {
                _scanRatio -= 0.01f;
                var _newDist = GeometryUtil.gi(BezierPoint(_scanRatio), _anchorPoint);
                if (_dist >= _newDist || _scanRatio < 0.05f)
                    return false;

                _dist = _newDist;
            }

            //二分法查找精确的 t
            var _bottom = _scanRatio;
            var _top = 1f;
            while (Math.Abs(_dist - _maxLength) > 0.1f)
            {
                _scanRatio = (_bottom + _top) * 0.5f;
                _dist = GeometryUtil.gi(BezierPoint(_scanRatio), _anchorPoint);
                if (_dist < _maxLength)
                    _top = _scanRatio;
                else
                    _bottom = _scanRatio;
            }

            //在 t 处分割曲线，保留前半段的控制点
            control1 = LerpCoords(_startX, _startY, _control1X, _control1Y, _scanRatio);
            control2 = LerpPoints(control1, LerpCoords(_control1X, _control1Y, _control2X, _control2Y, _scanRatio), _scanRatio);

            //求箭头特点的点
            endPoint = BezierPoint(_scanRatio);
            arrowPoint = endPoint;

            //如果定义了箭头的宽度，则计算箭头的宽度
            if (_maxLength < _width)
            {
                while (_dist < _width)
                {
                    _scanRatio -= 0.01f;
                    var _newDist = GeometryUtil.gi(BezierPoint(_scanRatio), _anchorPoint);
                    if (_dist >= _newDist || _scanRatio < 0.05f)
                        return true;

                    _dist = _newDist;
                }

                //二分法查找精确的 t
                _bottom = _scanRatio;
                _top = 1f;
                while (Math.Abs(_dist - _width) > 0.1f)
                {
                    _scanRatio = (_bottom + _top) * 0.5f;
                    _dist = GeometryUtil.gi(BezierPoint(_scanRatio), _anchorPoint);
                    if (_dist < _width)
                        _top = _scanRatio;
                    else
                        _bottom = _scanRatio;
                }

                //求箭头特点的点
                arrowPoint = BezierPoint(_scanRatio);
            }
        }

        return true;

        //三次贝塞尔曲线在 t 处的点
        PointF BezierPoint(float t)
        {
            // Uses the Bernstein form (1−t)³·P0 + 3(1−t)²t·P1 + 3(1−t)t²·P2 + t³·P3 over the saved
            // coordinates; at t = 0.5 the weights are 0.125, 0.375, 0.375 and 0.125.
            var _u = 1f - t;
            var _uu = _u * _u;
            var _tt = t * t;
            var _x = _uu * _u * _startX + _uu * t * _control1X * 3f + _u * _tt * _control2X * 3f + _tt * t * _endX;
            var _y = _uu * _u * _startY + _uu * t * _control1Y * 3f + _u * _tt * _control2Y * 3f + _tt * t * _endY;
            return new PointF(_x, _y);
        }

        PointF LerpCoords(float x1, float y1, float x2, float y2, float t)
        {
            // Linear interpolation in which t = 0 gives the first point and t = 1 gives the
            // second.
            return new PointF((x2 - x1) * t + x1, (y2 - y1) * t + y1);
        }

        PointF LerpPoints(PointF point1, PointF point2, float t)
        {
            return new PointF((point2.X - point1.X) * t + point1.X, (point2.Y - point1.Y) * t + point1.Y);
        }
    }

    //计算某个箭头的长度
    private float MeasureEnd(bool head, out float socketOfSide)
    {
        // Returns how far the end shape reaches back along the line from the endpoint. Through
        // socketOfSide it also returns a second distance, which the clipping methods use when it
        // is the larger one.
        LineEndType _endType;
        LineEndLength endLen;
        LineEndWidth endWidth;
        if (!head)
        {
            _endType = headEndType;
            endLen = headEndLength;
            endWidth = headEndWidth;
        }
        else
        {
            _endType = tailEndType;
            endLen = tailEndLength;
            endWidth = tailEndWidth;
        }

        var _mainAxisDist = 0f;
        // Shape sizes scale with the line width but never fall below 1.75, so thin lines still get
        // visible ends: width 1 gives 1.75 and width 4 gives 4.
        var _arrowLineWidth = Math.Max(1.75f, lineWidth);
        switch (_endType)
        {
            case LineEndType.Arrow:
                float _axialSocket;
                // The first branch compares against the enum's zero value and uses the same factor
                // that DrawEnd gives Narrow.
                if (endWidth == 0)
                    _axialSocket = 1.75f;
                else if (endWidth == LineEndWidth.Medium)
                    _axialSocket = 2.25f;
                else //LineEndWidth.Wide
                    _axialSocket = 3f;

                float _axialDist;
                if (endLen == 0)
                {
                    _axialDist = 3.5f;
                    // For arrows, socketOfSide grows with the length setting to one, two or three
                    // scaled widths.
                    socketOfSide = _arrowLineWidth;
                }
                else if (endLen == LineEndLength.Medium)
                {
                    _axialDist = 4.5f;
                    socketOfSide = _arrowLineWidth * 2;
                }
                else //LineEndLength.Long
                {
                    _axialDist = 6f;
                    socketOfSide = _arrowLineWidth * 3;
                }

                // These lines repeat DrawEnd's arrow geometry, so a change to one copy must be
                // made to the other. The returned _tmpVertex3 is the distance to the notch where
                // the outline meets the axis. For a Narrow, Short arrow on a 1-wide line,
                // _transversal = 1.25 × 1.75 = 2.1875 and _longitudinal = 3 × 1.75 = 5.25.
                var _transversal = (_axialSocket - 0.5f) * _arrowLineWidth;
                var _longitudinal = (_axialDist - 0.5f) * _arrowLineWidth;
                var _tmpAngle1 =
                    Math.Atan(_transversal / _longitudinal);
                var _diagonalLine = GeometryUtil.gh(_longitudinal, _transversal);
                var _halfWidth = lineWidth * 0.5f;
                var _tmpAngle2 =
                    _tmpAngle1 + Math.Asin(_halfWidth / _diagonalLine);
                _diagonalLine = (float)Math.Sqrt(_diagonalLine * _diagonalLine - _halfWidth * _halfWidth);
                var _cos = (float)Math.Cos(_tmpAngle2);
                var _sin = (float)Math.Sin(_tmpAngle2);
                var _tmpProd1 = _cos * _diagonalLine;
                var _tmpProd2 = _sin * _diagonalLine;
                var _tmpVertex1 = _longitudinal * 2 - _tmpProd1;
                var _tmpVertex2 = _transversal * 2 - _tmpProd2;
                var _tmpVertex3 = _tmpVertex1 - _tmpVertex2 * _cos / _sin;
                _mainAxisDist = _tmpVertex3;
                break;
            case LineEndType.Diamond:
                float _endWidthVal;
                if (endWidth == 0)
                    _endWidthVal = 1f;
                else if (endWidth == LineEndWidth.Medium)
                    _endWidthVal = 1.5f;
                else //LineEndWidth.Wide
                    _endWidthVal = 2.5f;

                float _endLenVal;
                if (endLen == 0)
                    _endLenVal = 1f;
                else if (endLen == LineEndLength.Medium)
                    _endLenVal = 1.5f;
                else //LineEndLength.Long
                    _endLenVal = 2.5f;

                // For a diamond with Medium width and Medium length this gives 1.5 × (1 − 0.5/1.5)
                // × 1.75 = 1.75.
                _mainAxisDist = _endLenVal * (1f - 0.5f / _endWidthVal) * _arrowLineWidth;
                socketOfSide = _mainAxisDist;
                break;
            case LineEndType.Oval:
                float _endLenVal2;
                if (endLen == 0)
                    _endLenVal2 = 1f;
                else if (endLen == LineEndLength.Medium)
                    _endLenVal2 = 1.5f; //LineEndLength.Medium
                else //LineEndLength.Long
                    _endLenVal2 = 2.5f; //LineEndLength.Long

                // An oval uses half the scaled length value, so Short on a 1.75 scale gives 0.875.
                _mainAxisDist = _endLenVal2 * _arrowLineWidth * 0.5f;
                socketOfSide = _mainAxisDist;
                break;
            case LineEndType.Stealth:
                if (endLen == 0)
                    _mainAxisDist = 1f;
                else if (endLen == LineEndLength.Medium)
                    _mainAxisDist = 2f;
                else //LineEndLength.Long
                    _mainAxisDist = 3f;

                // A stealth end returns 1, 2 or 3 scaled widths, matching the x distance of the
                // notch DrawEnd places at _endLenVal3.
                _mainAxisDist *= _arrowLineWidth;
                socketOfSide = _mainAxisDist;
                break;
            case LineEndType.Triangle:
                if (endLen == 0)
                    _mainAxisDist = 2f;
                else if (endLen == LineEndLength.Medium)
                    _mainAxisDist = 3f;
                else //LineEndLength.Long
                    _mainAxisDist = 5f;

                // A triangle returns 2, 3 or 5 scaled widths, matching the x distance of the
                // triangle's back edge in DrawEnd.
                _mainAxisDist *= _arrowLineWidth;
                socketOfSide = _mainAxisDist;
                break;
            default: //LineEndType.None
                // Any other type reports length 0 and no side distance.
                socketOfSide = 0f;
                break;
        }

        //这里的做法是将被线端样式影响的距离补回来。
        if (lineCap == PenLineCap.Square)
            _mainAxisDist += lineWidth * 0.4f;
        else if (lineCap != PenLineCap.Round)
            _mainAxisDist -= lineWidth * 0.1f;

        // After the cap adjustment, a Square cap has added 0.4 line widths and a Flat cap has
        // taken away 0.1. A type with no shape can therefore return slightly below zero: width 2
        // with a Flat cap gives −0.2.
        return _mainAxisDist;
    }

    /// <summary>
    /// One degree in radians (π/180), used as the step of the coarse angle walk in FindArcEndpoint.
    /// </summary>
    private const float AngleFor1Lat = 0.017453292F;

    /// <summary>
    /// Set once in the constructor and never changed; dashPattern is null unless dashStyle is
    /// Custom.
    /// </summary>
    private readonly Color penColor;
    private readonly PenLineCap lineCap;
    private readonly DashStyle dashStyle;
    private readonly float[] dashPattern;
    private readonly PenLineJoin lineJoin;
    private readonly float miterLimit;
    private readonly float lineWidth;
    private readonly LineEndType headEndType;
    private readonly LineEndLength headEndLength;
    private readonly LineEndWidth headEndWidth;
    private readonly LineEndType tailEndType;
    private readonly LineEndLength tailEndLength;
    private readonly LineEndWidth tailEndWidth;

    /// <summary>
    /// 根据箭头的类型，绘制不同类型的箭头
    /// </summary>
    /// <param name="graphics">绘图对象</param>
    /// <param name="head">true 表示绘制 TailEnd，否则绘制 HeadEnd。</param>
    /// <param name="startPoint">箭头方向的起点</param>
    /// <param name="endPoint">箭头所在的端点</param>
    internal void DrawEnd(GcGraphics graphics,
        bool head,
        PointF startPoint,
        PointF endPoint)
    {

        // Uses the same selection as MeasureEnd: head false draws the head end and head true draws
        // the tail end.
        LineEndType _endType;
        LineEndLength endLen;
        LineEndWidth endWidth;
        if (!head)
        {
            _endType = headEndType;
            endLen = headEndLength;
            endWidth = headEndWidth;
        }
        else
        {
            _endType = tailEndType;
            endLen = tailEndLength;
            endWidth = tailEndWidth;
        }

        // Uses the same 1.75 minimum scale as MeasureEnd, so the measured lengths match the drawn
        // shapes.
        var _arrowLineWidth = Math.Max(1.75f, lineWidth); //中线粗细

        // The shape is built in a local frame with its tip at the origin and the line arriving
        // from negative x; the transform below places and rotates it.
        using (IPath _path = graphics.CreatePath())
        {
            // A type with no case here adds no figure to the path.
            switch (_endType)
            {
                case LineEndType.Arrow:
                    float _axialSocket;
                    if (endWidth == LineEndWidth.Narrow)
                        _axialSocket = 1.75f;
                    else if (endWidth == LineEndWidth.Medium)
                        _axialSocket = 2.25f;
                    else //LineEndWidth.Wide
                        _axialSocket = 3f;

                    float _axialDist;
                    if (endLen == LineEndLength.Short)
                        _axialDist = 3.5f;
                    else if (endLen == LineEndLength.Medium)
                        _axialDist = 4.5f;
                    else //LineEndLength.Long
                        _axialDist = 6f;

                    var _transversal = (_axialSocket - 0.5f) * _arrowLineWidth;
                    var _longitudinal = (_axialDist - 0.5f) * _arrowLineWidth;
                    var _tmpAngle1 =
                        Math.Atan(_transversal / _longitudinal);
                    var _diagonalLine = GeometryUtil.gh(_longitudinal, _transversal);
                    var _halfWidth = lineWidth * 0.5f;
                    var _tmpAngle2 =
                        _tmpAngle1 + Math.Asin(_halfWidth / _diagonalLine);
                    _diagonalLine = (float)Math.Sqrt(_diagonalLine * _diagonalLine - _halfWidth * _halfWidth);
                    var _cos = (float)Math.Cos(_tmpAngle2);
                    var _sin = (float)Math.Sin(_tmpAngle2);
                    var _tmpProd1 = _cos * _diagonalLine;
                    var _tmpProd2 = _sin * _diagonalLine;
                    var _tmpVertex1 = _longitudinal * 2 - _tmpProd1;
                    var _tmpVertex2 = _transversal * 2 - _tmpProd2;
                    var _tmpVertex3 = _tmpVertex1 - _tmpVertex2 * _cos / _sin;
                    // The outline runs from the tip at the origin along one side edge, rounds a
                    // corner of radius half the line width, reaches the notch at (−_tmpVertex3,
                    // 0), then follows the mirrored side. The ArcSegment object is reused with
                    // only its end point changed.
                    _path.BeginFigure(new PointF(0f, 0f));
                    _path.AddLine(new PointF(-_tmpProd1, _tmpProd2));

                    var _arc = new ArcSegment
                    {
                        Size = new SizeF(_halfWidth, _halfWidth),
                        Point = new PointF(-_tmpVertex1, _tmpVertex2),
                        SweepDirection = SweepDirection.Clockwise,
                    };

                    _path.AddArc(_arc);

                    _path.AddLine(new PointF(-_tmpVertex3, 0f));
                    _path.AddLine(new PointF(-_tmpVertex1, -_tmpVertex2));
                    _arc.Point = new PointF(-_tmpProd1, -_tmpProd2);
                    _path.AddArc(_arc);

                    _path.EndFigure(FigureEnd.Closed);
                    break;
                case LineEndType.Diamond:
                    float _endWidthVal;
                    float _endLenVal;

                    if (endWidth == 0)
                        _endWidthVal = 1f;
                    else if (endWidth == LineEndWidth.Medium)
                        _endWidthVal = 1.5f;
                    else //LineEndWidth.Wide
                        _endWidthVal = 2.5f;

                    if (endLen == 0)
                        _endLenVal = 1f;
                    else if (endLen == LineEndLength.Medium)
                        _endLenVal = 1.5f;
                    else //LineEndLength.Long
                        _endLenVal = 2.5f;

                    _endLenVal *= _arrowLineWidth;
                    _endWidthVal *= _arrowLineWidth;

                    // The diamond is centred on the endpoint, reaching ±length along x and ±width
                    // along y.
                    _path.BeginFigure(new PointF(0f, -_endWidthVal));
                    _path.AddLine(new PointF(_endLenVal, 0f));
                    _path.AddLine(new PointF(0f, _endWidthVal));
                    _path.AddLine(new PointF(-_endLenVal, 0f));
                    _path.EndFigure(FigureEnd.Closed);
                    break;
                case LineEndType.Oval:
                    float _endLenVal2;
                    float _endWidthVal2;
                    if (endWidth == 0)
                        _endWidthVal2 = 1f;
                    else if (endWidth == LineEndWidth.Medium)
                        _endWidthVal2 = 1.5f;
                    else //LineEndWidth.Wide
                        _endWidthVal2 = 2.5f;

                    if (endLen == 0)
                        _endLenVal2 = 1f;
                    else if (endLen == LineEndLength.Medium)
                        _endLenVal2 = 1.5f;
                    else //LineEndLength.Long
                        _endLenVal2 = 2.5f;

                    _endLenVal2 *= _arrowLineWidth;
                    _endWidthVal2 *= _arrowLineWidth;

                    // The oval is an ellipse centred on the endpoint, with half-axes equal to the
                    // scaled length and width values.
                    _path.AddEllipse(
                        new RectangleF(-_endLenVal2, -_endWidthVal2,
                            _endLenVal2 + _endLenVal2,
                            _endWidthVal2 + _endWidthVal2),
                        FigureEnd.Closed);
                    break;
                case LineEndType.Stealth:

                    float _widthVal;
                    float _endWidthVal3;
                    float _endLenVal3;
                    if (endWidth == 0)
                        _endWidthVal3 = 1f;
                    else if (endWidth == LineEndWidth.Medium)
                        _endWidthVal3 = 1.5f;
                    else //LineEndWidth.Wide
                        _endWidthVal3 = 2.5f;

                    if (endLen == 0)
                    {
                        // The stealth shape puts its back corners at −2, −3 or −5 scaled widths
                        // and its notch at −1, −2 or −3.
                        _widthVal = -2f;
                        _endLenVal3 = -1f;
                    }
                    else if (endLen == LineEndLength.Medium)
                    {
                        _widthVal = -3f;
                        _endLenVal3 = -2f;
                    }
                    else //LineEndLength.Long
                    {
                        _widthVal = -5f;
                        _endLenVal3 = -3f;
                    }

                    _widthVal *= _arrowLineWidth;
                    _endLenVal3 *= _arrowLineWidth;
                    _endWidthVal3 *= _arrowLineWidth;

                    _path.BeginFigure(new PointF(_widthVal, -_endWidthVal3));
                    _path.AddLine(new PointF(0f, 0f));
                    _path.AddLine(new PointF(_widthVal, _endWidthVal3));
                    _path.AddLine(new PointF(_endLenVal3, 0f));
                    _path.EndFigure(FigureEnd.Closed);
                    break;
                case LineEndType.Triangle:
                    float _widthVal2;
                    float _wideVal;
                    if (endWidth == 0)
                        _wideVal = 1f;
                    else if (endWidth == LineEndWidth.Medium)
                        _wideVal = 1.5f;
                    else //LineEndWidth.Wide
                        _wideVal = 2.5f;

                    // The triangle has its tip at the origin and its back edge at −2, −3 or −5
                    // scaled widths.
                    if (endLen == 0)
                        _widthVal2 = -2f;
                    else if (endLen == LineEndLength.Medium)
                        _widthVal2 = -3f;
                    else //LineEndLength.Long
                        _widthVal2 = -5f;

                    _widthVal2 *= _arrowLineWidth;
                    _wideVal *= _arrowLineWidth;

                    _path.BeginFigure(new PointF(_widthVal2, -_wideVal));
                    _path.AddLine(new PointF(0f, 0f));
                    _path.AddLine(new PointF(_widthVal2, _wideVal));
                    _path.EndFigure(FigureEnd.Closed);
                    break;
            }

            _path.Close();

            // The current transform is saved and restored after filling, so the caller sees its
            // own transform again.
            Matrix3x2 _saveTransform = graphics.Transform;
            // Atan2 of the start-to-end vector gives the direction. With System.Numerics
            // row-vector order, the rotation applies first, then the translation to endPoint, then
            // the saved transform, so local +x points along the segment and the shape's body lies
            // back toward startPoint.
            float _atan = (float)Math.Atan2(endPoint.Y - startPoint.Y,
                endPoint.X - startPoint.X);

            Matrix3x2 _translation = Matrix3x2.CreateTranslation(endPoint.X, endPoint.Y);

            graphics.Transform = Matrix3x2.CreateRotation(_atan) * (_translation * _saveTransform);
            // The shape is filled with the line colour rather than stroked, so the dash and cap
            // settings do not change the end shapes.
            graphics.FillPath(_path, penColor);
            graphics.Transform = _saveTransform;
        }
    }
}
