/*
 * Keeps a drawing shape and a form control's binding in step, so that geometry, placement, lock
 * flags and visibility stay the same on both sides. Position comes either from explicit bounds or
 * from the control's anchor. On save it is written back in several forms: "px" values on
 * binding.Drawing.ao, cell indexes with offsets on binding.Drawing.at.av, and EMU offsets on
 * ShapeSettings.Format.u. BuildModel and SaveFormula both go through SaveAnchor, which applies
 * placement, refreshes the pixel values and syncs coordinates before the shape body is finished.
 * Copying and group deletion defer to the control that owns this shape, found by scanning the
 * sheet's controls, and fall back to the shape alone when no control owns it.
 */
#region swap

#region codeui

namespace GrapeCity.Documents.Excel.Drawing
{
    internal class FormControlShape : DrawingShape
    {
        /// <summary>
        /// Every lock, visibility, anchor and model member of this shape reads and writes through
        /// this binding. Many of them dereference it, and its ShapeSettings and Drawing, without a
        /// null check.
        /// </summary>
        readonly GrapeCity.Documents.Excel.Forms.FormContextBinding binding;

        /// <summary>
        /// Returns LeftColumn as it is. Together with the three properties below it, this gives
        /// read-only access to the anchor corners: left column, top row, right column and bottom
        /// row.
        /// </summary>
        public int IsTextBoxShape
        {
            get { return
        LeftColumn
        ; }
        }

        public int IsPictureShape
        {
            get { return
        TopRow
        ; }
        }

        public int HorizontalEnd
        {
            get { return
        RightColumn
        ; }
        }

        public int VerticalEnd
        {
            get { return
        BottomRow
        ; }
        }

        #region PUBLIC

        /// <summary>
        /// The getter always reports FormControl, whatever was assigned. The setter still forwards
        /// the value to the base.
        /// </summary>
        public override
        ShapeType
        Type
        {
            get
            { 
                return ShapeType.FormControl; 
            }
            set
            {
                base.Type = value; 
            }
        }

        /// <summary>
        /// Both edges move by the same amount, so the span in cells stays the same. For example,
        /// columns = 2 moves LeftColumn from 3 to 5 and RightColumn from 6 to 8. A call of (0, 0)
        /// leaves IsPositionDirty untouched.
        /// </summary>
        internal void OffsetBy
        (
            int columns, 
            int rows)
        {
            bool changed = false;

            if (columns != 0)
            { 
                LeftColumn += columns; 
                RightColumn += columns; 
                
                changed = true; 
            }

            if (rows != 0)
            { 
                TopRow += rows; 
                BottomRow += rows; 
                
                changed = true; 
            }

            if (changed)
            {
                this.IsPositionDirty = true;
            }
        }

        #endregion

        #region INTERNAL

        /// <summary>
        /// With bounds, size and position come from the bounds and the "px" values are written at
        /// once; this needs binding.Drawing.ao to be set. Without bounds, the corners are read from
        /// the control's anchor and the layout is marked dirty instead. In both cases placement
        /// comes from the control's anchor flags.
        /// </summary>
        public 
        FormControlShape
        (
            IDrawingHost host, 
            GrapeCity.Documents.Excel.Forms.FormContextBinding binding,
            DrawingBounds bounds)
            : base(host)
        {
            this.binding = binding;
            ShapeGeometry = GrapeCity.Documents.Excel.Drawing.AutoShapeType.Mixed;

            if (bounds != null)
            {
                Width = bounds.Width;
                Height = bounds.Height;
                Left = bounds.Left;
                Top = bounds.Top;
                base.PlacementOption = this.GetPlacementFromControl();

                MarkAnchorDirty();
            }
            else
            {
                LoadAnchorFromControl(binding.ShapeSettings);
                base.PlacementOption = this.GetPlacementFromControl();

                MarkLayoutDirty();
            }

            // binding, its ShapeSettings and ShapeModel.k.c are dereferenced without checks here.
            // They must be set before construction.
            ShapeId = binding.ShapeSettings.Id;
            Name = binding.ShapeModel.k.c.n;
            this.AlternativeText = binding.Drawing.ad;
        }

