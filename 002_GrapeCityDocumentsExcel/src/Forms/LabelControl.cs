namespace GrapeCity.Documents.Excel.Forms
{
    /// <summary>
    /// An implementation of <see cref="ILabel"/> for form controls.
    /// </summary>
    internal class LabelControl : TextControlBase<LabelControl, ILabel>, ILabel
    {
        /// <inheritdoc/>
        public override FormControlType FormControlType => FormControlType.Label;

        /// <inheritdoc/>
        public override ControlPeer CreateRenderer() => new LabelPeer(Locale);
    }
}
