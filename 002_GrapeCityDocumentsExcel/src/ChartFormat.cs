namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The kind of an imported form control (the name of its FormControlPrType: Button, Radio,
    /// CheckBox ...), which decides the control the import adds.
    /// </summary>
    internal class ChartFormat
    {
        public string ControlType { get; set; }
    }
}