        public override
        bool
        IsTextLocked
        {
            get
            { 
                // A missing Format.m counts as 1, so a control with no stored value reports locked
                // text.
                return binding.ShapeSettings.Format.m.GetValueOrDefault(1) != 0;
            }

            set
            {
                // Both representations are written so they agree: 1 or 0 goes into Format.m, never
                // null after a set, and the bool goes into Drawing.at.bg.
                binding.ShapeSettings.Format.m = value ? new System.Nullable<int>(1) : 0;
                binding.Drawing.at.bg = value;
            }
        }

        internal override
        bool
        VisibleInternal
        {
            get
            {
                // Prefers the value at binding.Drawing.ao.l. Base Visible is used when any link in
                // that chain is null or l itself is null.
                var visible = binding?.Drawing?.ao?.l;
                return visible ?? Visible;
            }
            set
            {
                // The setter mirrors the getter: it writes into ao when ao exists and into base
                // Visible otherwise.
                if (binding?.Drawing?.ao != null)
                {
                    binding.Drawing.ao.l = value;
                }
                else
                {
                    Visible = value;
                }
            }
        }

        public override
        bool
        Locked
        {
            get
            {
                // Same pattern as IsTextLocked, using Format.r and Drawing.at.bc. An absent value
                // reads as locked.
                return binding.ShapeSettings.Format.r.GetValueOrDefault(1) != 0;
            }

            set
            {
                binding.ShapeSettings.Format.r = value ? new System.Nullable<int>(1) : 0;
                binding.Drawing.at.bc = value;
            }
        }

        private
        Placement
        GetPlacementFromControl()
        {
            // f is checked before e, so a control with both set to 1 gives MoveAndSize, e = 1
            // alone gives Move, and no anchor or neither flag gives FreeFloating. ApplyPlacement
            // writes exactly these combinations, so placement survives a save and reload.
            var anchor = binding?.ShapeSettings?.Format?.u;

            if (anchor != null && anchor.f.GetValueOrDefault() == 1)
            {
                return Placement.MoveAndSize;
            }

            if (anchor != null && anchor.e.GetValueOrDefault() == 1)
            {
                return Placement.Move;
            }

            return Placement.FreeFloating;
        }

        public
        void
        RefreshBounds()
        {
            // The four values are discarded, so the only effect is whatever reading these base
            // properties does.
            double _ = Width;
            _ = Height;
            _ = Left;
            _ = Top;
        }

        /// <summary>
        /// エクセルシートのコントロールをオブジェクトに反映する。
        /// </summary>
        public override
        void
        LoadFromModel(GrapeCity.Documents.Excel.Drawing.OOModels.DrawingAnchor element, RenderContext context)
        {
            // Rebinds the control to the anchor's shape model and refreshes alt text only when
            // Drawing exists. It then reloads the corners from the control's anchor.
            binding.ShapeModel = element.Shape;
            if (binding.Drawing != null)
            { 
                this.AlternativeText = binding.Drawing.ad; 
            }

            LoadAnchorFromControl(binding.ShapeSettings);

            //これはシェイプ固有の情報なので、ここで反映しとく
            this.ApplyEditAs(element);
            // ApplyEditAs runs after the corners are loaded and overrides the placement chosen in
            // the constructor; client-data lock flags are applied last.
            this.ApplyControlOptions(element.x);
        }

