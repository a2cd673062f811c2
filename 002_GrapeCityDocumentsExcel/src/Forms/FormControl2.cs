using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Excel.Drawing;
using System.Diagnostics.CodeAnalysis;

namespace GrapeCity.Documents.Excel.Forms
{
    /// <summary>
    /// Base type for the form control implementations.
    /// </summary>
    internal abstract class FormControl2<TControl, TInterface> : ControlBase, IControl<TInterface>
        where TControl : FormControl2<TControl, TInterface>, TInterface, new()
        where TInterface : IControl<TInterface>
    {
        /// <inheritdoc cref="IControl.Copy(double, double)"/>
        [SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "<Pending>")]
        public TInterface Copy(double left, double top)
        {
            // The copy goes onto the same sheet as this control and is registered only once it is
            // in the collection. Without registration an option button or group box copy would
            // join no option group.
            TControl result = CreateInCollection(base.Sheet, left, top);
            base.Sheet.LayoutManager.RegisterControl(result);
            return result;
        }

        /// <summary>
        /// Creates a new control with the size and model of this control and inserts it into the specified control collection.
        /// </summary>
        /// <param name="collection">The destination collection for the new control.</param>
        /// <param name="left">The left position of the new control. <see cref="IControl.Left"/></param>
        /// <param name="top">The top position of the new control. <see cref="IControl.Top"/></param>
        /// <param name="group">The shape group passed on to the new control, if any.</param>
        [SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "<Pending>")]
        public TControl CreateInCollection(ControlCollection collection, double left, double top, ShapeGroup group = null)
        {
            TouchShapes();
            DrawingShape.BuildModel(null, true);
            // The new control takes this control's Width, Height and ControlModel, so only the
            // position differs. It is not registered here; callers register it after any further
            // move.
            return collection.AddControl<TControl>(left, top, Width, Height, ControlModel, group);
        }

        private void TouchShapes()
        {
            int count = ((GrapeCity.Documents.Excel.Drawing.IDrawingHost)((DrawingSheetHost)base.Sheet.Worksheet).SheetDataAccess).Shapes.Count;
        }

        /// <inheritdoc/>
        public override ControlBase CreateInstance(ControlCollection result, double left, double top, int insertRow, int insertColumn, ShapeGroup group = null)
        {
            TControl typedResult = CreateInCollection(result, left, top, group);
            // The row and column offset is applied before registration, so the layout manager
            // groups the control by its final position.
            typedResult.DrawingShape.OffsetBy(insertRow, insertColumn);
            typedResult.Sheet.LayoutManager.RegisterControl(typedResult);
            return typedResult;
        }

        /// <inheritdoc/>
        [SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "<Pending>")]
        public TInterface Cut(double left, double top) => (TInterface)MoveTo(left, top);

        /// <summary>
        /// Moves this instance to the new position (<paramref name="left"/>, <paramref name="top"/>) and takes it out of its parent group.
        /// </summary>
        [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "<Pending>")]
        protected virtual TControl MoveTo(double left, double top)
        {
            // Position is set before the control leaves its parent group. The GroupBoxControl and
            // OptionButtonControl overrides regroup the control after this method has moved it.
            Left = left;
            Top = top;

            // remove from parent
            ShapeGroup shapeParent = DrawingShape.ParentGroup as ShapeGroup;
            // A control outside any ShapeGroup only changes position.
            if (shapeParent != null)
            {
                shapeParent.GroupItems.RemoveItem(DrawingShape);
                DrawingShape.SetParentGroup(null);
                // Runs after the shape has left its parent, so that parent is judged by what
                // remains in it.
                CollapseEmptyGroups(shapeParent);
                ((GrapeCity.Documents.Excel.Drawing.IDrawingHost)((DrawingSheetHost)base.Sheet.Worksheet).SheetDataAccess).Shapes.AddShapeInternal(DrawingShape);
            }

            // Each subclass passes itself as TControl, following the type constraint, so the cast
            // holds for the instances this type creates.
            return (TControl)this;
        }

        /// <summary>
        /// Walks from the given group toward the top. It stops at the first group that fails the
        /// loop test, or at the top.
        /// </summary>
        private void CollapseEmptyGroups(ShapeGroup parent)
        {
            var myWorksheetShapes = ((GrapeCity.Documents.Excel.Drawing.IDrawingHost)((DrawingSheetHost)base.Sheet.Worksheet).SheetDataAccess).Shapes;

            ShapeGroup group = parent;

            // walk up the chain of parent groups
            while (group != null && group.GroupItems.RawCount <= 1)
            {
                // Read before the group is detached at the end of the iteration, since the way up
                // would be lost afterwards.
                ShapeGroup nextGroup = group.ParentGroup as ShapeGroup;

                if (group.GroupItems.RawCount == 0)
                {
                    // the group in question does not have any children
                    myWorksheetShapes.RemoveShape(group);
                }
                else
                {
                    // the group in question has exactly 1 shape in it.
                    // we can logically remove the whole group, having the sole contained shape take its place.
                    DrawingShape child = group.GroupItems.Items[0];
                    group.GroupItems.RemoveItem(child);

                    if (nextGroup == null)
                    {
                        // the group was the top level shape in the drawing canvas, so put the child shape where the group used to exist.
                        child.SetParentGroup(null);
                        myWorksheetShapes.ReplaceShape(group, child);
                    }
                    else
                    {
                        // the group is inside of another group, so move the child to group to that group
                        int index = nextGroup.GroupItems.Items.IndexOf(group);
                        // The child takes the group's own index, so it keeps the group's stacking
                        // position inside nextGroup.
                        nextGroup.GroupItems.SetAt(index, child, nextGroup);
                        child.SetParentGroup(nextGroup);
                    }
                }

                group.SetParentGroup(null);
                group = nextGroup;
            }
        }

        /// <inheritdoc/>
        [SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "<Pending>")]
        public TInterface Duplicate() => DuplicateCore();

        /// <summary>
        /// Creates a duplicate of this instance and places it at the position of this instance offset to the bottom-right by a small amount.
        /// </summary>
        TControl DuplicateCore()
        {
            // Offset by 12 in both directions; e.g. a control at (100, 40) is duplicated at (112,
            // 52).
            TControl result = CreateInCollection(base.Sheet, Left + 12, Top + 12);
            base.Sheet.LayoutManager.RegisterControl(result);
            return result;
        }

        /// <inheritdoc/>
        public override ControlBase CreateCopy() => DuplicateCore();
    }
}
