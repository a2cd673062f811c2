/*
 * Turns a parsed form-control shape into a FormContextBinding whose state (control.Parent) and
 * format model (control.Drawing.at) carry the control's settings. TryCreateControl reads the kind
 * text from shape.u, picks a peer for that kind, and builds fixed default bounds whose ZOrder is a
 * free or existing shape id. The peer's shape model, properties and part form the binding.
 * AssignClientData then writes the id, default name and extension entry, and
 * AssignControlProperties copies fill, line, caption, alignment and the parsed integer, flag and
 * text settings. ResetVisibility runs last and clears shape.u, after the definition has already
 * been captured in a local.
 */
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.Drawing.OOModels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GrapeCity.Documents.Excel.Forms
{
    /// <summary>
    /// A collection class containing the conversion methods to api elements from OOModels.
    /// </summary>
    internal static class FormControlImporter
    {
        /// <summary>
        /// Extension URI that AssignShapeId matches case-insensitively to find an existing entry to
        /// replace, and that it uses as the URI of a newly appended entry.
        /// </summary>
        private const string ClientDataExtensionUri = "{63B3BB69-23CF-44E3-9099-C40C66FF867C}";

        #region public method

        /// <summary>
        /// Convert to API elements, from OOModels.
        /// </summary>
        /// <param name="host">drawing host</param>
        /// <param name="shape">ctrl prop data model</param>
        /// <param name="control">form control</param>
        /// <param name="options">form control options</param>
        public static bool TryCreateControl(IDrawingHost host, ShapeBody shape, out FormContextBinding control, ControlOptions options = null)
        {
            // Cleared first so that every false return leaves the out parameter null.
            control = null;
            // A null shape, a null shape.u or a null e all fall through the null-conditional chain
            // to a null kind text and a false result.
            var definition = shape?.u;
            var ctrlType = definition?.e?.t;
            if (string.IsNullOrEmpty(ctrlType))
            {
                return false;
            }
            // Enum.TryParse also accepts numeric text such as "42" even when no member has that
            // value; such a value reaches CreatePeer, whose default branch returns null, so the
            // method still returns false.
            if (!Enum.TryParse(ctrlType, out FormControlKind formControlType))
            {
                return false;
            }
            // host is first dereferenced here, only after the kind text has resolved to an enum
            // value.
            var peer = CreatePeer(formControlType, host.Workbook.Culture);
            if (peer == null)
            {
                return false;
            }
            // The peer's models are built from a fixed 100 by 100 box at the origin. Label "1"
            // feeds the default name in AssignClientData, and ZOrder becomes both the numeric
            // shape id and the "_x0000_s{ZOrder}" id string.
            var bounds = new DrawingBounds
            {
                Height = 100,
                Left = 0,
                Top = 0,
                Width = 100,
                Label = "1",
                ZOrder = GetShapeId(host, shape),
            };

            // api model
            control = new FormContextBinding
            (
                peer.CreateVmlShapeModel(bounds), shape, peer.CreateControlProperties(bounds),
                peer.CreateControlPart(bounds)
            );
            // Must follow construction because it writes into the ShapeModel, ShapeSettings and
            // Drawing objects held by the new binding.
            AssignClientData(peer, bounds, control);

            // OOModels
            AssignControlProperties(control, shape, definition, formControlType, options);
            // Clears shape.u, so calling TryCreateControl again on the same shape returns false at
            // the empty-kind check.
            ResetVisibility(shape);
            return true;
        }

        #endregion

        /// <summary>
        /// Get the converter object according to the type of control.
        /// </summary>
        private static ControlPeer CreatePeer(FormControlKind kind, LocaleSettings culture)
        {
            // Each of the nine listed kinds has its own peer type; any other enum value gives null
            // and makes TryCreateControl fail.
            switch (kind)
            {
                case FormControlKind.Button:
                    return new ButtonRenderer(culture);
                case FormControlKind.Radio:
                    return new OptionButtonPeer(culture);
                case FormControlKind.GBox:
                    return new GroupBoxPeer(culture);
                case FormControlKind.Label:
                    return new LabelPeer(culture);
                case FormControlKind.Scroll:
                    return new ScrollBarBuilder(culture);
                case FormControlKind.Drop:
                    return new DropDownPeer(culture);
                case FormControlKind.CheckBox:
                    return new CheckBoxRenderer(culture);
                case FormControlKind.Spin:
                    return new SpinnerControl(culture);
                case FormControlKind.List:
                    return new ListBoxPeer(culture);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Get Shape id.
        /// </summary>
        private static int GetShapeId(IDrawingHost shapes, ShapeBody ctrlPropDataModel)
        {
            // A positive id already stored on the shape is reused unchanged; zero, a negative
            // value or a missing chain triggers the search below.
            if (ctrlPropDataModel?.k?.c?.m is int id and > 0)
            {
                return id;
            }
            // Linear scan for the smallest unused id. With ids 1, 2 and 4 taken, the scan returns
            // 3. Each step makes one FindShapeById call.
            for (var i = 1; i < int.MaxValue - 1; ++i)
            {
                if (shapes.Shapes.FindShapeById(i) is not null)
                {
                    continue;
                }
                return i;
            }
            // Reached only when every id from 1 to int.MaxValue - 2 is already taken.
            throw new InvalidOperationException("Shape count exceeded the max count limit.");
        }

        /// <summary>
        /// Assign a value to clientData.
        /// </summary>
        private static void AssignClientData(ControlPeer peer, DrawingBounds bounds, FormContextBinding control)
        {
            var ctrlPropDataModel = control.ShapeModel;
            // Creates the k and c levels on demand so the writes below always have a target.
            ctrlPropDataModel.k ??= new NonVisualShapeModel();
            ctrlPropDataModel.k.c ??= new BodyModel();

            var shape = ctrlPropDataModel.k.c;
            // The shape's m is overwritten with the chosen ZOrder, so it stays equal to the number
            // used in the id string below.
            shape.m = bounds.ZOrder;
            // An existing non-empty name is kept; otherwise the name is the peer's default name
            // followed by a space and the label, giving "{default name} 1".
            shape.n = string.IsNullOrEmpty(shape.n) ? $"{peer.GetDefaultName()} {bounds.Label}" : shape.n;

            // With ZOrder 5 this gives "_x0000_s5".
            var id = $"_x0000_s{bounds.ZOrder}";
            AssignShapeId(shape, id);

            // The same m, name and id string are mirrored into ShapeSettings and Drawing, so all
            // three models agree; Drawing.ab is cleared.
            control.ShapeSettings.f = shape.m;
            control.ShapeSettings.h = shape.n;
            control.Drawing.aa = id;
            control.Drawing.ab = null;
        }

        /// <summary>
        /// Assign a value to shape Id.
        /// </summary>
        private static void AssignShapeId(BodyModel shape, string id)
        {
            // The list itself is created when missing; its b collection is then used directly.
            shape.l ??= new ExtensionList();
            var extValues = shape.l.b;
            // The first match in list order wins and ends the method, so at most one entry is
            // changed per call.
            for (var i = 0; i < extValues.Count; ++i)
            {
                // An entry that already has the ClientMacroObject type only gets its a set to the
                // new id.
                if (extValues[i] is ClientMacroObject macroExt)
                {
                    macroExt.a = id;
                    return;
                }

                // An entry with the matching URI but another type is replaced in place by a
                // ClientMacroObject that keeps the entry's own d text. Null entries are skipped by
                // the null-conditional access.
                if (string.Equals(extValues[i]?.d, ClientDataExtensionUri, StringComparison.OrdinalIgnoreCase))
                {
                    extValues[i] = new ClientMacroObject
                    {
                        d = extValues[i].d,
                        a = id
                    };
                    return;
                }
            }

            // No entry matched, so a new one is appended with the constant URI.
            extValues.Add(new ClientMacroObject { d = ClientDataExtensionUri, a = id });
        }

        /// <summary>assign to api tag</summary>
        private static void AssignControlProperties(FormContextBinding control, ShapeBody shape, ControlDefinition definition, FormControlKind kind, ControlOptions options)
        {
            // Declare an intermediate variable here, convert it in the branch, and then map it to api tag.
            var underlyingOtherParameters = new
            {
                ctrl = kind
            };
            // Fill, state, caption, alignment and sources are applied before the integer and text
            // settings below. Each integer setting is written twice, once to the state object and
            // once to the format model.
            AssignFillLine(control, definition.f);
            AssignState(control, shape, definition, options);
            AssignCaption(control, shape, underlyingOtherParameters.ctrl);
            AssignTextAlignment(control, shape, underlyingOtherParameters.ctrl);
            AssignSources(control, shape, definition.g);

            // get underlying other parameters.
            var properties = definition.e;

            // api underlying common model parameters
            var (state, format) = (control.Parent, control.Drawing.at);

            // Writes Row and sets bd from it: null gives false, and any nonzero value gives true,
            // so "0" yields Row 0 with bd false.
            Action<int?> ShadowAction = p =>
            {
                state.Row = p;
                if (p == null)
                {
                    format.bd = false;
                    return;
                }

                format.bd = p.Value != 0;
            };

            // When aj is absent on a kind with a caption, Row and bd are reset explicitly. For
            // other kinds a missing aj leaves whatever the peer created.
            if (properties.aj == null && HasCaption(underlyingOtherParameters.ctrl))
            {
                state.Row = null;
                format.bd = false;
            }

            // ParseInt skips null, empty or non-integer text, so the action only runs with a
            // parsed number.
            ParseInt(properties.aj, ShadowAction);

            // clear the linked value when it is missing
            ClearLinkedValue(properties.ak, underlyingOtherParameters.ctrl, state, format);

            // Drop and List kinds store the nonzero test in bn; every other kind stores it in bo.
            // The ClearLinkedValue call above uses the same split.
            ParseInt(properties.ak, val => { state.Span = val; if (HasListRange(underlyingOtherParameters.ctrl)) format.bn = val != 0; else format.bo = val != 0; });

            ParseInt(properties.v, val => { state.Index = val; format.bq = val; });

            ParseInt(properties.y, val => { state.Weight = val; format.bu = val; });

            ParseInt(properties.z, val => { state.Color = val; format.bv = val; });

            ParseInt(properties.aa, val => { state.Scale = val; format.bs = val; });

            ParseInt(properties.ad, val => { state.Offset = val; format.br = val; });

            ParseInt(properties.ag, val => { state.Angle = val; format.bt = val; });

            // For a List in "multi" or "extended" mode, ab is ignored and the selection comes only
            // from AssignSelectedIndices.
            if (!IsMultiSelect(underlyingOtherParameters.ctrl, properties.u))
            {
                ParseInt(properties.ab, val => { state.Priority = val; format.bp = val; });
            }

            ParseInt(properties.ae, val => { state.Order = val; format.bj = val; });

            // ah and al are stored as integers in the state but as nonzero flags in the format
            // model, so "2" gives 2 and true.
            ParseInt(properties.ah, val => { state.Column = val; format.bz = val != 0; });

            ParseInt(properties.al, val => { state.Opacity = val; format.ca = val != 0; });

            // Each of these three leaves state and format unchanged when its text is empty or not
            // one of the recognised values.
            AssignCheckState(properties.ai, state, format);
            AssignSelectionMode(properties.u, state, format);
            AssignSelectedIndices(properties.ac, properties.x, underlyingOtherParameters.ctrl, state, format);

            // Only a null check guards these three text copies, so empty strings are copied as
            // well.
            if (properties.w != null)
            {
                state.Label = properties.w;
                format.bw = properties.w;
            }

            if (properties.x != null)
            {
                state.Tag = properties.x;
                format.bx = properties.x;
            }

            if (properties.af != null)
            {
                state.Title = properties.af;
                format.bk = properties.af;
            }
        }

        /// <summary>
        /// Assign the fill and line offsets.
        /// </summary>
        private static void AssignFillLine(FormContextBinding control, LineFillColors colors)
        {
            // skip
            if (colors == null)
            {
                // Without colors, neither the style offsets nor the format's fill/line block are
                // created.
                return;
            }
            // The g and h offset holders on the style and the format's av block are created on
            // demand before being filled.
            var ClientData = control.ShapeSettings.i.Style;
            ClientData.g ??= new();
            ClientData.h ??= new();

            var format = control.Drawing.at;
            format.av ??= new();

            var fillLine = format.av;

            // Offsets for side c go to g and for side d to h. In the style, e and g become
            // truncated ints and f and h become lengths, so points become pixels and then EMU.
            AssignOffsets(ClientData.g, colors.c);

            AssignOffsets(ClientData.h, colors.d);

            // In the format block, f and h are only truncated rather than converted to lengths.
            // Source e maps to k, f to l, g to i and h to j; side d uses o, p, m and n. Missing
            // values become 0.
            if (colors.c is not null)
            {
                fillLine.k = ToInt(colors.c.e);
                fillLine.l = Truncate(colors.c.f);
                fillLine.i = ToInt(colors.c.g);
                fillLine.j = Truncate(colors.c.h);
            }

            if (colors.d is not null)
            {
                fillLine.o = ToInt(colors.d.e);
                fillLine.p = Truncate(colors.d.f);
                fillLine.m = ToInt(colors.d.g);
                fillLine.n = Truncate(colors.d.h);
            }
        }

        /// <summary>
        /// Assign the offsets of one side.
        /// </summary>
        private static void AssignOffsets(ColorOffsets target, InsetValues source)
        {
            // skip
            if (target is null || source is null)
            {
                // Either side being null skips the whole side, leaving the target's old values.
                return;
            }
            target.e = ToInt(source.e);
            target.f = ToLength(source.f);
            target.g = ToInt(source.g);
            target.h = ToLength(source.h);
        }

        /// <summary>
        /// Return the value truncated to an integer, or 0 when missing.
        /// </summary>
        private static int ToInt(double? value)
        {
            // The cast truncates toward zero: 2.9 gives 2 and -2.9 gives -2. Null gives 0.
            if (value is { } _group_1)
            {
                return (int)_group_1;
            }
            return 0;
        }

        /// <summary>
        /// Convert the length value.
        /// </summary>
        private static long ToLength(double? value) => FormulaDecoder.PointsToEmu(FormulaDecoder.PointsToPixels(value ?? 0, -1));

        /// <summary>
        /// Truncate to an integer.
        /// </summary>
        private static int Truncate(double? value) => (int)(value ?? 0);

        /// <summary>
        /// assign the state values
        /// </summary>
        private static void AssignState(FormContextBinding control, ShapeBody shape, ControlDefinition definition, ControlOptions options)
        {
            // Options c and d become 1 or 0 in the shape settings and the same booleans in the
            // format model. Null options leave all four unchanged.
            if (options != null)
            {
                control.ShapeSettings.i.Depth = options.c ? 1 : 0;
                control.ShapeSettings.i.EndIndex = options.d ? 1 : 0;
                control.Drawing.at.bc = options.c;
                control.Drawing.at.bg = options.d;
            }

            BodyModel body = shape?.k?.c;

            // Drawing.ao.l is stored as the negation of body.q.
            if (body is not null)
            {
                control.Drawing.ao.l = !body.q;
            }

            // p is copied only when present, so a missing value keeps the peer's default.
            if (body?.p is not null)
            {
                control.Drawing.ad = body.p;
            }

            // A true h gives Length 1, and a false h gives Length null. In both cases cf mirrors
            // the boolean. A null h changes neither.
            if (definition.h.HasValue)
            {
                control.ShapeSettings.i.Length = definition.h.Value ? (int?)1 : null;
                control.Drawing.at.cf = definition.h.Value;
            }
        }

        /// <summary>
        /// the data target(Caption)
        /// </summary>
        private static void AssignCaption(FormContextBinding control, ShapeBody shape, FormControlKind kind)
        {
            // Only Button, Radio, GBox, Label and CheckBox kinds carry a caption.
            if (!HasCaption(kind))
            {
                return;
            }
            // Only the first run of the first paragraph is read, and a paragraph without runs or a
            // run that is not a text run leaves the caption unset. Null run text becomes an empty
            // string.
            var t = shape?.n?.f?[0]?.e?.FirstOrDefault() as TextRunElement;
            if (t is null)
            {
                return;
            }
            // The p block is created on demand before its h receives the run text.
            var at = control.Drawing.@as;
            at.p ??= new();
            at.p.h = t.a ?? string.Empty;
        }

        /// <summary>
        /// the data target(TextHAlign) and the data target(TextVAlign)
        /// </summary>
        private static void AssignTextAlignment(FormContextBinding control, ShapeBody shape, FormControlKind kind)
        {
            // Alignment is applied to Button kinds only.
            if (kind != FormControlKind.Button)
            {
                return;
            }
            var at = control.Drawing.at;
            // Horizontal alignment comes from the first paragraph's properties, and vertical
            // alignment comes from the text body properties.
            var paragraph = shape?.n?.f?[0]?.d;
            if (paragraph?.ax is not null)
            {
                // Only the five listed justification values are mapped; any other value leaves ax
                // unchanged.
                switch (paragraph.ax.Value)
                {
                    case Drawing.OOModels.TextJustification.Left:
                        at.ax = HorizontalAlignment.Left;
                        break;
                    case Drawing.OOModels.TextJustification.Center:
                        at.ax = HorizontalAlignment.Center;
                        break;
                    case Drawing.OOModels.TextJustification.Right:
                        at.ax = HorizontalAlignment.Right;
                        break;
                    case Drawing.OOModels.TextJustification.just:
                        at.ax = HorizontalAlignment.Justify;
                        break;
                    case Drawing.OOModels.TextJustification.dist:
                        at.ax = HorizontalAlignment.Distributed;
                        break;
                }
            }
            var bodyProperties = shape?.n?.d;
            if (bodyProperties?.Anchor is null) return;
            // Only the t, ctr and b anchors are mapped; any other anchor leaves ay unchanged.
            switch (bodyProperties.Anchor)
            {
                case TextAnchoring.t:
                    at.ay = VerticalAlignment.Top;
                    break;
                case TextAnchoring.ctr:
                    at.ay = VerticalAlignment.Center;
                    break;
                case TextAnchoring.b:
                    at.ay = VerticalAlignment.Bottom;
                    break;
            }
        }

        /// <summary>
        /// Assign the fill and line sources.
        /// </summary>
        private static void AssignSources(FormContextBinding control, ShapeBody shape, ControlTextSource source)
        {
            // Fill falls back on the style itself, while line falls back on its y settings.
            var style = shape?.l;
            AssignFillSource(control, style, source?.c);
            AssignLineSource(control, style?.y, source?.d);
        }

        /// <summary>
        /// Assign the fill source.
        /// </summary>
        private static void AssignFillSource(FormContextBinding control, AxisStyle style, FillSource source)
        {
            // Checked in priority order. A j of 1 or more unlinks the fill. Otherwise color text
            // that can be parsed links it with that color. Otherwise a style t unlinks it, and
            // otherwise a style u RGB links it. When none apply, the fill is left untouched.
            if (IsFlagged(source?.j))
            {
                SetFillLink(control, false, null);
            }
            else if (TryNormalizeColor(source?.i, out var v))
            {
                // For example, source text "#FF0000" links the fill with "#ff0000".
                SetFillLink(control, true, v);
            }
            else if (style?.t is not null)
            {
                SetFillLink(control, false, null);
            }
            else if (TryGetColor(style?.u, out var v2))
            {
                SetFillLink(control, true, v2);
            }
        }

        /// <summary>
        /// Assign the line source.
        /// </summary>
        private static void AssignLineSource(FormContextBinding control, AxisStyleSettings settings, LineSource source)
        {
            // A j of 1 or more, or a weight h of 0 or less, unlinks the line. A null h compares as
            // false here and does not unlink.
            if (IsFlagged(source?.j) || source?.h <= 0)
            {
                SetLineLink(control, false, null);
            }
            else
            {
                // The first flag records that the source supplied a color or a weight, and the
                // second that it supplied a weight.
                var (PageIndex, PageCount) = (false, false);

                if (TryNormalizeColor(source?.i, out var v))
                {
                    SetLineLink(control, true, v);
                    PageIndex = true;
                }

                // Any h reaching this point is positive, because zero and negative values were
                // handled above.
                if (source?.h is double cValue)
                {
                    SetLineWeight(control, FormulaDecoder.PointsToPixels(cValue, -1));
                    PageIndex = true;
                    PageCount = true;
                }

                // A source color without a weight takes its weight from the style settings. A
                // source weight is never overridden.
                if (PageIndex)
                {
                    if (!PageCount)
                    {
                        ApplyLineWeight(control, settings);
                    }
                }
                else if (settings?.q is not null)
                {
                    SetLineLink(control, false, null);
                }
                else if (TryGetColor(settings?.r, out var v2))
                {
                    SetLineLink(control, true, v2);
                    ApplyLineWeight(control, settings);
                }
            }
        }

        /// <summary>
        /// Assign the fill link.
        /// </summary>
        private static void SetFillLink(FormContextBinding control, bool linked, string color)
        {
            // The color is only replaced when given, so an unlinking call keeps the previous ae.
            // ColumnSpan and aw are reset on every call.
            control.Drawing.ai = linked;
            if (color != null)
            {
                control.Drawing.ae = color;
            }

            control.ShapeSettings.i.ColumnSpan = 0;

            control.Drawing.at.aw = false;
        }

        /// <summary>
        /// Assign the line link.
        /// </summary>
        private static void SetLineLink(FormContextBinding control, bool linked, string color)
        {
            // Mirrors SetFillLink for the line: af is kept when no color is given, and RowSpan and
            // bi are reset on every call.
            control.Drawing.aj = linked;
            if (color != null)
            {
                control.Drawing.af = color;
            }

            control.ShapeSettings.i.RowSpan = 0;

            control.Drawing.at.bi = false;
        }

        /// <summary>
        /// Assign the line weight from the style settings.
        /// </summary>
        private static void ApplyLineWeight(FormContextBinding control, AxisStyleSettings settings)
        {
            // A null, zero or negative ad is ignored; otherwise it is converted from EMU to
            // points.
            if (settings?.ad > 0)
            {
                SetLineWeight(control, FormulaDecoder.EmuToPoints(settings.ad));
            }
        }

        /// <summary>
        /// Assign the line weight in points.
        /// </summary>
        private static void SetLineWeight(FormContextBinding control, double weight)
        {
            // Non-positive weights are ignored; a positive one replaces an with a new object each
            // time.
            if (weight > 0.0)
            {
                control.Drawing.an = new FontSizeParser() { c = weight };
            }
        }

        /// <summary>
        /// Get the color as '#rrggbb' text from a color reference.
        /// </summary>
        private static bool TryGetColor(ColorReference reference, out string color)
        {
            color = null;
            var rgb = reference?.afq?.bj;

            // At least three bytes are required, and any extra bytes are ignored. For example,
            // bytes 0x12, 0x34 and 0x56 give "#123456".
            if (rgb == null || rgb.Length < 3)
            {
                return false;
            }
            color = FormatColor(rgb[0], rgb[1], rgb[2]);
            return true;
        }

        /// <summary>
        /// Convert HTML color text to the '#112233' form.
        /// Supported: #112233, #112233AA, 112233, rgb(32, 20, 120)
        /// </summary>
        private static bool TryNormalizeColor(string text, out string color)
        {
            color = null;
            // Null, empty or whitespace-only text fails before any trimming.
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }
            var s = text.Trim();

            // #XXX format
            if (s.StartsWith("#", StringComparison.Ordinal))
            {
                var content = s.Substring(1);
                if (content.Length == 6 && IsHex(content))
                {
                    color = $"#{content.ToLowerInvariant()}";
                    return true;
                }

                if (content.Length == 8 && IsHex(content))
                {
                    // The alpha part is dropped
                    color = $"#{content.Substring(0, 6).ToLowerInvariant()}";
                    return true;
                }

                return false;
            }

            // Six bare hex digits are accepted too, so "ABCDEF" becomes "#abcdef".
            if (s.Length == 6 && IsHex(s))
            {
                color = $"#{s.ToLowerInvariant()}";
                return true;
            }

            // Any other text is tried as rgb(...) notation.
            return TryParseRgb(s, out color);
        }

        /// <summary>
        /// Parse comma separated rgb(r, g, b) text.
        /// </summary>
        private static bool TryParseRgb(string text, out string color)
        {
            color = null;

            // The prefix test is case-insensitive and checks only "rgb", so "rgba(1,2,3,0.5)" is
            // accepted as well. It yields "#010203" because extra parts are ignored.
            if (!text.StartsWith("rgb", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            // The text between the first '(' and the last ')' is used. A missing bracket, or ')'
            // before '(', fails.
            var start = text.IndexOf('(');
            var end = text.LastIndexOf(')');

            if (start < 0 || end <= start)
            {
                return false;
            }

            var content = text.Substring(start + 1, end - start - 1);

            var parts = content.Split(new[] { ',' });

            // Fewer than three parts, or any of the first three out of range or not numeric, fails
            // the whole parse.
            if (parts.Length < 3 ||
                !TryParseByte(parts[0], out var r) || !TryParseByte(parts[1], out var g) || !TryParseByte(parts[2], out var b1))
            {
                return false;
            }

            color = FormatColor(r, g, b1);
            return true;
        }

        /// <summary>
        /// Convert a numeric value in (0..255) to a byte.
        /// </summary>
        private static bool TryParseByte(string text, out byte value)
        {
            value = 0;
            // Parsing uses the invariant culture with float style, so "1e2" is 100. Values outside
            // 0 to 255 inclusive fail.
            if (!double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var num) ||
                num < 0 || num > 255)
            {
                return false;
            }

            // Math.Round rounds halves to even, so "127.5" gives 128 and "128.5" also gives 128.
            value = (byte)Math.Round(num);
            return true;
        }

        /// <summary>
        /// true: all characters of the string are hexadecimal digits
        /// </summary>
        private static bool IsHex(string text)
        {
            // Uri.IsHexDigit accepts 0-9, a-f and A-F. An empty string returns true, but callers
            // check the length first.
            for (var i = 0; i < text.Length; i++)
            {
                if (!Uri.IsHexDigit(text[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// true when the value is 1 or more.
        /// </summary>
        private static bool IsFlagged(double? value)
        {
            // Null and values below 1, such as 0.5, are not flagged; 1 or more is.
            return value is >= 1;
        }

        /// <summary>
        /// Format the color as '#rrggbb'.
        /// </summary>
        private static string FormatColor(byte r, byte g, byte b) => $"#{r:x2}{g:x2}{b:x2}";

        #region value conversion

        /// <summary>
        /// Parse an integer and pass it on.
        /// </summary>
        private static void ParseInt(string text, Action<int?> assign)
        {
            // skip.
            if (string.IsNullOrEmpty(text))
            {
                // Null or empty text leaves the target untouched.
                return;
            }

            // int.TryParse uses the current culture here, and text such as "1.5" or values outside
            // the int range are silently skipped.
            if (int.TryParse(text, out var ai))
            {
                assign?.Invoke(ai);
            }
        }

        /// <summary>
        /// Assign the check state.
        /// </summary>
        private static void AssignCheckState(string value, FormControlState state, ControlFormatState format)
        {
            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            // The match is case-sensitive. The three names map to 0, 1 and 2 in by, and any other
            // text leaves both values unchanged.
            switch (value)
            {
                case "Unchecked":
                    {
                        state.Frame = CheckState.Unchecked;
                        format.by = 0;
                    }
                    break;
                case "Checked":
                    {
                        state.Frame = CheckState.Checked;
                        format.by = 1;
                    }
                    break;
                case "Mixed":
                    {
                        state.Frame = CheckState.Mixed;
                        format.by = 2;
                    }
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Assign the list selection mode.
        /// </summary>
        private static void AssignSelectionMode(string value, FormControlState state, ControlFormatState format)
        {
            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            // Only the exact lower-case names are recognised; any other text leaves both values
            // unchanged.
            switch (value)
            {
                case "single":
                    {
                        state.Anchor = ListSelectionMode.Single;
                        format.bm = ListSelectionMode.Single;
                    }
                    break;
                case "multi":
                    {
                        state.Anchor = ListSelectionMode.Multi;
                        format.bm = ListSelectionMode.Multi;
                    }
                    break;
                case "extended":
                    {
                        state.Anchor = ListSelectionMode.Extended;
                        format.bm = ListSelectionMode.Extended;
                    }
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Selected
        /// </summary>
        private static void AssignSelectedIndices(string indices, string tag, FormControlKind kind, FormControlState state, ControlFormatState format)
        {
            // Nothing happens when indices are empty. A List also needs a non-empty tag (x), while
            // other kinds do not.
            if (string.IsNullOrEmpty(indices) || ((kind == FormControlKind.List) && string.IsNullOrEmpty(tag)))
            {
                return;
            }

            // 反序列化为数值数组
            state.Values.Clear();
            // Both lists are cleared before filling, so earlier selections are replaced rather
            // than merged.
            format.cl.Clear();
            var parts = indices.Split(',');
            foreach (var v in parts)
            {
                // Tokens that do not parse are dropped, so "1, x,3" gives 1 and 3 in both lists.
                if (int.TryParse(v.Trim(), out var i))
                {
                    state.Values.Add(i);
                    format.cl.Add(i);
                }
            }
        }

        /// <summary>
        /// Clear the linked value when it is missing.
        /// </summary>
        private static void ClearLinkedValue(string value, FormControlKind kind, FormControlState state, ControlFormatState format)
        {
            // The value exists in the case of a skip.
            if (!string.IsNullOrEmpty(value))
            {
                return;
            }

            // Button and Label kinds are left unchanged, since they are the two kinds outside
            // HasLinkedValue.
            if (!HasLinkedValue(kind))
            {
                return;
            }

            // Span becomes null and the same per-kind flag chosen when ak is parsed becomes false.
            state.Span = null;
            if (HasListRange(kind))
            {
                format.bn = false;
            }
            else
            {
                format.bo = false;
            }
        }

        /// <summary>
        /// The type with the target range
        /// </summary>
        private static bool HasListRange(FormControlKind kind) => (kind == FormControlKind.Drop) || (kind == FormControlKind.List);

        /// <summary>
        /// A type with a linked value
        /// </summary>
        private static bool HasLinkedValue(FormControlKind kind)
            => (kind == FormControlKind.Radio) || (kind == FormControlKind.GBox) || (kind == FormControlKind.Scroll) || (kind == FormControlKind.Drop) || (kind == FormControlKind.CheckBox) || (kind == FormControlKind.Spin) || (kind == FormControlKind.List);

        /// <summary>
        /// A list that allows several selected items
        /// </summary>
        private static bool IsMultiSelect(FormControlKind kind, string mode) => (kind == FormControlKind.List) && (mode == "multi" || mode == "extended");

        /// <summary>
        /// A type with a caption
        /// </summary>
        private static bool HasCaption(FormControlKind ctrl) => (ctrl == FormControlKind.Button) || (ctrl == FormControlKind.Radio) || (ctrl == FormControlKind.GBox) || (ctrl == FormControlKind.Label) || (ctrl == FormControlKind.CheckBox);

        /// <summary>
        /// Reset the source definition.
        /// </summary>
        private static void ResetVisibility(ShapeBody shape)
        {
            // Only v and u are reset; the rest of the shape, including k, l and n, keeps what the
            // earlier steps read and wrote.
            shape.v = 0;
            shape.u = null;
        }

        #endregion
    }
}