        private
        void
        ApplyControlOptions(GrapeCity.Documents.Excel.Drawing.OOModels.ClientData options)
        {
            // Null client data leaves the flags as they were. Only the bool side (at.bc, at.bg) is
            // updated; Format.r and Format.m, which the Locked and IsTextLocked getters read, are
            // left unchanged.
            if (options == null) { return; }

            binding.Drawing.at.bc = options.c;
            binding.Drawing.at.bg = options.d;
        }
        private void ApplyEditAs(GrapeCity.Documents.Excel.Drawing.OOModels.DrawingAnchor element)
        {
            //NOTE: アンカータイプ
            if (element is GrapeCity.Documents.Excel.Drawing.OOModels.TwoCellAnchor)
            {
                // Only a two-cell anchor carries an edit mode. Any other anchor type, or a mode
                // outside these three cases, keeps the current placement.
                switch (((GrapeCity.Documents.Excel.Drawing.OOModels.TwoCellAnchor)element).f)
                {
                    case GrapeCity.Documents.Excel.Drawing.OOModels.EditAsMode.twoCell:
                        base.PlacementOption = Placement.MoveAndSize;
                        break;
                    case GrapeCity.Documents.Excel.Drawing.OOModels.EditAsMode.oneCell:
                        base.PlacementOption = Placement.Move;
                        break;
                    case GrapeCity.Documents.Excel.Drawing.OOModels.EditAsMode.absolute:
                        base.PlacementOption = Placement.FreeFloating;
                        break;
                }
            }
        }

        private
        void
        LoadAnchorFromControl(ChartItem settings)
        {
            // The from corner is anchor.g and the to corner is anchor.h. In each, g feeds the
            // column index, e the row index, and h and f the column and row offsets after
            // EMU-to-points conversion. Any missing link yields 0 for both index and offset, so a
            // control with no anchor has both corners at cell (0, 0).
            ControlAnchor anchor = settings?.Format?.u;
            ColorOffsets from = anchor?.g;
            ColorOffsets end = anchor?.h;
            ColorOffsets to = end;

            this.LeftColumnIndex = from?.g ?? default;

            this.LeftCellOffset = FormulaDecoder.EmuToPoints(from?.h ?? default);

            this.TopRowIndex = from?.e ?? default;

            this.TopCellOffset = FormulaDecoder.EmuToPoints(from?.f ?? default);

            this.RightColumnIndex = to?.g ?? default;

            this.RightCellOffset = FormulaDecoder.EmuToPoints(to?.h ?? default);

            this.BottomRowIndex = to?.e ?? default;

            this.BottomCellOffset = FormulaDecoder.EmuToPoints(to?.f ?? default);
        }

        internal override
        GrapeCity.Documents.Excel.Drawing.OOModels.GroupNode
        SaveFormula
        (
            RenderContext context,
            bool attach = true
        )
        {
            // With a bound model, attach = true edits that model in place. attach = false works on
            // the result of ShapeModel.a() and does not store it back in the binding. With no
            // bound model, a fresh ShapeBody is built.
            GrapeCity.Documents.Excel.Drawing.OOModels.ShapeBody shape = null;

            if (binding?.ShapeModel != null)
            {
                shape = attach ? binding.ShapeModel: binding.ShapeModel.a();
            }
            else
            {
                shape = new GrapeCity.Documents.Excel.Drawing.OOModels.ShapeBody();
            }

            // k and k.c are created when missing, so SaveNonVisualProperties always receives a
            // body.
            if (shape.k == null)
            {
                shape.k = new GrapeCity.Documents.Excel.Drawing.OOModels.NonVisualShapeModel();
            }

            shape.k.c = this.SaveNonVisualProperties(shape.k.c ?? new GrapeCity.Documents.Excel.Drawing.OOModels.BodyModel());
            
            // A null anchor skips WriteTwoCellAnchor, so this only updates the control-side
            // placement flags, the pixel values and the coordinates. It does nothing at all when
            // binding is null.
            SaveAnchor(null);
            
            SaveShapeState(shape);

            if (binding != null && attach)
            {
                binding.ShapeModel = shape;
            }

            // x is set to true on every shape this method returns, whichever branch produced it.
            shape.x = true;

            if (this.IsDuplicating)
            {
                // The copy makes its shape from the control itself (ShapeGroup keeps it on a
                // DrawingNode, ControlShapeConverter.PasteShape reads it back); y stays null
                // for a shape no control owns.
                shape.y = FormulaText;
            }

            return shape;
        }

