/*
 * Holds the five border lines of a box (four sides plus a center line) and derives each side's
 * visibility, width and spacing from them. Every derived value reads that side's BorderLine
 * without a null check, so each side must be assigned first, and a side that is not visible
 * contributes 0.
 */
#nullable disable
namespace GrapeCity.Documents.Fields;

internal class BorderSet
{
  private BorderLine top;
  private BorderLine bottom;
  private BorderLine left;
  private BorderLine right;
  private BorderLine center;

  public BorderLine Top
  {
    get => this.top;
    set => this.top = value;
  }

  public BorderLine Bottom
  {
    get => this.bottom;
    set => this.bottom = value;
  }

  public BorderLine Left
  {
    get => this.left;
    set => this.left = value;
  }

  public BorderLine Right
  {
    get => this.right;
    set => this.right = value;
  }

  public BorderLine Center
  {
    get => this.center;
    set => this.center = value;
  }

  internal bool HasTop => this.Top.IsVisible;

  internal bool HasBottom => this.Bottom.IsVisible;

  internal bool HasLeft => this.Left.IsVisible;

  internal bool HasRight => this.Right.IsVisible;

  internal bool HasCenter => this.Center.IsVisible;

  /// <summary>
  /// Sides report OuterWidth here while the center line uses TotalWidth; a hidden side counts as 0
  /// even if its line has a width.
  /// </summary>
  internal float TopWidth => !this.HasTop ? 0.0f : this.Top.OuterWidth;

  internal float BottomWidth => !this.HasBottom ? 0.0f : this.Bottom.OuterWidth;

  internal float LeftWidth => !this.HasLeft ? 0.0f : this.Left.OuterWidth;

  internal float RightWidth => !this.HasRight ? 0.0f : this.Right.OuterWidth;

  internal float CenterWidth => !this.HasCenter ? 0.0f : this.Center.TotalWidth;

  internal float TopSpacing => !this.HasTop ? 0.0f : this.Top.AdditionalWidth;

  internal float BottomSpacing => !this.HasBottom ? 0.0f : this.Bottom.AdditionalWidth;

  internal float LeftSpacing => !this.HasLeft ? 0.0f : this.Left.AdditionalWidth;

  internal float RightSpacing => !this.HasRight ? 0.0f : this.Right.AdditionalWidth;

  /// <summary>
  /// Every side points at the same BorderLine.Default, and the setters are public, so assigning a
  /// side on this static instance changes it for all code that reads Default.
  /// </summary>
  internal static readonly BorderSet Default = new()
  {
    Top = BorderLine.Default,
    Bottom = BorderLine.Default,
    Left = BorderLine.Default,
    Right = BorderLine.Default,
    Center = BorderLine.Default 
  };
}
