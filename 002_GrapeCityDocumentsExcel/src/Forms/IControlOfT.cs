namespace GrapeCity.Documents.Excel.Forms
{

    /// <summary>
    /// Represents a worksheet control.
    /// <para>
    /// The direct child controls of a worksheet are immutable, for example, update a control's position like AStaticControl.Left
    /// has no effect, instead, replace the original one with an updated one to update the view immediately, and return the replacment in the return value.
    /// </para>
    /// </summary>
    public interface IControl<T> : IControl where T : IControl<T>
    {
        /// <summary>
        /// Copies the current control to the newly created control with the given position.
        /// <para>
        /// Note: the returned newly created control has no shape ID assigned, so it's not a valid control, you can not call control's methods on it before replacing the original control with it.
        /// </para>
        /// </summary>
        /// <param name="left">The distance, in points, from the left edge of the control to the left edge of cell A1 on the worksheet.</param>
        /// <param name="top">The distance, in points, from the top edge of the control to the top edge of cell A1.</param>
        /// <returns>The newly created control.</returns>
        T Copy(double left, double top);

        /// <summary>
        /// Moves the current control to the newly created control with the given position.
        /// <para>
        /// NOTE: the returned newly created control has no shape ID assigned, so it's not a valid control, you can not call control's methods on it before replacing the original control with it.
        /// </para>
        /// </summary>
        /// <param name="left">The distance, in points, from the left edge of the control to the left edge of cell A1 on the worksheet.</param>
        /// <param name="top">The distance, in points, from the top edge of the control to the top edge of cell A1.</param>
        /// <returns>The newly created control.</returns>
        T Cut(double left, double top);

        /// <summary>
        /// Duplicate the current control to the a newly created control with the same position.<br/>
        /// NOTE: the returned newly created control has no shape ID assigned, so it's not a valid control, you can not call control's methods on it before replacing the original control with it.
        /// </summary>
        /// <returns>The newly created control.</returns>
        T Duplicate();
    }
}