        internal override 
        void
        OnFormulaLoaded
        (
            GrapeCity.Documents.Excel.Drawing.OOModels.GroupNode node,
            RenderContext context)
        {
            // Nodes that are not a ShapeBody are ignored.
            if (node == null) { return; }

            GrapeCity.Documents.Excel.Drawing.OOModels.ShapeBody shape = node as GrapeCity.Documents.Excel.Drawing.OOModels.ShapeBody;
            if (shape == null) { return; }

            // Rebinding here means later saves write into the model that was just loaded.
            if (binding != null)
            {
                binding.ShapeModel = shape;
            }

            // Non-visual properties are loaded only when k exists. A ShapeBody without k keeps the
            // current name and id.
            if (shape.k != null)
            {
                this.LoadNonVisualProperties(shape.k.c);
            }
        }

        public
        void
        SyncToFormControl
        (
            GrapeCity.Documents.Excel.Forms.FormContextBinding target)
        {
            // Writes the current corners into target in two forms: cell indexes with converted
            // offsets on Drawing.at.av, and cell indexes with EMU offsets on corners g and h of
            // ShapeSettings.Format.u. target.Drawing.at.av, ShapeSettings.Format.u and both of its
            // corners must already exist.
            FillLineFormat format = target.Drawing.at.av;
            ControlAnchor anchor = target.ShapeSettings.Format.u;

            int topRow = TopRow;
            int leftColumn = LeftColumn;
            double topOffset = TopOffset;
            double leftOffset = LeftOffset;
        
            int bottomRow = BottomRow;
            int rightColumn = RightColumn;
            double bottomOffset = BottomOffset;
            double rightOffset = RightOffset;

            format.k = topRow;
            format.l = FormulaDecoder.PixelsToPoints(topOffset);
            format.i = leftColumn;
            format.j = FormulaDecoder.PixelsToPoints(leftOffset);
            anchor.g.e = topRow;
            anchor.g.f = FormulaDecoder.PointsToEmu(topOffset);
            anchor.g.g = leftColumn;
            anchor.g.h = FormulaDecoder.PointsToEmu(leftOffset);

            format.o = bottomRow;
            format.p = FormulaDecoder.PixelsToPoints(bottomOffset);
            format.m = rightColumn;
            format.n = FormulaDecoder.PixelsToPoints(rightOffset);
            anchor.h.e = bottomRow;
            anchor.h.f = FormulaDecoder.PointsToEmu(bottomOffset);
            anchor.h.g = rightColumn;
            anchor.h.h = FormulaDecoder.PointsToEmu(rightOffset);
        }

        public 
        override
        GrapeCity.Documents.Excel.Drawing.OOModels.DrawingAnchor
        BuildModel
        (
            RenderContext context,
            bool attach = true)
        {
            GrapeCity.Documents.Excel.Drawing.OOModels.AlternateContentShape content = new GrapeCity.Documents.Excel.Drawing.OOModels.AlternateContentShape()
            {
                a = new GrapeCity.Documents.Excel.Drawing.OOModels.AlternateChoice() { i = "a14" },
                b = new GrapeCity.Documents.Excel.Drawing.OOModels.AlternateFallback()
            };
            
            GrapeCity.Documents.Excel.Drawing.OOModels.TwoCellAnchor anchor = new GrapeCity.Documents.Excel.Drawing.OOModels.TwoCellAnchor()
            {
                a = binding.ShapeModel,
                w = content,
                x = new GrapeCity.Documents.Excel.Drawing.OOModels.ClientData()
            };

            content.a.j = anchor;

            // Writes the geometry and edit-as mode into the new anchor, refreshes the pixel values
            // and syncs the control's anchor before the lock flags are copied.
            SaveAnchor(anchor);

            // Lock flags come from Format.r and Format.m; an absent value is written as true.
            SaveControlOptions(anchor.x);

            // The body is read before SaveShapeState runs. It is the same object SaveShapeState
            // may change, so later writes to it still apply.
            GrapeCity.Documents.Excel.Drawing.OOModels.BodyModel body = 
                binding.ShapeModel?.k?.c;

            SaveShapeState(binding.ShapeModel);

            // Alt text always goes to Drawing.ad. body.p gets it only when body.p is null or
            // empty, so an existing description is kept.
            if (binding.Drawing != null)
            {
                binding.Drawing.ad = this.AlternativeText;

                if (body != null)
                {
                    if (body != null && string.IsNullOrEmpty(body.p))
                    {
                        body.p = this.AlternativeText;
                    }
                }
            }

            return anchor;
        }

