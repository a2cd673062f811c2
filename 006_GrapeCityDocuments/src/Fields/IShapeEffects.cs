/*
 * IShapeFormatting exposes fill and effects, each with a flag telling whether it is set;
 * IShapeEffects adds a preset applier and a settable Outline.
 */
using GrapeCity.Documents.Word;

namespace GrapeCity.Documents.Fields
{
    internal interface IShapeFormatting
    {
        FillFormat Fill { get; }

        bool IsFillSet { get; }

        ShapeEffects Effects { get; }

        bool IsEffectsSet { get; }
    }

    internal interface IShapeEffects : IShapeFormatting
    {
        void ApplyEffectsPreset(ShapeEffectsPreset value);

        ClonedElement Outline { get; set; }
    }
}
