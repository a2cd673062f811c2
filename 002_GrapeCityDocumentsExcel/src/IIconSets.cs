namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The built-in icon sets of icon set conditional formats, as the workbook keeps them
    /// (IconSetType2 holds the same kinds under the same numbers, and CustomSet as 0).
    /// </summary>
    public enum IconSetType
    {
        Icon3Arrows = 1,
        Icon3ArrowsGray = 2,
        Icon3Flags = 3,
        Icon3TrafficLights1 = 4,
        Icon3TrafficLights2 = 5,
        Icon3Signs = 6,
        Icon3Symbols = 7,
        Icon3Symbols2 = 8,
        Icon4Arrows = 9,
        Icon4ArrowsGray = 10,
        Icon4RedToBlack = 11,
        Icon4Rating = 12,
        Icon4TrafficLights = 13,
        Icon5Arrows = 14,
        Icon5ArrowsGray = 15,
        Icon5Rating = 16,
        Icon5Quarters = 17,
        Icon3Stars = 18,
        Icon3Triangles = 19,
        Icon5Boxes = 20,
        IconNoIcons = 21,
    }

    /// <summary>One icon of an icon set: its place in the set, and the set.</summary>
    public interface IIcon
    {
        int Index { get; }

        IIconSet Parent { get; }
    }

    /// <summary>An icon set: its kind and its icons.</summary>
    public interface IIconSet
    {
        int Count { get; }

        IconSetType ID { get; set; }

        IIcon this[int index] { get; }
    }

    /// <summary>The built-in icon sets, by kind or by name.</summary>
    public interface IIconSets
    {
        int Count { get; }

        IIconSet this[IconSetType index] { get; }

        IIconSet this[string index] { get; }
    }
}