        private 
        void
        SaveAnchor
        (
            GrapeCity.Documents.Excel.Drawing.OOModels.TwoCellAnchor anchor)
        {
            // The order matters: the anchor gets geometry first, then placement flags, then the
            // pixel values and the control's coordinates. The transform is saved into
            // ShapeModel.l.q only when l exists.
            if (binding == null) { return; }
            if (anchor != null)
            {
                this.WriteTwoCellAnchor(anchor);
            }

            ApplyPlacement(anchor);

            MarkAnchorDirty();

            SyncToFormControl(binding);


            if (binding.ShapeModel?.l != null)
            {
                binding.ShapeModel.l.q = this.SaveTransform();
            }
        }

        private 
        void
        SaveControlOptions
        (
            GrapeCity.Documents.Excel.Drawing.OOModels.ClientData options)
        {
            if (options == null) { return; }

            // The inverse of ApplyControlOptions, but it reads the nullable ints rather than the
            // bools, with an absent value written as true.
            options.c = binding.ShapeSettings.Format.r.GetValueOrDefault(1) != 0;
            options.d = binding.ShapeSettings.Format.m.GetValueOrDefault(1) != 0;
        }

        private 
        void
        SaveShapeState
        (
            GrapeCity.Documents.Excel.Drawing.OOModels.ShapeBody shape)
        {
            if (shape == null) { return; }

            GrapeCity.Documents.Excel.Drawing.OOModels.BodyModel body = shape.k?.c;

            // For round-tripped shapes this writes the legacy state: shape.v is set to 7, body.q
            // stores the inverse of the style visibility flag, and client data is rebuilt. An
            // absent style counts as not visible, so body.q becomes true. Otherwise body.q is
            // cleared and no client data is written.
            if (IsRoundTripped)
            {
                if (binding == null) { return; }

                shape.v = 7;

                if (body != null)
                {
                    body.q = !(binding.Drawing?.ao?.l ?? false);
                }

                WriteClientData(shape);
            }
            else
            {
                if (body != null)
                {
                    body.q = false;
                }
            }
        }

