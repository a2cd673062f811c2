namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The caption of a check box cell type: a text, or a caption object written as it is
    /// (e.g. the texts for the checked, unchecked and indeterminate states).
    /// </summary>
    internal class CaptionInfo
    {
        public object CaptionObject;
        public string Text;

        public CaptionInfo Clone()
        {
            return (CaptionInfo)this.MemberwiseClone();
        }
    }

    /// <summary>The horizontal and vertical space between the items of a check box list cell type.</summary>
    internal class CellTypeSpacing
    {
        public double? Horizontal;
        public double? Vertical;
    }

    /// <summary>
    /// The button editor of a button cell type as the style JSON writes it: its type name, its
    /// margins (top, right, bottom, left), its text and its back colour.
    /// </summary>
    internal class ButtonEditor
    {
        /// <summary>typeName</summary>
        public string TypeName;
        /// <summary>marginTop</summary>
        public double? MarginTop;
        /// <summary>marginRight</summary>
        public double? MarginRight;
        /// <summary>marginBottom</summary>
        public double? MarginBottom;
        /// <summary>marginLeft</summary>
        public double? MarginLeft;
        /// <summary>text</summary>
        public string Text;
        /// <summary>buttonBackColor</summary>
        public string BackColor;
    }
}

namespace GrapeCity.Documents.Excel.AutoIo.Styles
{
    /// <summary>
    /// A button of a cell (the cell style's cellButtons): its colours, caption and its alignment,
    /// command, enabled state, image (source, type, size), position, button style, visibility,
    /// width and overlay. The style JSON writer names the values by letter, the reader by name.
    /// </summary>
    internal partial class CellButton
    {
        /// <summary>buttonBackColor</summary>
        public string add;
        /// <summary>caption</summary>
        public string ade;
        /// <summary>captionAlign</summary>
        public int? adf;
        /// <summary>command</summary>
        public string adg;
        /// <summary>enabled</summary>
        public bool? adh;
        /// <summary>hasOverLay</summary>
        public bool? HasOverlay;
        /// <summary>hoverBackColor</summary>
        public string adj;
        /// <summary>imageSize</summary>
        public ButtonSize adk;
        /// <summary>imageSrc</summary>
        public string adl;
        /// <summary>imageType</summary>
        public int? adm;
        /// <summary>position</summary>
        public int? adn;
        /// <summary>useButtonStyle</summary>
        public bool? ado;
        /// <summary>visibility</summary>
        public int? adp;
        /// <summary>width (pixels)</summary>
        public double? adq;

        public string BackColor { get { return this.add; } set { this.add = value; } }

        public string Caption { get { return this.ade; } set { this.ade = value; } }

        public int? CaptionAlign { get { return this.adf; } set { this.adf = value; } }

        public string Command { get { return this.adg; } set { this.adg = value; } }

        public bool? Enabled { get { return this.adh; } set { this.adh = value; } }

        public string HoverBackColor { get { return this.adj; } set { this.adj = value; } }

        public ButtonSize ImageSize { get { return this.adk; } set { this.adk = value; } }

        public string ImageSrc { get { return this.adl; } set { this.adl = value; } }

        public int? ImageType { get { return this.adm; } set { this.adm = value; } }

        public int? Position { get { return this.adn; } set { this.adn = value; } }

        public bool? UseButtonStyle { get { return this.ado; } set { this.ado = value; } }

        public int? Visibility { get { return this.adp; } set { this.adp = value; } }

        public double? Width { get { return this.adq; } set { this.adq = value; } }

        /// <summary>A copy (its settings are texts, numbers and flags).</summary>
        public CellButton Clone()
        {
            return (CellButton)this.MemberwiseClone();
        }
    }
}
