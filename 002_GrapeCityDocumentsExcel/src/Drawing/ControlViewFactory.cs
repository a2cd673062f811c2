/*
 * Links drawing anchors and shape bodies to form controls on a sheet. It checks ids against the
 * sheet's relation parts and visible control extensions, finds the binding whose shape model is
 * the given object, and creates and registers new controls. Each lookup that succeeds returns a
 * new FormControlShape wrapped around the binding.
 */
using GrapeCity.Documents.Excel.Drawing.OOModels;
using GrapeCity.Documents.Excel.Forms;

namespace GrapeCity.Documents.Excel.Drawing;

internal class ControlViewFactory : ControlFactoryBase
{
    public bool ContainsMatchingId(IDrawingHost sheet, OOModels.DrawingAnchor element)
    {
        IItemSource source = sheet.ItemSource;
        if (source == null)
            return false;
        foreach (RelationPart part in (RelationCollection)source)
        {
            // A missing shape, non-visual part or body gives -1. A part whose Id is null never
            // matches, since a null int? never equals an int.
            int id = element.Shape?.NonVisualShape?.Body?.Id ?? -1;
            if (part.Id == id)
                return true;
        }
        return false;
    }

    public bool HasEnabledItem(IDrawingHost sheet, OOModels.DrawingAnchor element)
    {
        ControlExtensionList extensions = ((ShapeControlSyncer)sheet.ControlHost).ControlExtensions;
        if (extensions == null)
            return false;
        foreach (ChartItem item in extensions)
        {
            if (item.Visible && item.Id == (element.Shape?.NonVisualShape?.Body?.Id ?? -1))
                return true;
        }
        return false;
    }

    public DrawingShape FindControlView(IDrawingHost sheet, OOModels.DrawingAnchor element)
    {
        foreach (FormContextBinding binding in ((ShapeControlSyncer)sheet.ControlHost).ControlEntries)
        {
            // Matches by reference identity, so an equal but distinct shape model is not found.
            if (ReferenceEquals(binding.ShapeModel, element.Shape))
                return new FormControlShape(sheet, binding, null);
        }
        return null;
    }

    public DrawingShape FindControlViewByShape(IDrawingHost sheet, OOModels.ShapeBody shape)
    {
        if (shape == null)
            return null;
        foreach (FormContextBinding binding in ((ShapeControlSyncer)sheet.ControlHost).ControlEntries)
        {
            if (ReferenceEquals(binding.ShapeModel, shape))
                return new FormControlShape(sheet, binding, null);
        }
        return null;
    }

    public DrawingShape CreateControlView(IDrawingHost sheet, OOModels.ShapeBody shape, ControlOptions options = null)
    {
        // When creation fails, nothing is registered and null is returned; on success the binding
        // is added to the host before it is wrapped.
        if (!FormControlImporter.TryCreateControl(sheet, shape, out FormContextBinding binding, options))
            return null;
        ((ShapeControlSyncer)sheet.ControlHost).AddControl(binding);
        return new FormControlShape(sheet, binding, null);
    }
}
