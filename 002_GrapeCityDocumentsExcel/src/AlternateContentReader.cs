/*
 * Reads a worksheet's form-control markup from JSON and stores the result on worksheet.Extents.cb.
 * ReadElements advances the reader, lets ControlMarkupReader parse the choices into an
 * AlternateContentElement tree, and passes that tree to BuildControls. BuildControls walks the
 * nested AlternateContent, Choice, controls, AlternateContent, Choice, control levels and turns
 * each control into a SheetControl through ReadControl, ReadControlProperties, ReadAnchor and
 * ReadMarker. ReadControlProperties, ReadAnchor and ReadInt look only at the first child of the
 * list they are given. Each control is wrapped as requiring x14, and the whole list is wrapped
 * again with x14 at two outer levels.
 */
using GrapeCity.Documents.Excel.AutoIo;
using GrapeCity.Documents.Excel.Drawing;
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal class AlternateContentReader : JsonConverterBase
    {
        private readonly Worksheet2 worksheet;

        /// <summary>
        /// The name stored in base.b is reused by ReadElements as the element name, which is what
        /// lets BuildControls pass its "AlternateContent" name check.
        /// </summary>
        public AlternateContentReader(Worksheet2 worksheet)
        {
            this.worksheet = worksheet;
            base.b = "AlternateContent";
            base.c = 2;
        }

        public override void ReadElements(JsonReader2 reader)
        {
            reader.nj = false;

            var specificReader = new AlternateContentElement();
            specificReader.Name = base.b;
            var context = new ChartReadContext();
            // The reader must advance before the value can be read; if aab() returns false the
            // input is treated as malformed and a FormatException ends the read.
            if (!reader.aab())
            {
                throw new FormatException("Error reading from JsonReader.");
            }

            // A JSON null here leaves Choices at the element's default instead of calling the
            // markup reader.
            if (reader.aaj() != JsonToken2.Null)
            {
                specificReader.Choices = ControlMarkupReader.ReadChoices(reader, context);
            }

            // Only the inner SheetControlList is stored; the outer x14 wrapper that BuildControls
            // returns is not kept.
            worksheet.Extents.cb = BuildControls(specificReader).Choice;

        }



        private AlternateContent<SheetControlList> BuildControls(AlternateContentElement _this)
        {
            // A null element also yields null, because null?.Name is null and so differs from the
            // literal.
            if (_this?.Name != "AlternateContent")
            {
                return null;
            }

            var list = new List<AlternateContent<SheetControl>>();
            foreach (var choice in _this.Choices)
            {
                // The !(x?.Name != "...") form is true only when the element is non-null and its
                // name matches exactly, so null entries and other names are skipped silently at
                // every level.
                if (!(choice?.Name != "Choice"))
                {
                    foreach (var controls in choice.Controls)
                    {
                        if (!(controls?.Name != "controls"))
                        {
                            foreach (var alternateContent in controls.AlternateContents)
                            {
                                if (!(alternateContent?.Name != "AlternateContent"))
                                {
                                    foreach (var innerChoice in alternateContent.Choices)
                                    {
                                        if (!(innerChoice?.Name != "Choice"))
                                        {
                                            foreach (var control in innerChoice.Controls)
                                            {
                                                if (!(control?.Name != "control"))
                                                {
                                                    // Each control found two AlternateContent levels
                                                    // down becomes one list entry, in document order,
                                                    // with ReadControl building its content.
                                                    list.Add(new AlternateContent<SheetControl>
                                                    {
                                                        Choice = ReadControl(control),
                                                        Requires = "x14"
                                                    });
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The flat list goes into a SheetControlsElement, whose second argument is passed as
            // null, then into an x14 AlternateContent, then into the SheetControlList.
            var eta = new SheetControlList
            {
                Content = new AlternateContent<SheetControlsElement>("x14", new SheetControlsElement(list, null), null)
            };

            return new AlternateContent<SheetControlList>
            {
                Requires = "x14",
                Choice = eta
            };

        }

        private SheetControl ReadControl(ControlElement _this)
        {
            if (_this == null)
            {
                return default;
            }

            // A missing shape id becomes -1 through the ?? fallback, so a control with no ShapeId
            // is stored with f = -1.
            return new()
            {
                f = _this.ShapeId.Value() ?? -1,
                h = _this.ControlName,
                ShapeFound = false,           // element not appear in worksheet controls
                Properties = ReadControlProperties(_this.Properties),
                RelationshipId = _this.RelationshipId
            };
        }

        private SheetControlProperties ReadControlProperties(IReadOnlyList<ControlPropertiesElement> _this)
        {
            if (_this == null || _this.Count == 0)
            {
                return default;
            }

            // Only the first properties element is read; further ones are ignored, and a first one
            // with another name makes the whole result default.
            var properties = _this[0];
            if (properties?.Name != "controlPr")
            {
                return default;
            }

            // Each flag is read with BoolAttribute.ParseNumber, with null passed as the fallback
            // argument.
            return new SheetControlProperties
            {
                Locked = BoolAttribute.ParseNumber(properties.Locked, null),
                DefaultSize = BoolAttribute.ParseNumber(properties.DefaultSize, null),
                Anchor = ReadAnchor(properties.Children),
                Disabled = BoolAttribute.ParseNumber(properties.Disabled, null),
                RecalcAlways = BoolAttribute.ParseNumber(properties.RecalcAlways, null),
                Print = BoolAttribute.ParseNumber(properties.Print, null)
            };
        }

        private ControlAnchor ReadAnchor(IReadOnlyList<MarkupChild> _this)
        {
            if (_this == null || _this.Count == 0)
            {
                return default;
            }

            // As in ReadControlProperties, only the first child counts, and it must be an anchor
            // element.
            var element = _this[0].Element;
            if (element?.Name != "anchor")
            {
                return default;
            }

            var anchor = new ControlAnchor
            {
                e = BoolAttribute.ParseNumber(element.MoveWithCells, null),
                f = BoolAttribute.ParseNumber(element.SizeWithCells, null)
            };

            // Markers named from fill g and markers named to fill h; other names are ignored, and
            // if a name repeats, the later marker wins.
            foreach (var child in element.Markers)
            {
                if (child.Name == "from")
                {
                    anchor.g = ReadMarker(child.Children);
                }
                else if (child.Name == "to")
                {
                    anchor.h = ReadMarker(child.Children);
                }
            }

            return anchor;
        }

        private Drawing.OOModels.AnchorMarker ReadMarker(IReadOnlyList<ControlPropertiesElement> _this)
        {
            if (_this == null)
            {
                return default;
            }

            // A marker child that is left out keeps 0.
            var marker = new Drawing.OOModels.AnchorMarker();
            foreach (var item in _this)
            {
                var name = item.Name;
                switch (name)
                {
                    case "col":
                        // A child that is present but yields no number also ends as 0 through the
                        // ?? fallback.
                        marker.ColumnIndex = ReadInt(item.Children) ?? 0;
                        break;

                    case "colOff":
                        marker.ColumnOffsetEmu = ReadInt(item.Children) ?? 0;
                        break;

                    case "row":
                        marker.RowIndex = ReadInt(item.Children) ?? 0;
                        break;

                    case "rowOff":
                        marker.RowOffsetEmu = ReadInt(item.Children) ?? 0;
                        break;
                }
            }

            return marker;
        }

        private int? ReadInt(IReadOnlyList<MarkupChild> _this)
        {
            if (_this == null || _this.Count == 0)
            {
                return default;
            }

            // Only the first child's number is used; children [5, 9] give 5, and an empty or null
            // list gives null.
            return _this[0]?.Number();
        }
    }
}
