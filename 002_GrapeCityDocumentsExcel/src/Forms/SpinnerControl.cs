/*
 * Builds the stored models for a new spinner form control from its placement bounds: the shape
 * body, the form-control properties, a chart item and a VML shape. The builders share
 * bounds.ZOrder as an id, and the string "_x0000_s" plus that id appears both in the shape body's
 * extension list and as the VML shape's id, which ties the models to one shape. Some fixed
 * settings appear twice, in CreateControlProperties and in the VML format state, and must be
 * changed together. Font and name choices depend on the locale given to the constructor.
 */
using System;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.Drawing.OOModels;
using GrapeCity.Documents.Excel.Forms;

namespace GrapeCity.Documents.Excel.Forms
{
    internal class SpinnerControl : ControlPeer
    {
        public SpinnerControl(LocaleSettings locale) : base(locale)
        {
        }

        public override ShapeBody BuildShapeModel(DrawingBounds bounds)
        {
            ClientMacroObject macroObject;
            ShapeBody obj;

            obj = new ShapeBody();
            {
                var withBlock = obj;
                withBlock.k = new NonVisualShapeModel();
                {
                    NonVisualShapeModel withBlock1 = withBlock.k;
                    withBlock1.d = new NonVisualShapeProperties();
                    withBlock1.c = new BodyModel();
                    {
                        BodyModel withBlock2 = withBlock1.c;
                        withBlock2.m = bounds.ZOrder;
                        // The name is the fixed default name plus the bounds label, for example
                        // label "3" gives "Spinner 3", not the localized name; CreateControlPart
                        // builds the same text.
                        withBlock2.n = GetDefaultName() + " " + bounds.Label;
                        withBlock2.q = true;
                        withBlock2.l = new ExtensionList();
                        {
                            var withBlock3 = withBlock2.l;
                            macroObject = new ClientMacroObject();
                            {
                                var withBlock4 = macroObject;
                                // Both extension ids and the shape identifier are fixed strings
                                // copied as they stand.
                                withBlock4.d = "{63B3BB69-23CF-44E3-9099-C40C66FF867C}";
                                // This id must match the VML shape id that CreateVmlShapeModel
                                // builds from the same ZOrder.
                                withBlock4.a = "_x0000_s" + bounds.ZOrder.ToString();
                            }

                            withBlock3.b.Add(macroObject);
                            var extension = new CreationIdExtension();
                            {
                                var withBlock5 = extension;
                                withBlock5.d = "{FF2B5EF4-FFF2-40B4-BE49-F238E27FC236}";
                                withBlock5.a = new ShapeIdentifier();
                                {
                                    var withBlock6 = withBlock5.a;
                                    withBlock6.b = "{00000000-0008-0000-0000-000001040000}";
                                }
                            }

                            withBlock3.b.Add(extension);
                        }
                    }

                    withBlock.l = new AxisStyle();
                    {
                        var withBlock7 = withBlock.l;
                        withBlock7.ae = BlackWhiteMode.auto;
                        withBlock7.q = new Transform2D();
                        {
                            var withBlock8 = withBlock7.q;
                            // Offset and extent are created empty; the bounds' position and size
                            // are written only to the VML shape.
                            withBlock8.f = new PointOffset();
                            withBlock8.g = new SizeExtent();
                        }

                        withBlock7.s = new PresetGeometry2();
                        {
                            var withBlock9 = withBlock7.s;
                            withBlock9.d = PresetShapeType.rect;
                            withBlock9.c = new GuideList();
                        }

                        withBlock7.t = new AxisLineFormat();
                        withBlock7.y = new AxisStyleSettings();
                        {
                            var withBlock10 = withBlock7.y;
                            // The outline settings are fixed and do not depend on bounds.
                            withBlock10.ad = 9525L;
                            withBlock10.z = new MiterJoin();
                            withBlock10.z.c.b = 800000;
                            withBlock10.aa = new LineEndpoint();
                            withBlock10.ab = new LineEndpoint();
                        }
                    }
                }
            }

            return obj;
        }