        private
        void
        WriteClientData
        (
            GrapeCity.Documents.Excel.Drawing.OOModels.ShapeBody shape)
        {
            // An existing shape.u is reused, but its f and e are replaced on every call. Only h
            // keeps an old value, as described below.
            if (shape == null) { return; }

            if (shape.u == null)
            {
                shape.u = new ControlDefinition();
            }

            ControlDefinition definition = shape.u;

            // Each corner records column, row and the in-cell offsets held on the shape, taken
            // from the base properties.
            definition.f = new LineFillColors()
            {
                c = new InsetValues()
                {
                    g = LeftColumn,
                    e = TopRow,
                    h = this.LeftCellOffset,
                    f = this.TopCellOffset
                },
                d = new InsetValues()
                {
                    g = RightColumn,
                    e = BottomRow,
                    h = this.RightCellOffset,
                    f = this.BottomCellOffset
                }
            };

            // binding.Parent is dereferenced without a check. Each nullable state value is written
            // as its ToString(), or as null when absent; Frame and Anchor use 0 to mean absent.
            GrapeCity.Documents.Excel.Forms.FormControlState state = binding.Parent;

            definition.e = new ControlProperties2()
            {
                ai = (state.Frame != 0) ? state.Frame.ToString() : null,
                ae = (state.Order == null) ? null : state.Order.Value.ToString(),
                af = state.Title,
                v = (state.Index == null) ? null : state.Index.Value.ToString(),
                ah = (state.Column == null) ? null : state.Column.Value.ToString(),
                w = state.Label,
                x = state.Tag,
                aa = (state.Scale == null) ? null : state.Scale.Value.ToString(),
                aj = (state.Row == null) ? null : state.Row.Value.ToString(),
                z = (state.Color == null) ? null : state.Color.Value.ToString(),
                y = (state.Weight == null) ? null : state.Weight.Value.ToString(),
                ac = (state.Values.Count == 0) ? null : string.Join(",", state.Values),
                ak = (state.Span == null) ? null : state.Span.Value.ToString(),
                t = state.LayoutOptions.ToString(),
                ad = (state.Offset == null) ? null : state.Offset.Value.ToString(),
                ab = (state.Priority == null) ? null : state.Priority.Value.ToString(),
                u = (state.Anchor == 0) ? null : ToSelectionModeString(state.Anchor),
                ag = (state.Angle == null) ? null : state.Angle.Value.ToString(),
                al = (state.Opacity == null) ? null : state.Opacity.Value.ToString()
            };

            // h is written only when Format.q has a value, with nonzero meaning true. Otherwise
            // any h already on the reused definition stays.
            int? checkedValue = binding.ShapeSettings?.Format?.q;

            if (checkedValue != null)
            {
                definition.h = checkedValue.Value != 0;
            }
        }

        private 
        string
        ToSelectionModeString
        (
            GrapeCity.Documents.Excel.Forms.ListSelectionMode mode)
        {
            // Maps the three modes to their lowercase names. Any other value throws
            // ArgumentException; WriteClientData filters out 0 before calling.
            switch (mode)
            {
                case Forms.ListSelectionMode.Single:return "single";
                case Forms.ListSelectionMode.Multi:return "multi";
                case Forms.ListSelectionMode.Extended:return "extended";
                default:throw new System.ArgumentException();
            }
        }

        public
        void
        MarkAnchorDirty()
        {
            // Replaces n, o, p and q of binding.Drawing.ao with left, top, width and height in
            // pixels, each tagged "px". Drawing and ao must be non-null.
            var style =
                binding.Drawing.ao;

            style.n = new FontSizeParser()
            {
                c = LeftInPixel,
                d = "px"
            };
            
            style.o = new FontSizeParser()
            {
                c = TopInPixel,
                d = "px"
            };
            
            style.p = new FontSizeParser()
            {
                c = WidthInPixel,
                d = "px"
            };

            style.q =
                new FontSizeParser()
            {
                c = HeightInPixel,
                d = "px"
            };
        }

        private
        void
        ApplyPlacement
        (
            GrapeCity.Documents.Excel.Drawing.OOModels.TwoCellAnchor anchor)
        {
            // Each placement sets three places consistently: the edit-as mode on the drawing
            // anchor when one is given, bf and be on Drawing.at, and e and f on the control
            // anchor.
            ControlAnchor controlAnchor = binding.ShapeSettings.Format.u;
            ControlFormatState format = binding.Drawing.at;

            switch (base.PlacementOption)
            {
                // MoveAndSize gives twoCell, bf and be true, and e = f = 1.
                case Placement.MoveAndSize:
                    if (anchor != null)
                    {
                        anchor.f = GrapeCity.Documents.Excel.Drawing.OOModels.EditAsMode.twoCell;
                    }
                    format.bf = true;
                    format.be = true;
                    controlAnchor.e = new System.Nullable<int>(1);
                    controlAnchor.f = new System.Nullable<int>(1);
                    break;

                // Move gives oneCell, bf false, be true, e = 1 and f null.
                case Placement.Move:
                    if (anchor != null)
                    {
                        anchor.f = GrapeCity.Documents.Excel.Drawing.OOModels.EditAsMode.oneCell;
                    }
                    format.bf = false;
                    format.be = true;
                    controlAnchor.e = 1;
                    controlAnchor.f = null;
                    break;

                // FreeFloating gives absolute, both bools false and both ints null. Placement
                // values outside these three cases change nothing.
                case Placement.FreeFloating:
                    if (anchor != null)
                    {
                        anchor.f = GrapeCity.Documents.Excel.Drawing.OOModels.EditAsMode.absolute;
                    }
                    format.bf = false;
                    format.be = false;
                    controlAnchor.e = null;
                    controlAnchor.f = null;
                    break;
            }
        }

