using System;

using GrapeCity.Documents.Excel.Core;

namespace GrapeCity.Documents.Excel
{
#nullable enable

    /// <summary>
    /// Workbook-level window and tab-strip settings, read and written directly on the workbook
    /// data.
    /// </summary>
    internal class WorkbookViewSettings : IWorkbookView
    {
        private readonly Workbook _book;

        public WorkbookViewSettings(Workbook book)
        {
            this._book = book;
        }
        public bool Visible
        {
            get => _book._bookData.WindowOptions.Visible;
            set => _book._bookData.WindowOptions.Visible = value;
        }

        public bool DisplayHorizontalScrollBar
        {
            // Any visibility other than Hide reads as shown. Setting true stores Default.
            get { return _book._bookData.UIProperties.Visibility != ScrollbarVisibility.Hide; }
            set { _book._bookData.UIProperties.Visibility = value ? ScrollbarVisibility.Default : ScrollbarVisibility.Hide; }
        }

        public bool DisplayVerticalScrollBar
        {
            get { return _book._bookData.UIProperties.OtherVScrollVisibility != ScrollbarVisibility.Hide; }
            set { _book._bookData.UIProperties.OtherVScrollVisibility = value ? ScrollbarVisibility.Default : ScrollbarVisibility.Hide; }
        }

        public double TabRatio
        {
            // Stored in thousandths: 600 reads as 0.6, and 0.6 is stored as 600. Convert.ToInt32
            // rounds to the nearest integer, with halves going to even.
            get { return _book._bookData.UIProperties.TabRatio * (1.0 / 1000.0); }
            set
            {
                // Values outside 0 to 1 inclusive are rejected.
                if (value < 0) throw new ArgumentException(Resources.ResourceStrings.ExceptionInvalidArgument2 + "value shoule be a number between 0 (zero) and 1");
                if (value > 1) throw new ArgumentException(Resources.ResourceStrings.ExceptionInvalidArgument2 + "value shoule be a number between 0 (zero) and 1");
                _book._bookData.UIProperties.TabRatio = Convert.ToInt32(value * 1000);
            }
        }

        public bool DisplayWorkbookTabs
        {
            get { return _book._bookData.UIProperties.OtherTabSheetVisibility; }
            set { _book._bookData.UIProperties.OtherTabSheetVisibility = value; }
        }

        public System.Drawing.Color BackColor
        {
            get => (System.Drawing.Color)_book.GetColor(_book._bookData.ExcelOptionsBehavior.BackColor);
            // Stored as an RGB colour with scope All. The getter resolves it through the
            // workbook's colour lookup.
            set => _book._bookData.ExcelOptionsBehavior.BackColor = new ColorValue2 { ColorType = ColorMode.RGB, Color = ((ColorValue)value).Argb, Scope = ColorFlags.All };
        }

        public System.Drawing.Color GrayAreaBackColor
        {
            get => (System.Drawing.Color)_book.GetColor(_book._bookData.ExcelOptionsBehavior.PanelColor);
            set => _book._bookData.ExcelOptionsBehavior.PanelColor = new ColorValue2 { ColorType = ColorMode.RGB, Color = ((ColorValue)value).Argb, Scope = ColorFlags.All };
        }

        /// <summary>
        /// These tab-strip options live in the REX block of the UI properties.
        /// </summary>
        public bool TabNavigationVisible
        {
            get { return this._book._bookData.UIProperties.REX.FirstSheetVisible; }
            set { this._book._bookData.UIProperties.REX.FirstSheetVisible = value; }
        }

        public bool TabEditable
        {
            get { return this._book._bookData.UIProperties.REX.Editable; }
            set { this._book._bookData.UIProperties.REX.Editable = value; }
        }

        public bool AllowSheetReorder
        {
            get { return this._book._bookData.UIProperties.REX.ChangeSheetPosition; }
            set { this._book._bookData.UIProperties.REX.ChangeSheetPosition = value; }
        }

        public bool NewTabVisible
        {
            get { return this._book._bookData.UIProperties.REX.AddSheetMenu; }
            set { this._book._bookData.UIProperties.REX.AddSheetMenu = value; }
        }

        public SpreadJSTabStripPosition TabStripPosition
        {
            get { return this._book._bookData.UIProperties.REX.Position; }
            set { this._book._bookData.UIProperties.REX.Position = value; }
        }

        public int TabStripWidth
        {
            get { return this._book._bookData.UIProperties.REX.Width; }
            set
            {
                // Values below 80 are rejected; 80 itself is accepted.
                if (value < 80)
                    throw new ArgumentException(Resources.ResourceStrings.ExceptionInvalidArgument2 + "Value should be greater than 80");
                this._book._bookData.UIProperties.REX.Width = value;
            }
        }

        public NumbersFitMode NumbersFitMode
        {
            get => this._book._bookData.NumbersFitMode;
            set => this._book._bookData.NumbersFitMode = value;
        }
    }
}