        public override FormControlState CreateControlProperties(DrawingBounds bounds)
        {
            // Index 26, Color 30000 and Offset 10 are repeated in the VML format state as bq, bv
            // and br, so a change to one set needs the same change to the other.
            return new FormControlState()
            {
                LayoutOptions = FormControlKind.Spin,
                Index = 26,
                Color = 30000,
                Offset = 10,
                Angle = 0
            };
        }

        public override ChartItem CreateControlPart(DrawingBounds bounds)
        {
            ControlAnchor style;
            Drawing.FormatOptions options;

            style = new ControlAnchor()
            {
                e = 1,
                f = 1,
                g = new ColorOffsets(),
                h = new ColorOffsets()
            };
            options = new Drawing.FormatOptions()
            {
                Style = style,
                StartIndex = 0,
                Offset = 0
            };
            // The chart item carries the same id and name as the shape body, keeping the two
            // matched.
            return new ChartItem()
            {
                Id = bounds.ZOrder,
                Format = options,
                Text = GetDefaultName() + " " + bounds.Label
            };
        }

        public override VmlShape CreateVmlShapeModel(DrawingBounds bounds)
        {
            ControlFormatState formatState;
            VmlShape obj;

            obj = new VmlShape()
            {
                aa = "_x0000_s" + bounds.ZOrder.ToString(),
                ac = DrawingKind.ControlVmlDrawing
            };
            {
                var withBlock = obj.ao;
                // Position and size are copied from bounds unchanged, each wrapped in its own
                // parser object.
                withBlock.m = "absolute";
                withBlock.n = new FontSizeParser()
                {
                    c = bounds.Left
                };
                withBlock.o = new FontSizeParser()
                {
                    c = bounds.Top
                };
                withBlock.p = new FontSizeParser()
                {
                    c = bounds.Width
                };
                withBlock.q = new FontSizeParser()
                {
                    c = bounds.Height
                };
                withBlock.r = 1;
            }

            obj.af = "windowText [64]";
            obj.ag = "auto";
            obj.aq.thg = "edit";
            obj.aq.c = true;
            obj.aq.l = true;
            formatState = obj.at;
            {
                var withBlock1 = formatState;
                // The object type written here is "Spin", from GetObjectType.
                withBlock1.au = GetObjectType();
                withBlock1.bf = true;
                withBlock1.av = new FillLineFormat();
                withBlock1.bt = 0;
                withBlock1.bu = 0;
                withBlock1.bv = 30000;
                withBlock1.bs = 1;
                withBlock1.br = 10;
                withBlock1.bq = 26;
            }

            return obj;
        }

        protected override string GetFontName()
        {
            // Japanese and Simplified Chinese locales get their own UI fonts; every other locale
            // gets the default font.
            switch (Locale.cl)
            {
                case LocaleSettings.LanguageCodeId.ja_JP:
                    {
                        return "Meiryo UI";
                    }

                case LocaleSettings.LanguageCodeId.zh_CN:
                    {
                        return "Microsoft YaHei UI";
                    }

                default:
                    {
                        return "Segoe UI";
                    }
            }
        }

        public override string GetDefaultName()
        {
            return "Spinner";
        }

        protected override string GetLocalizedName()
        {
            switch (Locale.cl)
            {
                case LocaleSettings.LanguageCodeId.ja_JP:
                    {
                        return "スピン";
                    }

                case LocaleSettings.LanguageCodeId.zh_CN:
                    {
                        return "微调框";
                    }

                default:
                    {
                        // Locales without a translation fall back to the default name "Spinner".
                        return GetDefaultName();
                    }
            }
        }

        protected override string GetObjectType()
        {
            return "Spin";
        }

        /// <summary>
        /// Unlike GetLocalizedName, the display name ignores the locale.
        /// </summary>
        public override string GetDisplayName()
        {
            return "Spinner";
        }
    }
}