        #endregion INTERNAL

        #region INTERNAL_ADDED

        public GrapeCity.Documents.Excel.Forms.ControlBase
        FormulaText
        {
            get
            {
                // The control whose shape this is, among the sheet's controls; null when no
                // control owns it.
                if (Sheet?.bp is IWorksheet sheet)
                {
                    // A linear scan on every access, returning the first control whose
                    // DrawingShape is this exact instance by reference.
                    foreach (GrapeCity.Documents.Excel.Forms.IControl control in sheet.Controls)
                    {
                        if (control is GrapeCity.Documents.Excel.Forms.ControlBase owner && ReferenceEquals(owner.DrawingShape, this))
                        {
                            return owner;
                        }
                    }
                }
                return null;
            }
        }

        internal override
        DrawingShape
        CreateCopy
        (
            IDrawingHost host,
            bool flag = false,
            int columnOffset = 0,
            int rowOffset = 0)
        {
            // Column and row offsets are passed to CreateCopyCore.
            return this.CreateCopyCore(host, columnOffset, rowOffset);
        }

        private 
        DrawingShape
        CreateCopyCore
        (
            IDrawingHost host,
            int columnOffset,
            int rowOffset)
        {
            GrapeCity.Documents.Excel.Forms.ControlBase group = FormulaText;

            // Without a control there is nothing to copy from, so callers get null.
            if (group == null)
            {
                return null;
            }

            // The converter builds the copy from the owning control, with this shape as the source
            // and the offsets applied.
            return new GrapeCity.Documents.Excel.Forms.ControlShapeConverter().CreateShape(group, host, this, columnOffset, rowOffset);
        }

        public override
        DrawingShape
        CopyTo
        (
            IDrawingHost host)
        {
            // The same copy as CreateCopy, with no shift.
            return CreateCopyCore(host, 0, 0);
        }

        public override
        DrawingShape
        Duplicate()
        {
            // Always throws; duplication has to start from the control.
            throw new System.InvalidOperationException("Internal error. Call 'Control.Duplicate' instead.");
        }

        public 
        override
        void
        Delete
        (
            bool withGroup = true)
        {
            // With withGroup false, only the shape is deleted through the base, without looking up
            // a control.
            if (!withGroup)
            {
                DeleteWithoutGroup();

                return;
            }

            GrapeCity.Documents.Excel.Forms.ControlBase group = FormulaText;

            if (group == null)
            {
                // With no control, the binding is removed from the sheet host before the shape
                // itself is deleted.
                if (binding != null)
                {
                    ((ShapeControlSyncer)Sheet.ControlHost).RemoveControl(binding);
                }

                base.Delete(withGroup);

                return;
            }

            // When a control owns the shape, deletion is handed to the control, and base.Delete is
            // not called here.
            group.Delete();
        }

        /// <summary>
        /// A public way to delete the shape alone, skipping the control lookup and the binding
        /// removal.
        /// </summary>
        public void DeleteWithoutGroup()
        {
            base.Delete(false);
        }

        #endregion

        /// <summary>
        /// Passes every argument to the base unchanged. Here rowOffset comes before columnOffset,
        /// the reverse of the CreateCopy order.
        /// </summary>
        internal override DrawingShape CopyTo(RenderArea area, int rowOffset, int columnOffset, IDrawingHost host, int index, bool flag = false)
        {
            return base.CopyTo(area, rowOffset, columnOffset, host, index, flag);
        }
    }
}

#endregion codeui
#endregion swap
