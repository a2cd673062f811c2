/*
 * Exposes workbook-level view options by reading and writing the SpreadsheetDocument model behind
 * the Workbook on every access, keeping no state of its own. Most members pass values straight
 * through. Visibility and the scroll bars map booleans onto enum values, and TabRatio converts
 * between a 0–1 fraction and stored thousandths. The two colors go through color conversion, while
 * TabRatio and TabStripWidth reject out-of-range values.
 */
using System;

using GrapeCity.Documents.Excel.Core;

namespace GrapeCity.Documents.Excel
{
#nullable enable

    internal class WorkbookViewSettings : IWorkbookView
    {
        /// <summary>
        /// Workbook whose Model is cast to SpreadsheetDocument in every member; the explicit cast
        /// throws InvalidCastException if the model is another type.
        /// </summary>
        private readonly Workbook _book;

        public WorkbookViewSettings(Workbook book)
        {
            this._book = book;
        }
        public bool Visible
        {
            // Only Visibility.Visible reads as true, and setting false stores Hidden.
            get => ((SpreadsheetDocument)_book.Model).Views.Visibility == Visibility.Visible;
            set => ((SpreadsheetDocument)_book.Model).Views.Visibility = value ? Visibility.Visible : Visibility.Hidden;
        }

        public bool DisplayHorizontalScrollBar
        {
            // Any visibility other than Hide reads as shown. Setting true stores Show.
            get { return ((SpreadsheetDocument)_book.Model).Views.ShowHorizontalScroll != VisibilityMode.Hide; }
            set { ((SpreadsheetDocument)_book.Model).Views.ShowHorizontalScroll = value ? VisibilityMode.Show : VisibilityMode.Hide; }
        }

        public bool DisplayVerticalScrollBar
        {
            // Same rule as the horizontal scroll bar above.
            get { return ((SpreadsheetDocument)_book.Model).Views.ShowVerticalScroll != VisibilityMode.Hide; }
            set { ((SpreadsheetDocument)_book.Model).Views.ShowVerticalScroll = value ? VisibilityMode.Show : VisibilityMode.Hide; }
        }

        public double TabRatio
        {
            // Stored as an integer in thousandths, so a stored 650 reads as 0.65.
            get { return ((SpreadsheetDocument)_book.Model).Views.TabRatio * (1.0 / 1000.0); }
            set
            {
                // Values from 0 to 1 inclusive are accepted. The scaled value is rounded by
                // Convert.ToInt32, so 0.6666 stores 667 and reads back as 0.667.
                if (value < 0) throw new ArgumentException(Resources.ResourceStrings.ExceptionInvalidArgument2 + "value shoule be a number between 0 (zero) and 1");
                if (value > 1) throw new ArgumentException(Resources.ResourceStrings.ExceptionInvalidArgument2 + "value shoule be a number between 0 (zero) and 1");
                ((SpreadsheetDocument)_book.Model).Views.TabRatio = Convert.ToInt32(value * 1000);
            }
        }

        public bool DisplayWorkbookTabs
        {
            get { return ((SpreadsheetDocument)_book.Model).Views.ShowSheetTabs; }
            set { ((SpreadsheetDocument)_book.Model).Views.ShowSheetTabs = value; }
        }

        public System.Drawing.Color BackColor
        {
            // Reading resolves the stored model color through the workbook's GetModelStyle.
            // Writing converts the color to ColorValue and stores it as an RGB-kind ThemeColor2
            // with all components flagged.
            get => (System.Drawing.Color)_book.GetModelStyle(((SpreadsheetDocument)_book.Model).Validations.FirstColor);
            set => ((SpreadsheetDocument)_book.Model).Validations.FirstColor = new ThemeColor2 { Kind = ColorKind.RGB, Value = ((ColorValue)value).fl, Flags = ColorComponents.All };
        }

        public System.Drawing.Color GrayAreaBackColor
        {
            // Same conversions as BackColor, applied to the model's second color slot.
            get => (System.Drawing.Color)_book.GetModelStyle(((SpreadsheetDocument)_book.Model).Validations.SecondColor);
            set => ((SpreadsheetDocument)_book.Model).Validations.SecondColor = new ThemeColor2 { Kind = ColorKind.RGB, Value = ((ColorValue)value).fl, Flags = ColorComponents.All };
        }

        /// <summary>
        /// These tab-strip options live in the workbook view's tab strip options.
        /// </summary>
        public bool TabNavigationVisible
        {
            get { return ((SpreadsheetDocument)_book.Model).Views.TabStrip.h; }
            set { ((SpreadsheetDocument)_book.Model).Views.TabStrip.h = value; }
        }

        public bool TabEditable
        {
            get { return ((SpreadsheetDocument)_book.Model).Views.TabStrip.i; }
            set { ((SpreadsheetDocument)_book.Model).Views.TabStrip.i = value; }
        }

        public bool AllowSheetReorder
        {
            get { return ((SpreadsheetDocument)_book.Model).Views.TabStrip.j; }
            set { ((SpreadsheetDocument)_book.Model).Views.TabStrip.j = value; }
        }

        public bool NewTabVisible
        {
            get { return ((SpreadsheetDocument)_book.Model).Views.TabStrip.k; }
            set { ((SpreadsheetDocument)_book.Model).Views.TabStrip.k = value; }
        }

        public SpreadJSTabStripPosition TabStripPosition
        {
            get { return ((SpreadsheetDocument)_book.Model).Views.TabStrip.m; }
            set { ((SpreadsheetDocument)_book.Model).Views.TabStrip.m = value; }
        }

        public int TabStripWidth
        {
            get { return ((SpreadsheetDocument)_book.Model).Views.TabStrip.n; }
            set
            {
                // Values below 80 throw ArgumentException, and 80 itself is accepted.
                if (value < 80)
                    throw new ArgumentException(Resources.ResourceStrings.ExceptionInvalidArgument2 + "Value should be greater than 80");
                ((SpreadsheetDocument)_book.Model).Views.TabStrip.n = value;
            }
        }

        public NumbersFitMode NumbersFitMode
        {
            // Kept on the document model itself rather than on its Views.
            get => ((SpreadsheetDocument)_book.Model).FitMode;
            set => ((SpreadsheetDocument)_book.Model).FitMode = value;
        }
    }
}
