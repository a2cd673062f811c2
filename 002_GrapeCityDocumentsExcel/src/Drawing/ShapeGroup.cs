/*
 * Models a group drawing shape and its nested children, loading them from and saving them to an
 * OOModels group container. Loading runs LoadFromModel, then OnFormulaLoaded, which stores the
 * container in groupModel before reading this group's non-visual properties, transform, fill, alt
 * text and effects, and only then builds the children. LoadChildModels sets each child's
 * parentGroup before loading it, so a nested group's ApplyTransform can scale against its parent's
 * size and stored child offset and extent. Saving mirrors this through BuildModel, SaveFormula and
 * SaveChildModels, reusing groupModel's objects in place when dataOnly and copies otherwise. Sheet
 * operations such as recalculation, shifts and range adjustments run on the group first and then
 * on each direct child. GroupItemCollection holds the children and offers counts and indexes over
 * leaf shapes only, skipping the groups themselves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using GrapeCity.Documents.Excel.Drawing.OOModels;
using GrapeCity.Documents.Excel.Resources;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// Represents a shape group.
    /// </summary>
    internal class ShapeGroup : DrawingShape
    {
        /// <summary>
        /// Holds only the direct children; a nested group keeps its own collection. It is created
        /// on first use by GroupItems.
        /// </summary>
        private GroupItemCollection groupItems;
        /// <summary>
        /// Set by OnFormulaLoaded and reused by SaveFormula and the Create* helpers, so parts of
        /// the loaded model that are not rebuilt survive a save. It is null for a group made in
        /// code, in which case fresh model objects are created.
        /// </summary>
        private GroupContainer groupModel;

        /// <inheritdoc/>
        public override GroupItemCollection GroupItems
        {
            get
            {
                // Because of this lazy creation, GroupItems never returns null, even for a group
                // that was never loaded.
                if (this.groupItems == null)
                {
                    this.groupItems = new GroupItemCollection();
                }
                return groupItems;
            }
        }

        /// <inheritdoc/>
        public override ShapeCategory ObjectKind
        {
            get
            {
                return ShapeCategory.GroupShape;
            }
        }

        /// <inheritdoc/>
        public override ShapeType Type
        {
            get
            {
                return ShapeType.Group;
            }
        }

        #region Picture
        /// <inheritdoc/>
        public override IPictureFormatCore PictureFormat
        {
            get
            {
                // The picture format is the fill object's ag member, so Fill must be an
                // ExtendedFillFormat for this cast to succeed.
                return ((ExtendedFillFormat)this.Fill).ag;
            }
        }
        #endregion Picture

        /// <summary>
        /// Returns the same object as GroupModel. A child's ApplyTransform reads its parent's
        /// stored child offset and extent through this property, so it is null until
        /// OnFormulaLoaded has run on the parent.
        /// </summary>
        public GroupContainer IsTextBoxShape
        {
            get { return groupModel; }
        }

        /// <summary>The group's loaded model (its grpSp: b.b its properties, whose xfrm's chOff/chExt place the grouped shapes), as the grouped shapes read it.</summary>
        internal GroupContainer GroupModel
        {
            get { return groupModel; }
        }

        /// <summary>
        /// Gets the total count of all child shapes in a group.
        /// </summary>
        public int IsPictureShape
        {
            get
            {
                // Adds one for each direct child, adds a nested group's own IsPictureShape on top
                // of that child's one, and finally adds one for this group. For example, a group
                // with two plain children gives 3.
                int i = 0;
                foreach (DrawingShape item in GroupItems.Items)
                {
                    if (item is ShapeGroup)
                    {
                        i += (item as ShapeGroup).IsPictureShape;
                    }
                    i++;
                }

                i++; //count group shape itself.

                return i;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ShapeGroup" /> class.
        /// </summary>
        /// <param name="worksheet">The <see cref="IDrawingHost" />  object that represents the worksheet containing the specified shape.</param>
        public ShapeGroup(IDrawingHost worksheet) : base(worksheet)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ShapeGroup" /> class.
        /// </summary>
        /// <param name="worksheet">The <see cref="IDrawingHost" />  object that represents the worksheet containing the specified shape.</param>
        public ShapeGroup(IDrawingHost worksheet, string name, double left, double top, double width, double height) : base(worksheet, name, left, top, width, height)
        {
            // Only negative sizes are rejected. A zero width or height is accepted.
            if (width < 0 || height < 0)
            {
                throw new System.InvalidOperationException(ResourceStrings.ExceptionShapeSize);
            }
        }

        public override void LoadFromModel(OOModels.DrawingAnchor shape, RenderContext wb)
        {
            // The base call loads the anchor first. The group body in shape.b is read afterwards
            // by OnFormulaLoaded.
            base.LoadFromModel(shape, wb);
            this.OnFormulaLoaded(shape.b, wb);
        }

        public override OOModels.DrawingAnchor BuildModel(RenderContext wb, bool dataOnly = true)
        {
            OOModels.DrawingAnchor shape = base.BuildModel(wb, dataOnly);
            // The anchor's b is replaced with the freshly built group container, including all
            // children.
            shape.b = this.SaveFormula(wb, dataOnly) as GroupContainer;
            return shape;
        }

        #region import
        /// <summary>
        /// Saves the children in GroupItems order, so the saved child order matches the collection
        /// order.
        /// </summary>
        private List<GroupNode> SaveChildModels(GroupItemCollection fgroupItems, RenderContext wb, bool dataOnly = true)
        {
            var list = new List<GroupNode>();
            var duplicating = this.IsDuplicating;
            foreach (DrawingShape fitem in (IEnumerable<DrawingShape>)fgroupItems)
            {
                // Each child briefly takes this group's IsRoundTripped and IsDuplicating values
                // while it saves. The finally block restores the child's own flags even if
                // SaveFormula throws.
                var savedRoundTripped = fitem.IsRoundTripped;
                var savedDuplicating = fitem.IsDuplicating;
                try
                {
                    fitem.IsRoundTripped = IsRoundTripped;
                    fitem.IsDuplicating = duplicating;
                    list.Add(fitem.SaveFormula(wb, dataOnly));
                }
                finally
                {
                    fitem.IsRoundTripped = savedRoundTripped;
                    fitem.IsDuplicating = savedDuplicating;
                }
            }

            return list;
        }

        /// <summary>
        /// The type of each model node decides which shape class is created. Nodes of any unlisted
        /// type are skipped.
        /// </summary>
        private void LoadChildModels(List<GroupNode> formatShapes, RenderContext wb)
        {
            foreach (var fshape in formatShapes)
            {
                DrawingShape item = null;
                if (fshape is ShapeBody)
                {
                    var sp = fshape as ShapeBody;
                    // While duplicating, a node whose x flag is set becomes a DrawingNode carrying
                    // sp.y instead of a live control. RefreshChildren later swaps such nodes for
                    // pasted shapes.
                    if (this.IsDuplicating && sp.x) // preserved shape
                    {
                        item = new DrawingNode(this.OwnerSheet)
                        {
                            DrawingGroup = sp.y
                        };
                    }
                    else
                    {
                        // First tries to find an existing view, then to create one, and falls back
                        // to GenericShape, so item is never null on this path.
                        item = ShapeFactory.b.FindControlViewByShape(Sheet, sp) ?? ShapeFactory.b.CreateControlView(Sheet, sp, null) ?? new GenericShape((IDrawingAnchor)Sheet);
                    }
                }
                else if (fshape is GroupContainer)
                {
                    item = new ShapeGroup(Sheet);
                    // The nested group inherits the duplicating flag so that its own children
                    // follow the same preserved-shape rule.
                    item.IsDuplicating = this.IsDuplicating;
                }
                else if (fshape is GraphicFrame && HasGraphicData(fshape as GraphicFrame))
                {
                    // Only reached when HasGraphicData is true. A GraphicFrame without graphic
                    // data that matches none of the later branches falls to the final else and is
                    // skipped.
                    item = new ChartShape((IDrawingAnchor)Sheet);
                }
                else if (fshape is ConnectorData)
                {
                    item = new ConnectorShape((IDrawingAnchor)Sheet);
                }
                else if (fshape is Picture2)
                {
                    item = PictureShape.Create(Sheet);
                }
                else if (fshape is AlternateContent)
                {
                    AlternateContent fgraphicFrame = fshape as AlternateContent;
                    // If any link of the a.f.c.b chain is null, the node becomes a GenericShape
                    // instead.
                    if (fgraphicFrame != null && fgraphicFrame.a != null && fgraphicFrame.a.f != null 
                        && fgraphicFrame.a.f.c != null && fgraphicFrame.a.f.c.b != null)
                    {
                        if (fgraphicFrame.a.f.c.b.i != null)
                        {
                            var relId = fgraphicFrame.a.f.c.b.i.b;
                            if (!string.IsNullOrEmpty(relId))
                            {
                                // The relationship id is resolved through the workbook's auq. A
                                // null result leaves item unchanged.
                                var chartsheet = this.AnchorSheet.Workbook.auq(relId);
                                if (chartsheet != null)
                                {
                                    item = new SlicerShape(this.AnchorSheet, chartsheet, 0, 0, 0, 0);
                                }
                            }

                        }
                        // When both references resolve, the timeline from j replaces the slicer
                        // from i. When neither resolves, item stays null and nothing is
                        // added.
                        if (fgraphicFrame.a.f.c.b.j != null)
                        {
                            var relId = fgraphicFrame.a.f.c.b.j.b;
                            if (!string.IsNullOrEmpty(relId))
                            {
                                // Resolved through aur. When this also succeeds, it replaces any
                                // item set from i above.
                                var worksheet = this.AnchorSheet.Workbook.aur(relId);
                                if (worksheet != null)
                                {
                                    item = new TableSlicerShape(this.AnchorSheet, worksheet, 0, 0, 0, 0);
                                }
                            }
                        }
                    }
                    else
                    {
                        item = new GenericShape(this.AnchorSheet);
                    }
                }
                else
                {
                    // Node kinds not matched above are skipped without an error.
                    continue;
                }

                if (item != null)
                {
                    // A GenericShape receives the raw node first, before the common
                    // OnFormulaLoaded call below.
                    if (item is GenericShape)
                    {
                        ((GenericShape)item).LoadFormulaFromModel(fshape);
                    }

                    // Set before OnFormulaLoaded so that the child's load can see its parent
                    // group. A nested ShapeGroup's ApplyTransform scales its position and size
                    // against parentGroup.
                    item.parentGroup = this;
                    // Assign the properties and children and add it to parent shapes

                    item.OnFormulaLoaded(fshape, wb); // apply child effects
                    // Besides appending the child, Add points the child's fill, line, 3-D and
                    // picture format parents at this group's formats.
                    this.GroupItems.Add(item, this);
                }
            }
        }

        /// <summary>
        /// Builds the group's shape properties for saving from the current transform, fill, effects
        /// and 3-D format, starting from the loaded object when one exists.
        /// </summary>
        private GroupShapeProperties2 CreateGroupShapeProperties(RenderContext wb, bool dataOnly = true)
        {
            GroupShapeProperties2 fnvSpPr = null;
            if (this.groupModel != null && this.groupModel.b != null)
            {
                // When dataOnly is true the loaded object is edited in place. Otherwise the result
                // of its a() call is edited, so groupModel stays unchanged.
                fnvSpPr = dataOnly ? this.groupModel.b : this.groupModel.b.a();
            }
            else
            {
                fnvSpPr = new GroupShapeProperties2();
            }
            // transform
            fnvSpPr.n = CreateTransform(dataOnly);

            // All six fill slots are cleared first, so at most one is set below from the current
            // FillFormat. The r and t slots are read on load but not written here, so they stay
            // null.
            fnvSpPr.p = null;
            fnvSpPr.s = null;
            fnvSpPr.q = null;
            fnvSpPr.r = null;
            fnvSpPr.t = null;
            fnvSpPr.o = null;
            if (this.FillFormat != null)
            {
                ShapeFillBase fgroupFill = this.FillFormat.ToModel(wb, dataOnly);
                // The ToModel result type picks the slot: a ColorReference goes to p, a
                // GradientFillModel to s and a GradientFillProperties to q.
                if (fgroupFill is ColorReference)
                {
                    fnvSpPr.p = fgroupFill as ColorReference;
                }
                else if (fgroupFill is GradientFillModel)
                {
                    fnvSpPr.s = fgroupFill as GradientFillModel;
                }
                else if (fgroupFill is GradientFillProperties)
                {
                    fnvSpPr.q = fgroupFill as GradientFillProperties;
                }
                else if (!(fgroupFill is BlipFill))
                {
                    // A BlipFill leaves every slot null. Any other unmatched type stores a new
                    // AxisLineFormat in o, which LoadGroupShapeProperties reads back as a fill of
                    // type None.
                    if (fgroupFill is AxisLineFormat)
                    {
                        fnvSpPr.o = fgroupFill as AxisLineFormat;
                    }
                    else
                    {
                        fnvSpPr.o = new AxisLineFormat();
                    }
                }
            }

            // Effects are always written. The 3-D format's e is copied into w only when
            // ThreeDFormat is Visible, and LoadAltText reads w back on load.
            fnvSpPr.u = SaveEffects(wb, dataOnly);
            if (this.ThreeDFormat.Visible)
            {
                ShapeAltText shapeProp = this.ThreeDFormat.ToModel(wb, dataOnly);
                fnvSpPr.w = shapeProp.e;
            }
            return fnvSpPr;
        }

        /// <summary>
        /// The transform is applied first, so the position and size are known before the fill, alt
        /// text and effects are loaded.
        /// </summary>
        private void LoadGroupShapeProperties(GroupShapeProperties2 fgroup, RenderContext wb)
        {
            ApplyTransform(fgroup.n); // transform
            // The fill's parent is linked to the style reference's fill before any LoadFromModel
            // call below.
            this.FillFormat.Parent = this.styleReference.FillFormat;
            // Only the first non-null slot is loaded, in the order p, t, s, q, r. When only o is
            // set, the fill type becomes None.
            if (fgroup.p != null)
            {
                FillFormat.LoadFromModel(fgroup.p, wb);
            }
            else if (fgroup.t != null)
            {
                FillFormat.LoadFromModel(fgroup.t, wb);
            }
            else if (fgroup.s != null)
            {
                FillFormat.LoadFromModel(fgroup.s, wb);
            }
            else if (fgroup.q != null)
            {
                FillFormat.LoadFromModel(fgroup.q, wb);
            }
            else if (fgroup.r != null)
            {
                FillFormat.LoadFromModel(fgroup.r, wb);
            }
            else if (fgroup.o != null)
            {
                FillFormat.Color.ColorType = SolidColorType.None;
            }

            if (fgroup.n != null)
            {
                // Sets Rotation again from the stored angle after ApplyTransform has set
                // RotationAngle. The angle is stored in units of 1/60000 of a degree, so 5400000
                // gives 90.
                base.Rotation = fgroup.n.l / 60000d;
            }

            LoadAltText(fgroup, wb); // Shape property

            LoadEffects(fgroup.u, wb);
        }

        /// <summary>
        /// Each of the three non-visual parts is taken from the loaded model (in place or through
        /// a()) when present and created new otherwise.
        /// </summary>
        private NonVisualGroupProps CreateNonVisualGroupProperties(bool dataOnly = true)
        {
            NonVisualGroupProps fgroup = null;
            if (this.groupModel != null && this.groupModel.a != null)
            {
                fgroup = dataOnly ? this.groupModel.a : this.groupModel.a.a();
            }
            else
            {
                fgroup = new NonVisualGroupProps();
            }

            BodyModel fgroupProp = null;
            if (this.groupModel != null && this.groupModel.a != null && this.groupModel.a.c != null)
            {
                fgroupProp = dataOnly ? this.groupModel.a.c : this.groupModel.a.c.a();
            }
            else
            {
                fgroupProp = new BodyModel();
            }
            // The c part is passed through SaveNonVisualProperties, and that result is stored.
            fgroup.c = this.SaveNonVisualProperties(fgroupProp);

            // Non-visual Group Shape Properties
            if (this.groupModel != null && this.groupModel.a != null && this.groupModel.a.d != null)
            {
                fgroup.d = dataOnly ? this.groupModel.a.d : this.groupModel.a.d.a();
            }
            else
            {
                fgroup.d = new GroupShapeProperties();
            }
            return fgroup;
        }

        private void LoadNonVisualGroupProperties(NonVisualGroupProps nvGpSpPr)
        {
            this.LoadNonVisualProperties(nvGpSpPr.c); // base Non visual properties
            // ExtensionData is only filled when it is still unset and the whole d.c chain is
            // present.
            if (this.ExtensionData == null && nvGpSpPr.d != null && nvGpSpPr.d.c != null)
            {
                this.ExtensionData = nvGpSpPr.d.c.n ? 0 : true;
            }
        }

        /// <summary>
        /// A null transform leaves position, size, rotation and flips unchanged.
        /// </summary>
        private void ApplyTransform(GroupTransform2D fgoupTransform)
        {
            if (fgoupTransform == null)
            {
                return;
            }

            // Group shape and sub shapes properties should be set in this order
            this.RotationAngle = fgoupTransform.l / 60000d;
            // Flips are copied directly from m and n.
            this.FlipHorizontalFlag = fgoupTransform.m;
            this.FlipVerticalFlag = fgoupTransform.n;

            // A top-level group keeps the position and size loaded from its anchor. Only nested
            // groups are mapped from their parent's child coordinate space.
            if (base.ParentGroup == null)
            {
                return;
            }

            // The scale is the parent's size in EMU divided by the parent's stored child extent.
            // For example, a parent width of 1,000,000 EMU over a k.c of 2,000,000 gives a ScaleX
            // of 0.5.
            this.ScaleX = (double)FormulaDecoder.PointsToEmu(this.parentGroup.Width) / (double)this.parentGroup.IsTextBoxShape.b.n.k.c;
            this.ScaleY = (double)FormulaDecoder.PointsToEmu(this.parentGroup.Height) / (double)this.parentGroup.IsTextBoxShape.b.n.k.d;

            // Whether the rotation counts as sideways, as decided by IsSidewaysRotation, picks how
            // the stored box is read.
            if (!this.IsSidewaysRotation(base.Rotation))
            {
                if (fgoupTransform.h != null)
                {
                    // The offset is made relative to the parent's child offset j, then scaled and
                    // added to the parent's Left. For example, h.c of 600,000 with j.c of 200,000
                    // and a ScaleX of 0.5 gives 200,000 EMU, converted to points and added to the
                    // parent's Left.
                    Left = FormulaDecoder.EmuToPoints((Int64)((fgoupTransform.h.c - parentGroup.IsTextBoxShape.b.n.j.c) * ScaleX)) + (parentGroup).Left;
                    Top = FormulaDecoder.EmuToPoints((Int64)((fgoupTransform.h.d - parentGroup.IsTextBoxShape.b.n.j.d) * ScaleY)) + (parentGroup).Top;
                }

                if (fgoupTransform.i != null)
                {
                    // The extent is scaled by the same axis factors as the offset.
                    Width = FormulaDecoder.EmuToPoints((Int64)(fgoupTransform.i.c * ScaleX));
                    Height = FormulaDecoder.EmuToPoints((Int64)(fgoupTransform.i.d * ScaleY));
                }
            }
            else
            {
                // Width height are swapped, should use i instead of h
                Width = FormulaDecoder.EmuToPoints((Int64)(fgoupTransform.i.c * ScaleY));
                // The height uses ScaleX and the width uses ScaleY, the opposite of the unrotated
                // branch.
                Height = FormulaDecoder.EmuToPoints((Int64)(fgoupTransform.i.d * ScaleX));
                // The centre is computed from the offset, shifted by half the difference between
                // the stored height and width, then scaled and placed relative to the parent.
                Double centerX = FormulaDecoder.EmuToPoints(System.Convert.ToInt64((fgoupTransform.h.c - (fgoupTransform.i.d - fgoupTransform.i.c) / 2d - parentGroup.IsTextBoxShape.b.n.j.c) * ScaleX)) + (parentGroup).Left;
                Double centerY = FormulaDecoder.EmuToPoints(System.Convert.ToInt64((fgoupTransform.h.d + (fgoupTransform.i.d - fgoupTransform.i.c) / 2d - parentGroup.IsTextBoxShape.b.n.j.d) * ScaleY)) + (parentGroup).Top;
                // The box is moved from the centre by half the difference of the final sizes. For
                // example, with Width 40 and Height 100 the result is Left = centerX + 30 and Top
                // = centerY - 30.
                Left = centerX + (Height - Width) / 2d;
                Top = centerY - (Height - Width) / 2d;
            }
        }

        /// <summary>
        /// Builds the group transform from the current rotation, position and size, starting from
        /// the loaded transform when one exists.
        /// </summary>
        private GroupTransform2D CreateTransform(bool dataOnly = true)
        {
            GroupTransform2D fgraphicGrameProp = null;
            if (this.groupModel != null && this.groupModel.b != null && this.groupModel.b.n != null)
            {
                fgraphicGrameProp = dataOnly? this.groupModel.b.n : this.groupModel.b.n.Clone();
            }
            else
            {
                fgraphicGrameProp = new GroupTransform2D();
            }

            // Converts degrees back to 1/60000 units, so 90 gives 5400000. The int cast drops any
            // fraction.
            fgraphicGrameProp.l = (int)(Rotation * 60000d);
            fgraphicGrameProp.h = CreateOffsetModel(Left, Top);
            fgraphicGrameProp.i = CreateExtentModel(Width, Height);
            // The child offset and extent are the same objects as the group's own offset and
            // extent. On reload, ApplyTransform therefore divides the group's size by its own
            // saved extent, and children saved in sheet coordinates map back to where they were.
            fgraphicGrameProp.j = fgraphicGrameProp.h; //child offset
            fgraphicGrameProp.k = fgraphicGrameProp.i;
            return fgraphicGrameProp;
        }

        internal override void OnFormulaLoaded(GroupNode shape, RenderContext wb)
        {
            // A null node leaves the group as it is.
            if (shape == null)
            {
                return;
            }

            // Stored before anything else, because the children loaded below read this group's
            // model through IsTextBoxShape in their ApplyTransform.
            this.groupModel = shape as GroupContainer;

            // Shape properties
            var alternateContent = this.groupModel;
            LoadNonVisualGroupProperties(alternateContent.a);
            this.LoadGroupShapeProperties(alternateContent.b, wb);
            // Children are loaded last, after this group's transform, so they scale against the
            // group's final size and position.
            this.LoadChildModels(alternateContent.c, wb);
        }

        internal override GroupNode SaveFormula(RenderContext wb, bool dataOnly = true)
        {
            GroupContainer fgroupShape = null;
            if (this.groupModel != null)
            {
                // When dataOnly is true the loaded container itself is reused. Otherwise a clone
                // is used, so a save for copying leaves groupModel unchanged.
                fgroupShape = dataOnly ? this.groupModel : this.groupModel.Clone();
            }
            else
            {
                fgroupShape = new GroupContainer();
            }

            fgroupShape.a = this.CreateNonVisualGroupProperties(dataOnly);

            // Sub shape 
            fgroupShape.b = this.CreateGroupShapeProperties(wb, dataOnly);
            // The children saved from GroupItems replace any child list that was loaded earlier.
            fgroupShape.c = this.SaveChildModels(this.GroupItems, wb, dataOnly);
            return fgroupShape;
        }
        #endregion

        /// <summary>
        /// Alt text is read from w when present. Otherwise each AltTextExtension in x.b is scanned,
        /// and the last one found wins.
        /// </summary>
        private void LoadAltText(GroupShapeProperties2 fcNvPr, RenderContext wb)
        {
            ShapeAltText shapeProp = new ShapeAltText();
            if (fcNvPr.w != null)
            {
                shapeProp.e = fcNvPr.w;
            }
            else if (fcNvPr.x != null && fcNvPr.x.b.Count != 0)
            {
                foreach (BlipFillItem ffexshapeItem in fcNvPr.x.b)
                {
                    if (ffexshapeItem is AltTextExtension)
                    {
                        shapeProp.e = (ffexshapeItem as AltTextExtension).a;
                    }
                }

                if (shapeProp.e != null)
                {
                    // Make sure alt text can be delcared in export process
                    this.ThreeDFormat.IsWritten = false;
                    // The 3-D format is marked dirty for Visible, and CreateGroupShapeProperties
                    // writes w only when Visible is true.
                    this.ThreeDFormat.Dirty(ShapeState.Visible);
                }
            }
            // Alt text and Decorative
            this.ThreeDFormat.LoadFromModel(shapeProp, wb);
        }

        private static bool HasGraphicData(GraphicFrame prstGeom)
        {
            // True only when c, c.b and c.b.f are all non-null.
            return prstGeom.c != null && prstGeom.c.b != null && prstGeom.c.b.f != null;
        }
        /// <exclude lever="developer" />
        internal override DrawingShape CreateCopy(IDrawingHost worksheet, bool createLocalStyles = false, int rowShift = 0, int columnShift = 0)
        {
            // Returns an empty group on the target host and ignores the other arguments, so the
            // children are not copied here.
            return new ShapeGroup(worksheet);
        }

        internal override DrawingShape CopyTo(RenderArea destCell, int rowOffset, int columnOffset, IDrawingHost destWorksheet, int shapeOpOptions, bool createLocalStyles = false)
        {
            ShapeGroup group = base.CopyTo(destCell, rowOffset, columnOffset, destWorksheet, shapeOpOptions, createLocalStyles) as ShapeGroup;
            if (group != null)
            {
                // After the base copy, RefreshWorksheet replaces any DrawingNode children with
                // shapes pasted onto the destination sheet.
                group.RefreshWorksheet();
            }

            return group;
        }

        /// <summary>
        /// Duplicates the specified shape.
        /// </summary>
        /// <returns>Returns a new shape created by duplicating the specified object.</returns>
        public override DrawingShape Duplicate()
        {
            // Left and Top are captured before base.Duplicate, so the offset is measured from the
            // original shape.
            double left = Left;
            double top = Top;
            DrawingShape duplicatedShape = base.Duplicate();
            OffsetDuplicate(duplicatedShape, left, top);
            return duplicatedShape;
        }

        private static void OffsetDuplicate(DrawingShape shape, double left, double top)
        {
            if (shape == null)
            {
                return;
            }

            // Places the copy 12 points right of and below the original. For example, with the
            // original at (100, 50) and the copy at (30, 40), the deltas are (82, 22), and the
            // copy lands at (112, 62).
            double deltaX = left + 12 - shape.Left;
            double deltaY = top + 12 - shape.Top;

            MoveShape(shape, deltaX, deltaY);
        }

        private static void MoveShape(DrawingShape shape, double deltaX, double deltaY)
        {
            shape.Left += deltaX;
            shape.Top += deltaY;

            // For a group, every nested child moves by the same delta, so the layout inside the
            // group is kept.
            if (!(shape is ShapeGroup groupShape))
            {
                return;
            }
            foreach (DrawingShape childShape in groupShape.GroupItems)
            {
                MoveShape(childShape, deltaX, deltaY);
            }
        }

        internal void RefreshWorksheet()
        {
            // Does nothing when the group has no owner sheet.
            var wb = OwnerSheet;
            if (wb == null)
            {
                return;
            }
            RefreshChildren(wb);
        }

        private void RefreshChildren(IDrawingHost wb)
        {
            // Iterates over a copy of the list while SetAt replaces items in GroupItems. Indexes
            // still match because items are only replaced, never added or removed.
            var list = new System.Collections.Generic.List<DrawingShape>(GroupItems.Items);
            for (int i = 0; i < list.Count; i++)
            {
                var grp = list[i] as ShapeGroup;

                if (grp != null)
                {
                    // Nested groups are refreshed recursively and are not themselves replaced.
                    grp.RefreshChildren(wb);
                    continue;
                }

                var groupShape = list[i] as DrawingNode;
                if (groupShape != null)
                {
                    // When the factory is null or returns null, the DrawingNode stays in place.
                    var shape = ShapeFactoryRegistry.ControlShapeFactory?.PasteShape((IWorksheet)wb.bp, groupShape, this);
                    if (shape != null)
                    {
                        // SetAt also relinks the new shape's format parents to this group.
                        shape.SetParentGroup(this);
                        GroupItems.SetAt(i, shape, this);
                    }
                }
            }
        }

        /// <summary>
        /// This method is used to update the group's child shapes' left top width height, after the group shape is redefined.
        /// </summary>
        internal override void ApplyModelOffset(OOModels.DrawingAnchor shape, int rowShift, int columnShift)
        {
            // calculate scale factor.
            double originalWidth = Width;
            // The old size and position are captured before the base call applies the new anchor,
            // so each child can be mapped proportionally.
            double originalHeight = Height;

            double originalLeft = Left;
            double originalTop = Top;

            // After this call, Width, Height, Left and Top hold the new anchor values.
            base.ApplyModelOffset(shape, rowShift, columnShift);

            // calculate current scale factor.
            foreach (DrawingShape childShape in GroupItems)
            {
                // Each child keeps its share of the group's size and position. For example, if the
                // group goes from 200 to 100 wide and from Left 100 to 10, a child 50 wide at Left
                // 120 becomes 25 wide at (120 - 100) / 200 * 100 + 10 = 20.
                double scaleX = childShape.Width / originalWidth;
                double scaleY = childShape.Height / originalHeight;

                childShape.Width = scaleX * Width;
                childShape.Height = scaleY * Height;

                // The child's old position is kept because a nested group needs it as its own old
                // origin after its Left and Top have already been changed above.
                double orgLeft = childShape.Left;
                double orgTop = childShape.Top;
                childShape.Left = (childShape.Left - originalLeft) / originalWidth * Width + Left;
                childShape.Top = (childShape.Top - originalTop) / originalHeight * Height + Top;

                if (childShape is ShapeGroup)
                {
                    (childShape as ShapeGroup).ResizeChildrenTo(childShape.Model, rowShift, columnShift, orgLeft, orgTop);
                }
            }
        }

        /// <summary>
        /// Takes the old origin from the caller, which has already moved this group. The old width
        /// and height are read from Width and Height on entry, before the base call.
        /// </summary>
        internal void ResizeChildrenTo(OOModels.DrawingAnchor cNvPr, int rowShift, int columnShift, double originalLeft, double originalTop)
        {
            // calculate scale factor.
            double originalWidth = Width;
            double originalHeight = Height;
            // After this call, Width, Height, Left and Top hold the values from cNvPr's anchor,
            // and the children are mapped into them below.
            base.ApplyModelOffset(cNvPr, rowShift, columnShift);

            // calculate current scale factor.
            foreach (DrawingShape childShape in GroupItems)
            {
                double scaleX = childShape.Width / originalWidth;
                double scaleY = childShape.Height / originalHeight;

                childShape.Width = scaleX * Width;
                childShape.Height = scaleY * Height;

                double orgLeft = childShape.Left;
                double orgTop = childShape.Top;
                childShape.Left = (childShape.Left - originalLeft) / originalWidth * Width + Left;
                childShape.Top = (childShape.Top - originalTop) / originalHeight * Height + Top;

                if (childShape is ShapeGroup)
                {
                    (childShape as ShapeGroup).ResizeChildrenTo(childShape.Model, rowShift, columnShift, orgLeft, orgTop);
                }
            }
        }

        internal override void RecalculateAll()
        {
            // The group recalculates first, then each direct child. Nested groups recurse through
            // this same override.
            base.RecalculateAll();
            foreach (DrawingShape shape in GroupItems)
            {
                shape.RecalculateAll();
            }
        }

        internal override void RecalculatePositionFromAnchors()
        {
            // Same pattern as RecalculateAll: the group first, then each child.
            base.RecalculatePositionFromAnchors();
            foreach (DrawingShape shape in GroupItems)
            {
                shape.RecalculatePositionFromAnchors();
            }
        }

        internal override void RecalculateSizeFromAnchors()
        {
            base.RecalculateSizeFromAnchors();
            foreach (DrawingShape shape in GroupItems)
            {
                shape.RecalculateSizeFromAnchors();
            }
        }

        internal override void RecalculateBottomRight()
        {
            // Same pattern: the group first, then each child.
            base.RecalculateBottomRight();
            foreach (DrawingShape shape in GroupItems)
            {
                shape.RecalculateBottomRight();
            }
        }

        internal override void ShiftForInsert(RenderArea cell, bool adjustSizes, Placement undonePlacement)
        {
            // The row and column insert is applied to the group and then to every child with the
            // same arguments.
            base.ShiftForInsert(cell, adjustSizes, undonePlacement);
            foreach (DrawingShape shape in GroupItems)
            {
                shape.ShiftForInsert(cell, adjustSizes, undonePlacement);
            }
        }

        internal override void ShiftForDelete(RenderArea cell, bool adjustSizes, Placement undonePlacement)
        {
            // The row and column delete is applied to the group and then to every child with the
            // same arguments.
            base.ShiftForDelete(cell, adjustSizes, undonePlacement);
            foreach (DrawingShape shape in GroupItems)
            {
                shape.ShiftForDelete(cell, adjustSizes, undonePlacement);
            }
        }

        internal override void AdjustForInsertedRanges(List<RenderArea> cells, Placement undonePlacement)
        {
            // Each inserted range is applied to the group and then to each child.
            base.AdjustForInsertedRanges(cells, undonePlacement);
            foreach (DrawingShape shape in GroupItems)
            {
                shape.AdjustForInsertedRanges(cells, undonePlacement);
            }
        }

        internal override void AdjustForDeletedRanges(List<RenderArea> cells, Placement undonePlacement)
        {
            // Each deleted range is applied to the group and then to each child.
            base.AdjustForDeletedRanges(cells, undonePlacement);
            foreach (DrawingShape shape in GroupItems)
            {
                shape.AdjustForDeletedRanges(cells, undonePlacement);
            }
        }

        protected override void ThrowIfNameTaken(string propertyName)
        {
            // Throws ArgumentException when the name is not available. The message names a group
            // shape, the requested name and the sheet.
            if (!IsNameAvailable(propertyName))
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, ResourceStrings.ExceptionInvalidArgumentDuplicateName2, "group shape", propertyName, Sheet.Name));
            }
        }

        /// <exclude lever="developer" />
        public override DrawingShape CopyTo(IDrawingHost workBook)
        {
            // Copies by saving this group to a model and loading that model into a new group on
            // the target host.
            ShapeGroup group = new ShapeGroup(workBook);
            var duplicating = this.IsDuplicating;
            try
            {
                // Both groups are marked as duplicating, so LoadChildModels turns preserved shapes
                // into DrawingNodes. BuildModel with dataOnly false works on copies of this
                // group's models, so the new group shares none of them.
                this.IsDuplicating = true;
                group.IsDuplicating = true;
                var shape = this.BuildModel(OwnerSheet.Workbook, false);
                group.LoadFromModel(shape, workBook.Workbook);
            }
            finally
            {
                // Restores this group's original flag and always clears the new group's flag, even
                // if the save or load throws.
                this.IsDuplicating = duplicating;
                group.IsDuplicating = false;
            }

            return group;
        }

        internal override void OnCopied()
        {
            // Does nothing when the sheet has no shapes collection.
            var itemsList = Sheet.Shapes;
            if (itemsList == null)
            {
                return;
            }
            // When a shape with this name is already in the sheet's shapes, the group takes a new
            // group name.
            var internalId = this.NameValue;
            var shape = itemsList.FindShapeByName(internalId);
            if (shape != null)
            {
                // The new name comes from GenerateGroupName on the sheet's shapes.
                this.RenameShape(itemsList.GenerateGroupName());
            }
        }

        /// <summary>
        /// Deletes the shape.
        /// </summary>
        /// <param name="deleteChildren">Whether delete child shapes, if the type of the shape is group shape.</param>
        public override void Delete(bool deleteChildren = true)
        {

            // A group with a Tag is removed from the sheet's Names, but only when the sheet is a
            // Worksheet2.
            if (Tag != null)
            {
                (Sheet as Worksheet2)?.Names.Remove(this);
            }

            if (deleteChildren)
            {
                // Obtains each child shape of the group shape.
                var list1 = new List<DrawingShape>();
                foreach (DrawingShape item in GroupItems)
                {
                    list1.Add(item);
                }

                for (var j = 0; j < list1.Count; j++)
                {
                    var item1 = list1[j];
                    item1.Delete(true);
                }
            }

            // This reads the base class member, not the int property of the same name declared in
            // this class.
            if (base.IsPictureShape)
            {
                // if the shape is a child shape.
                if (base.DrawingGroup != null)
                {
                    // Remove the shape from the group
                    base.DrawingGroup.RemoveSeries(this);
                    // In the child branch, OnDeleted runs only when DrawingGroup is non-null.
                    OnDeleted();
                }
            }
            else
            {
                // if the shape is not a child shape.
                if (PictureFormat != null && PictureFormat.Decorative)
                {
                    // A group whose picture format is Decorative is removed from
                    // BackgroundPictures instead of Shapes.
                    Sheet.BackgroundPictures.RemoveShape(this);
                }
                else
                {
                    Sheet.Shapes.RemoveShape(this);
                }
                OnDeleted();
            }
        }

        internal bool ContainsId(int t)
        {
            // Walks up to the top-most group, then searches that group's whole tree. The cast
            // requires every ancestor to be a ShapeGroup, and the top group's own id is not
            // compared.
            ShapeGroup item = this;

            for (; item.ParentGroup != null; item = (ShapeGroup)item.ParentGroup) { }
            return ContainsIdIn(item, t);
        }

        /// <summary>
        /// Depth-first search that returns true at the first descendant whose ShapeId equals i.
        /// </summary>
        internal static bool ContainsIdIn(ShapeGroup gp, int i)
        {
            foreach (DrawingShape item in gp.GroupItems)
            {
                if (item.ShapeId == i)
                {
                    return true;
                }
                else if (item is ShapeGroup)
                {
                    if (ContainsIdIn(item as ShapeGroup, i))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Ordered list of a group's direct children. Its indexer, Count, FindAt and CountLeaves work
    /// over leaf shapes found depth-first and skip the groups themselves, while RawCount and
    /// enumeration cover direct children only.
    /// </summary>
    internal class GroupItemCollection : ShapeCollectionBase, System.Collections.Generic.IEnumerable<DrawingShape>, IEnumerable
    {
        // Fields
        private System.Collections.Generic.List<DrawingShape> items;

        #region Properties

        /// <exclude lever="developer" />
        internal System.Collections.Generic.List<DrawingShape> Items
        {
            get
            {
                // Created on first use, so Items is never null.
                if (this.items == null)
                {
                    this.items = new System.Collections.Generic.List<DrawingShape>();
                }
                return this.items;
            }
        }
        [IndexerName("b")]
        /// <summary>
        /// Gets the shape at a specified position from a shape group.
        /// </summary>
        public DrawingShape this[int index]
        {
            get
            {
                // Indexes leaf shapes depth-first. For example, with items [A, G(B, C), D], index
                // 0 is A, 1 is B, 2 is C and 3 is D, and an out-of-range index gives null.
                return this.FindAt(this, index, 0);
            }
        }

        [IndexerName("b")]
        /// <summary>
        /// Gets the shape with the specified name from a shape group.
        /// </summary>
        public DrawingShape this[string name]
        {
            get
            {
                // Searches depth-first. A group whose own name matches is returned before its
                // children are searched, and no match gives null.
                return this.FindByName(this, name);
            }
        }

        #endregion Properties

        #region Methods
        /// <summary>
        /// Adds a shape.
        /// </summary>
        /// <param name="child">Child shape.</param>
        /// <param name="parent">Parent shape.</param>
        internal void Add(DrawingShape child, DrawingShape parent)
        {
            // No check is made for duplicates or for the child already belonging to another
            // collection.
            Items.Add(child);
            LinkToParent(child, parent);
        }

        /// <exclude lever="developer" />
        internal void SetAt(int index, DrawingShape shape, DrawingShape parent)
        {
            // An index outside the list throws ArgumentOutOfRangeException from the list indexer.
            Items[index] = shape;
            LinkToParent(shape, parent);
        }

        /// <summary>Takes a shape out of the group's items (the sheet's RemoveShape of a grouped shape).</summary>
        internal bool Remove(DrawingShape child)
        {
            // Removes the first occurrence and returns false when the shape is absent. The child's
            // format parents are not unlinked here.
            return Items.Remove(child);
        }

        private static void LinkToParent(DrawingShape item1, DrawingShape item2)
        {
            // Connectors are returned from immediately, so none of their format parents are
            // linked.
            if (item1 is ConnectorShape)
            {
                return;
            }

            var second = item2;
            // Each child format object's Parent is pointed at the parent's matching format, provided
            // the child has one.
            var formatAutoShapeProp = item1.StyleReference;
            // The style reference's fill and line get the parent's Fill and Line as parents. An
            // as-cast of a different type sets the parent to null.
            if(formatAutoShapeProp.FillFormat != null)
            {
                (formatAutoShapeProp.FillFormat).Parent = second.Fill as ExtendedFillFormat;
            }

            if (formatAutoShapeProp.LineFormat != null)
            {
                (formatAutoShapeProp.LineFormat).Parent = second.Line as LineFormat;
            }

            var threeD = item1.ThreeD as ThreeDFormat;
            if (threeD != null)
            {
                threeD.Parent = second.ThreeD as ThreeDFormat;
            }

            // The child's Fill must be an ExtendedFillFormat, because its ag member is read
            // without a null check.
            var fillPicture = (item1.Fill as ExtendedFillFormat).ag;
            if (fillPicture != null)
            {
                fillPicture.Parent = ((ExtendedFillFormat)second.Fill).ag;
            }

            var pictureFormat = item1.PictureFormat as PictureFormat;
            if (pictureFormat != null)
            {
                pictureFormat.Parent = second.PictureFormat as PictureFormat;
            }
        }

        internal bool RemoveItem(DrawingShape shape)
        {
            // Count is the flattened leaf count, so a collection that holds only empty groups
            // counts as zero here.
            if (Count <= 0)
            {
                return false;
            }

            if (Items.Remove(shape))
            {
                return false;
            }

            foreach (DrawingShape item in shape.GroupItems)
            {
                ((ExtendedFillFormat)item.Fill).Parent = null;
            }

            return true;
        }

        #endregion Methods

        #region Utilities

        /// <summary>
        /// Gets the total count of shapes in a collection (including child shapes in groups).
        /// </summary>
        public int Count
        {
            get
            {
                // Counts leaves only. With [A, G(B, C), D], Count is 4, and the group itself is
                // not counted, unlike ShapeGroup.IsPictureShape.
                return this.CountFlat();
            }
        }

        /// <summary>
        /// Gets the top level shape count
        /// </summary>
        internal int RawCount
        {
            get
            {
                // Counts direct children including groups, which is 3 for the [A, G(B, C), D]
                // example.
                return Items.Count;
            }
        }

        internal DrawingShape FindAt(GroupItemCollection fgroupItems, int shapeIndex, int globalIndex = 0)
        {
            foreach (DrawingShape item in fgroupItems.Items)
            {
                if (item is ShapeGroup)
                {
                    var groupShape = item as ShapeGroup;
                    // The nested call gets globalIndex by value, so on a miss the caller adds the
                    // group's leaf count itself before moving on.
                    var subShape = FindAt(groupShape.GroupItems, shapeIndex, globalIndex);
                    if (subShape != null)
                    {
                        return subShape;
                    }

                    // With [A, G(B, C), D] and index 3, the search leaves G at globalIndex 3 and
                    // matches D.
                    globalIndex = globalIndex + CountLeaves(groupShape.GroupItems);

                    continue;
                }

                if (globalIndex == shapeIndex)
                {
                    return item;
                }
                globalIndex++;
            }
            return null;
        }

        /// <summary>
        /// Recursive leaf count of the given collection. Groups add their children's leaves and
        /// count nothing for themselves.
        /// </summary>
        internal int CountLeaves(GroupItemCollection instance)
        {
            int result = 0;
            foreach (DrawingShape item in instance.Items)
            {
                if (item is ShapeGroup)
                {
                    result += CountLeaves(item.GroupItems);
                }
                else
                {
                    result += 1;
                }
            }
            return result;
        }

        internal DrawingShape FindByName(GroupItemCollection instance, string name)
        {
            foreach (DrawingShape item in instance.Items)
            {
                if (item.Name == name)
                {
                    return item;
                }

                if (item is ShapeGroup)
                {
                    var groupShape = item as ShapeGroup;
                    var matchShape = FindByName(groupShape.GroupItems, name);
                    if (matchShape != null)
                    {
                        return matchShape;
                    }
                }
            }
            return null;
        }

        // Private methods

        internal int CountFlat()
        {
            // Same leaf rule as CountLeaves, but it counts this collection instead of a passed
            // one.
            int cnt = 0;
            foreach (var fshape in Items)
            {
                if (fshape is ShapeGroup)
                {
                    cnt += fshape.GroupItems.CountFlat();
                }
                else
                {
                    cnt++;
                }
            }

            return cnt;
        }

        #endregion Utilities

        #region IEnumerable

        System.Collections.Generic.IEnumerator<DrawingShape> System.Collections.Generic.IEnumerable<DrawingShape>.GetEnumerator()
        {
            // The count is read once when enumeration starts. Replacing items with SetAt during
            // enumeration is seen, but removing items would let Items[i] run past the end.
            var count = RawCount;
            for (var i = 0; i < count; i++)
            {
                yield return Items[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            // Same index-based walk as the generic enumerator, over direct children only.
            var count = RawCount;
            for (var i = 0; i < count; i++)
            {
                yield return Items[i];
            }
        }

        #endregion IEnumerable
    }
}
