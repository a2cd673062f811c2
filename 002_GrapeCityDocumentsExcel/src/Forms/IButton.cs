using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel.Forms
{
    /// <summary>
    /// Represents a button form control.
    /// <para>
    /// The direct child controls of a worksheet are immutable, for example, update a control's position like AStaticButton.Left 
    /// has no effect, instead, replace the original one with an updated one to update the view immediately, and return the replacment in the return value.
    /// </para> 
    /// </summary>
    public interface IButton : IControl<IButton>, IContentControl
    {
        /// <summary>
        /// The text alignment in horizontal direction.
        /// </summary>
        HorizontalAlignment HorizontalTextAlignment { get; set; }

        /// <summary>
        /// Orientation of the text.
        /// </summary>
        TickLabelOrientation Orientation { get; set; }

        /// <summary>
        /// The text alignment in vertical direction.
        /// </summary>
        VerticalAlignment VerticalTextAlignment { get; set; }

        /// <summary>
        /// Specifies whether a button's Cancel property is True.
        /// </summary>
        bool CancelButton { get; set; }

        /// <summary>
        /// Specifies whether a button's Default property is True.
        /// </summary>
        bool DefaultButton { get; set; }

        /// <summary>
        /// Specifies whether a button's Dismiss property is True.
        /// </summary>
        bool DismissButton { get; set; }

        /// <summary>
        /// Specifies whether a button's Help property is True.
        /// </summary>
        bool HelpButton { get; set; }
    }
}
