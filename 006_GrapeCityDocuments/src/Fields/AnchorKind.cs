/*
 * Four plain enums with no explicit values, so each member's stored number is its position from 0:
 * Bottom is 2, Page is 1, Command10 is 10.
 */
namespace GrapeCity.Documents.Fields
{
    internal enum AnchorKind
    {
        Top,
        Middle,
        Bottom,
    }

    internal enum PositionKind
    {
        Absolute,
        Relative,
    }

    internal enum RelativeKind
    {
        Margin,
        Page,
    }

    internal enum CommandKind
    {
        Command0,
        Command1,
        Command2,
        Command3,
        Command4,
        Command5,
        Command6,
        Command7,
        Command8,
        Command9,
        Command10,
    }
}
