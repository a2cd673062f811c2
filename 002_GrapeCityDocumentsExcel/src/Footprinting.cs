/*
 * Tracks a process-wide license state and defines per-worksheet view, selection, protection, image
 * and range models that copy themselves for a target sheet. LicenseManager.Instance owns one
 * LicenseHolder. The holder's LicenseValidator reports through OnValidated, which fills the
 * holder's info and expiry cache, and State, IsUsable and the exhaustion checks read that cache. A
 * timer started in the LicenseManager constructor calls back after ten hours and disposes itself,
 * which turns IsTimedOut true for State 0. Most model classes copy with MemberwiseClone, then
 * replace nested objects and rebind their worksheet reference to the target sheet. RangeCollection
 * shifts or drops its regions when rows, columns or blocks are inserted or deleted.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace GrapeCity.Documents.Excel
{
    partial class LicenseManager
    {
        /// <summary>
        /// The one holder whose LicenseType drives State; it is created in the constructor right
        /// after the timer.
        /// </summary>
        private readonly LicenseHolder holder;
        private const int DefaultLimit = 10;
        /// <summary>
        /// Set in the constructor and cleared to null by OnTimeout; in State 0, IsTimedOut treats
        /// null as timed out.
        /// </summary>
        private Timer timer;

        /// <summary>
        /// Maps the holder's LicenseType to a number: a gives -1, c gives 1, and b or any other
        /// value gives 0. A holder with no validated info reports b, so an unvalidated manager is
        /// in State 0.
        /// </summary>
        public int State
        {
            get
            {
                switch (holder.LicenseType)
                {
                    case LicenseStatus.a:
                        return -1;
                    case LicenseStatus.b:
                        return 0;
                    case LicenseStatus.c:
                        return 1;
                    default:
                        return 0;
                }
            }
        }

        /// <summary>
        /// In State 0 this is always true; in State -1 or 1 it is true only once IsTimedOut holds,
        /// which for those states means the holder's date check reports expiry.
        /// </summary>
        public bool IsUsable => (this.State == 0) || this.IsTimedOut;

        /// <summary>
        /// In State 0 the answer comes from the timer: false until OnTimeout has run, about ten
        /// hours after construction, and true after that. In State -1 or 1 it comes from the
        /// holder's IsExpiredByDate, which keeps a true result once it has found one.
        /// </summary>
        public bool IsTimedOut
        {
            get
            {
                if (this.State == 0)
                {
                    return this.timer == null;
                }

                return this.holder.IsExpiredByDate;
            }
        }

        /// <summary>
        /// Holds only in State 0 and only after OnValidated took the failure branch that sets
        /// isInvalid; State 0 is what that branch produces, because it leaves info null.
        /// </summary>
        public bool IsRejected => (this.State == 0) && this.holder.IsInvalid;

        /// <summary>
        /// In State 0 the check budget counts down from 100 and is exhausted once it is below zero,
        /// for example after 101 more DecreaseCheckCount than IncreaseCheckCount calls. In the
        /// other states it follows IsTimedOut.
        /// </summary>
        public bool IsCheckCountExhausted
        {
            get
            {
                if (this.State == 0)
                {
                    return this.checkCount < 0;
                }

                return this.IsTimedOut;
            }
        }

        /// <summary>
        /// Same rule as IsCheckCountExhausted, applied to retryCount.
        /// </summary>
        public bool IsRetryCountExhausted
        {
            get
            {
                if (this.State == 0)
                {
                    return this.retryCount < 0;
                }

                return this.IsTimedOut;
            }
        }

        /// <summary>
        /// Static singleton. Its constructor starts the timer and builds the holder; the holder's
        /// trusted-assembly predicate reads this field only when the predicate is invoked.
        /// </summary>
        internal static readonly LicenseManager Instance = new LicenseManager();
        /// <summary>
        /// Both budgets start at 100 and change only while State is 0.
        /// </summary>
        private int checkCount = 100;
        private int retryCount = 100;

        internal LicenseManager()
        {
            // First callback after 10 hours. The one-minute period has no lasting effect, because
            // OnTimeout disposes the timer on its first run.
            this.timer = new Timer(this.OnTimeout, null, new TimeSpan(10, 0, 0), new TimeSpan(0, 1, 0));
            this.holder = new LicenseHolder();
        }

        /// <summary>
        /// Runs on a thread-pool thread. Disposing the timer and nulling the field is what marks a
        /// State 0 manager as timed out.
        /// </summary>
        private void OnTimeout(object state)
        {
            this.timer.Dispose();
            this.timer = null;
        }

        /// <summary>
        /// The value is stored before the key because assigning a different key raises
        /// StatusChanged, so handlers already see the new value. Assigning an equal key raises
        /// nothing.
        /// </summary>
        public void SetLicense(string key, object value)
        {
            this.holder.LicenseValue = value;
            this.holder.LicenseKey = key;
        }

        internal bool IsInternalLicense(string key)
        {
            // Ordinal, case-sensitive prefix match against a fixed marker; a null key returns
            // false instead of throwing.
            return key != null && key.StartsWith("GrapeCity-Internal-License,", StringComparison.Ordinal);
        }

        /// <summary>
        /// Returns false for any object that is not an Assembly and for an assembly whose name
        /// carries no public key token. Otherwise it packs the token into one number and tests that
        /// number against a fixed set.
        /// </summary>
        internal bool IsTrustedAssembly(object a)
        {
            Assembly assembly;
            assembly = a as Assembly;

            if (assembly == null)
            {
                return false;
            }

            byte[] token;
            token = assembly.GetName().GetPublicKeyToken();
            ulong key;
            key = 0ul;

            if (token == null)
            {
                return false;
            }

            // Big-endian packing: each byte shifts the earlier ones up by 8 bits, so the token
            // {0x01, 0x02} gives 0x0102 = 258. An 8-byte token fills the ulong exactly; any byte
            // past the eighth pushes the first ones out.
            for (int index = 0; index < token.Length; index++)
            {
                key = (key << 8) | token[index];
            }

            // The set is built again on every call, and only an exact match of the packed value
            // passes.
            return new HashSet<ulong>() {
                8757299328925775578ul,
                10685601461268105732ul,
                15833087347736823688ul,
                11201956651387526890ul,
                14720410619921146879ul,
                7968347106218921853ul,
                15374571409480962149ul,
                10840446220860768533ul
            }.Contains(key);
        }

        /// <summary>
        /// Only State 0 spends the budget, and there is no lower bound, so repeated calls keep the
        /// counter going further below zero.
        /// </summary>
        public void DecreaseCheckCount()
        {
            if (this.State == 0)
                this.checkCount--;
        }

        /// <summary>
        /// The guard reads the counter before the increment, so the counter can reach 101 at most:
        /// at 100 the check passes and it becomes 101, and at 101 it stops.
        /// </summary>
        public void IncreaseCheckCount()
        {
            if (this.State == 0 && this.checkCount <= 100)
                this.checkCount++;
        }

        /// <summary>
        /// Spends one retry, only in State 0 and with no lower bound.
        /// </summary>
        public void DecreaseRetryCount()
        {
            if (this.State == 0)
                this.retryCount--;
        }

        /// <summary>
        /// Same cap as IncreaseCheckCount: the counter can climb to 101 at most.
        /// </summary>
        public void IncreaseRetryCount()
        {
            if (this.State == 0 && this.retryCount <= 100)
                this.retryCount++;
        }

        /// <summary>
        /// Holds the key, the validated LicenseInfo and a cached expiry result. The validator it
        /// builds reports through OnValidated, and LicenseManager reads LicenseType,
        /// IsExpiredByDate and IsInvalid from it.
        /// </summary>
        private class LicenseHolder : LicenseBase
        {
            private string licenseKey;
            private readonly LicenseValidator validator;
            private LicenseInfo info;
            private DateTime expiryDate;
            /// <summary>
            /// Three-valued cache: null means compare against expiryDate on the next read, while
            /// true and false are returned as they are.
            /// </summary>
            private bool? isExpired;
            private bool isInvalid;
            private EventHandler statusChanged;
            private object licenseValue;

            public event EventHandler StatusChanged
            {
                // Lock-free subscribe: reads the delegate, builds the combined one and swaps it in
                // only if the field still holds what was read. If another thread changed the field
                // in between, the loop retries with the newer delegate.
                add
                {
                    EventHandler m = this.statusChanged;
                    EventHandler n;

                    do
                    {
                        n = m;
                        EventHandler p = (EventHandler)Delegate.Combine(n, value);
                        m = Interlocked.CompareExchange<EventHandler>(ref this.statusChanged, p, n);
                    } while (m != n);
                }
                // Mirror of add, using Delegate.Remove; removing a handler that is not subscribed
                // leaves the delegate unchanged.
                remove
                {
                    EventHandler m = this.statusChanged;
                    EventHandler n;

                    do
                    {
                        n = m;
                        EventHandler p = (EventHandler)Delegate.Remove(n, value);
                        m = Interlocked.CompareExchange<EventHandler>(ref this.statusChanged, p, n);
                    } while (m != n);
                }
            }

            public string LicenseKey
            {
                get
                {
                    return this.licenseKey;
                }
                set
                {
                    // String != compares contents, so assigning an equal key does nothing. Only a
                    // real change, including one to or from null, stores the key and notifies.
                    if (value != this.licenseKey)
                    {
                        this.licenseKey = value;
                        // With no subscribers the new key is only stored.
                        if (this.statusChanged != null)
                        {
                            this.statusChanged(this, EventArgs.Empty);
                        }
                    }
                }
            }

            public string ProductId => "BWY4";

            public string Host => "localhost";

            /// <summary>
            /// With no validated info the type is b, which State maps to 0; otherwise the info's oo
            /// field is returned as it is.
            /// </summary>
            public LicenseStatus LicenseType => this.info switch
            {
                null => LicenseStatus.b,
                _ => this.info.oo
            };

            /// <summary>
            /// Returns the cached flag when it is set. Otherwise the key is not expired while info
            /// exists and today is on or before expiryDate; that false is not cached, so each read
            /// repeats the comparison. Once the date has passed, or when there is no info, true is
            /// cached and returned from then on.
            /// </summary>
            public bool IsExpiredByDate
            {
                get
                {
                    if (this.isExpired != null)
                        return this.isExpired.Value;
                    if (this.info != null && DateTime.Compare(DateTime.Today, this.expiryDate) <= 0)
                        return false;
                    this.isExpired = true;
                    return true;
                }
            }

            public bool IsInvalid => this.isInvalid;

            public object LicenseValue
            {
                get
                {
                    return this.licenseValue;
                }
                set
                {
                    this.licenseValue = value;
                }
            }

            public LicenseHolder()
            {
                // The validator receives two key providers, OnValidated as its callback and a
                // trusted-assembly predicate that forwards to
                // LicenseManager.Instance.IsTrustedAssembly.
                this.validator = new LicenseValidator(this, static a => new KeyInfo("Sample", "A1"), static a => new PublicKeyInfo("udkL9Yp1FotxuamEH+R9r8x1w+WEwB6VjhIzoMGRXA92JHCz6MuR9WSVqfcD3bUpntAbqh1JTAScsNkhg3GWoBxkKhtLiwbl2SmP3dSsoQkJAjN00VtAt1iwxrW3olSyN0avlGf49WB6dsgdIV/pF+u2i4fq7i4I653uF8EAYRPtpC+pAccVqgL68P+ojNDb0SUwjCVU/gQ7lv3HXPYH4A70qoovgIjw38LUlFibQ0ba+fRui9xYwdmVa14Inqo0NhcFdXnMx4OGPhQdv9jwbNvheMwHkSDgEESPrlRpSudvNHeFTLdYf81sIXKgVvRCkFBS0Qvm17fooIgth8vuDS==", "AQAB"), new Action<bool, Func<LicenseInfo>>(this.OnValidated), static a => LicenseManager.Instance.IsTrustedAssembly(a));
            }

            /// <summary>
            /// getInfo runs first, so info is always replaced. On failure, info is kept only when
            /// oo is not a, `or` is non-empty and op is set, and the key is then cached as expired.
            /// Every other failure clears info, and an empty `or` also sets isInvalid. On success,
            /// oq sets a date oq days from today; without oq the key never expires by date.
            /// </summary>
            private void OnValidated(bool isValid, Func<LicenseInfo> getInfo)
            {
                this.info = getInfo();
                if (!isValid)
                {
                    if (this.info.oo != LicenseStatus.a)
                    {
                        if (string.IsNullOrEmpty(this.info.or)) {
                            this.info = null;
                            this.isInvalid = true;
                        }
                        else if (this.info.op) {
                            this.isExpired = true;
                        }
                        else {
                            this.info = null;
                        }
                    }
                    else
                    {
                        this.info = null;
                    }
                }
                else if (this.info.oq.HasValue)
                {
                    // For example, oq = 30 puts expiryDate 30 days after today. Resetting
                    // isExpired to null makes IsExpiredByDate compare against that date instead of
                    // returning an earlier cached answer.
                    this.expiryDate = DateTime.Today.AddDays(this.info.oq.Value);
                    this.isExpired = null;
                }
                else
                {
                    this.isExpired = false;
                }
            }
        }
    }

    /// <summary>
    /// A plain cell record. The repeat and outline counts start at 1 and the spans at 0, and the
    /// explicit ITableFieldInfo members read their values straight from the fields below.
    /// </summary>
    internal class CellData : ITableFieldInfo
    {
        public int Row;
        public int Column;
        int ITableFieldInfo.FirstRow => Row;
        int ITableFieldInfo.LastRow => Column;
        public int RowRepeat = 1, ColumnRepeat = 1, RowOutline = 1, ColumnOutline = 1;
        public int RowSpan, ColumnSpan;
        public bool Flag;
        public object Value;
        public CellFormat4 Border;
        public CellStyleOptions Hyperlink;
        public DataBarRule Comment;
        public IconSetSpec? ValueType;
        object ITableFieldInfo.FirstValue => Value;
        object ITableFieldInfo.LastValue => Border;
        object ITableFieldInfo.TotalValue => Comment;
        /// <summary>
        /// A null IconSetSpec? yields a null object; otherwise the value is boxed and returned.
        /// </summary>
        object ITableFieldInfo.CaptionValue => ValueType == null? (object)null : ValueType;
        public CellPicture2 Picture;
        public string Text;
        public bool IsLocked;
        object ITableFieldInfo.DefaultValue => Picture;
        string ITableFieldInfo.Name => Text;
        bool ITableFieldInfo.IsCalculated => IsLocked;
        public GrapeCity.Documents.Excel.AutoIo.Styles.CellStyle Style;
        public CellFormatInfo Validation;
        public CellFormat2 Format;
        public EncryptionSettings Protection;
    }

    /// <summary>
    /// A sheet's dimensions, a two-dimensional cell grid and four format lists, with no behaviour
    /// of its own.
    /// </summary>
    internal class SheetData
    {
        public int RowCount, ColumnCount;
        public CellData[,] Cells;
        public CellFormatList<CellFormat4> LineFormats;
        public CellFormatList<SortFormat> NamedRanges;
        public CellFormatList<BorderLine> Tables;
        public CellFormatList<BorderLine> SharedTables;
    }

    /// <summary>
    /// Sheet-level flags bound to one worksheet. IsActive and AutoFilter start true and Calc starts
    /// as a fresh CalculationSettings.
    /// </summary>
    internal class WorksheetSettings
    {
        private Worksheet2 worksheet;

        public bool ShowHeaders;
        public bool ShowGridlines, IsHidden, IsSelected, IsTabSelected;
        public bool IsActive = true;
        public bool AutoFilter = true;
        public string Name, Title;
        public ThemeColor2 Sheet;
        public ViewSettings View;
        public CalculationSettings Calc = new CalculationSettings();

        /// <summary>
        /// View is created bound to the same worksheet here, while Calc already came from its field
        /// initializer.
        /// </summary>
        public WorksheetSettings(Worksheet2 a)
        {
            this.worksheet = a;
            this.View = new ViewSettings(worksheet);
        }

        /// <summary>
        /// MemberwiseClone copies every field. View and Calc are then replaced with their own
        /// copies, with View rebound to a, so changing the clone's view or calculation flags leaves
        /// the source unchanged. Fields not replaced here, such as Sheet, keep what MemberwiseClone
        /// copied.
        /// </summary>
        public WorksheetSettings Clone(Worksheet2 a)
        {
            WorksheetSettings clone = (WorksheetSettings)this.MemberwiseClone();
            clone.worksheet = a;
            // A null View or Calc stays null in the clone instead of causing an exception.
            if (this.View != null)
                clone.View = this.View.Clone(a);
            if (this.Calc != null)
                clone.Calc = this.Calc.Clone();
            return clone;
        }
    }

    internal class ViewSettings
    {
        private Worksheet2 worksheet;

        public bool ShowFormulas, ShowGridlines = true;
        /// <summary>
        /// Header visibility is not stored in this object but on the worksheet's Rows and Columns
        /// objects, so every ViewSettings bound to the same worksheet reads the same value.
        /// </summary>
        public bool ShowRowHeaders
        {
            get => worksheet.Rows.an;
            set => worksheet.Rows.an = value;
        }

        public bool ShowColumnHeaders
        {
            get => worksheet.Columns.an;
            set => worksheet.Columns.an = value;
        }

        public ViewSettings(Worksheet2 a)
        {
            this.worksheet = a;
        }

        /// <summary>
        /// After the member-wise copy only the worksheet is swapped. The header flags then follow
        /// the new sheet's Rows and Columns, while ShowFormulas and ShowGridlines carry over as
        /// copied values.
        /// </summary>
        public ViewSettings Clone(Worksheet2 a)
        {
            ViewSettings clone = (ViewSettings)this.MemberwiseClone();
            clone.worksheet = a;
            return clone;
        }
    }

    internal class CalculationSettings
    {
        public bool Recalculate;
        /// <summary>
        /// AutoCalculate starts true and Recalculate false; Clone copies both as values.
        /// </summary>
        public bool AutoCalculate = true;

        public CalculationSettings Clone()
        {
            return (CalculationSettings)this.MemberwiseClone();
        }
    }

    internal class ViewOptionsCollection
    {
        private readonly Worksheet2 worksheet;

        public List<ViewOptions> Items = new List<ViewOptions>();

        public ViewOptionsCollection(Worksheet2 a)
        {
            this.worksheet = a;
        }

        /// <summary>
        /// Each ViewOptions is cloned against the new worksheet into a fresh list, so adding or
        /// removing entries on one side leaves the other side unchanged.
        /// </summary>
        public ViewOptionsCollection Clone(Worksheet2 a)
        {
            ViewOptionsCollection clone = new ViewOptionsCollection(a);
            foreach (ViewOptions l in this.Items)
            {
                clone.Items.Add(l.Clone(a));
            }

            return clone;
        }
    }

    internal partial class ViewOptions
    {
        private Worksheet2 worksheet;
        private IntPoint topLeft;
        private ViewMode viewMode;
        private int zoom = 100;

        public bool ShowRuler, ShowFormulaBar, Visible = true;
        private bool? printGridlines, printHeadings;

        /// <summary>
        /// Whether the view shows the gridlines: the sheet's own flag (Worksheet2.ShowGridlines); g is
        /// the letter the model and the writers read it by.
        /// </summary>
        public bool ShowGridlines
        {
            get => this.worksheet.ShowGridlines;
            set => this.worksheet.ShowGridlines = value;
        }

        public bool g
        {
            get => this.ShowGridlines;
            set => this.ShowGridlines = value;
        }

        /// <summary>
        /// Whether the gridlines take the automatic colour (ShowComments, defaultGridColor); the
        /// writers and the PDF export read it as o.
        /// </summary>
        public bool o
        {
            // The accessor reads and writes ShowComments, so o and ShowComments always hold the
            // same value.
            get => this.ShowComments;
            set => this.ShowComments = value;
        }

        /// <summary>Whether the window is protected (windowProtection; e), as the workbook's protection sets it.</summary>
        public bool WindowProtection;

        public bool e
        {
            get => this.WindowProtection;
            set => this.WindowProtection = value;
        }

        /// <summary>Whether the sheet's tab is selected (tabSelected; l), as the workbook's active sheet sets it.</summary>
        public bool TabSelected;

        public bool l
        {
            get => this.TabSelected;
            set => this.TabSelected = value;
        }

        public bool? PrintGridlines
        {
            get => printGridlines;
            set => printGridlines = value;
        }

        public bool? PrintHeadings
        {
            get => printHeadings;
            set => printHeadings = value;
        }

        public bool ShowScrollBars = true;
        public bool ShowPageBreaks, ShowZeroValues;

        /// <summary>
        /// True when either kind of header is shown; for example, row headers on and column headers
        /// off reads true. The setter writes both flags, so assigning false hides both kinds.
        /// </summary>
        public bool ShowHeaders
        {
            get => this.ShowRowHeaders || this.ShowColumnHeaders;
            set
            {
                this.ShowRowHeaders = value;
                this.ShowColumnHeaders = value;
            }
        }

        public bool ShowTabs = true;
        public bool ShowOutline = true;
        public bool ShowComments = true;
        public bool ShowObjects = true;

        /// <summary>The top-left cell of the view (Margins) under the name the public sheet sets it by.</summary>
        public IntPoint TopLeft
        {
            get { return this.Margins; }
            set { this.Margins = value; }
        }

        /// <summary>
        /// Reads and writes the same stored corner as TopLeft.
        /// </summary>
        public IntPoint Margins
        {
            get
            {
                // With no pane, or a pane whose State is the default value, the stored corner is
                // moved forward to the next visible row (X) and the next visible column (Y) and
                // written back, so reading this property can change topLeft.
                if (this.Pane == null || this.Pane.State == default(PaneType))
                {
                    this.topLeft.X = this.worksheet.Rows.GetNextVisibleRow(this.topLeft.X);
                    this.topLeft.Y = this.worksheet.Columns.GetNextVisibleRow(this.topLeft.Y);
                }

                return this.topLeft;
            }
            // A frozen pane keeps the value in Pane.FreezeOffset. Any other pane state, or no
            // pane, stores it in topLeft.
            set
            {
                if (this.Pane != null && this.Pane.State == PaneType.Frozen)
                    this.Pane.FreezeOffset = value;
                else
                    this.topLeft = value;
            }
        }

        public int ZoomScale, ZoomScaleNormal;
        public bool ShowFormulas = true;
        public bool ShowNotes = true;
        public ColorValue Scaling = ColorValue.mre;
        public bool ShowRowHeaders = true;
        public bool ShowColumnHeaders = true;
        public int RowHeight = 64;
        public int NormalZoom = 100, PageBreakZoom = 60, PageLayoutZoom = 100;
        public int ZoomScaleLayout;
        public bool UseDefaults = true;
        public PaneSettings Pane;
        public List<Selection2> Selections = new List<Selection2>();
        public List<ExtensionSettings> Extensions = new List<ExtensionSettings>();
        private bool isInitialized;

        public ViewOptions(Worksheet2 a)
        {
            this.worksheet = a;
        }

        /// <summary>
        /// After MemberwiseClone, the pane, each Selection2 and each ExtensionSettings get their
        /// own copies in new lists, and worksheet is rebound to a. Value fields, including the
        /// per-mode zooms and isInitialized, carry over unchanged.
        /// </summary>
        public ViewOptions Clone(Worksheet2 a)
        {
            ViewOptions clone = (ViewOptions)this.MemberwiseClone();
            clone.worksheet = a;
            if (this.Pane != null)
                clone.Pane = this.Pane.Clone();
            clone.Selections = new List<Selection2>();
            foreach (Selection2 selection in this.Selections)
            {
                clone.Selections.Add(selection.Clone());
            }

            clone.Extensions = new List<ExtensionSettings>();
            foreach (ExtensionSettings extension in this.Extensions)
            {
                clone.Extensions.Add(extension.Clone());
            }

            return clone;
        }

        public ViewMode ViewMode
        {
            get => this.viewMode;
            // Only a real change does any work: it clears UseDefaults and loads the new mode's
            // stored zoom. For example, with NormalZoom 100 and PageBreakZoom 60, switching from
            // Normal to PageBreakPreview makes Zoom read 60.
            set
            {
                if (this.viewMode != value)
                {
                    this.viewMode = value;
                    this.UseDefaults = false;
                    this.UpdateZoom();
                }
            }
        }

        private void UpdateZoom()
        {
            // A ViewMode other than these three leaves zoom as it was.
            switch (this.ViewMode)
            {
                case ViewMode.Normal:
                    this.zoom = this.NormalZoom;
                    break;
                case ViewMode.PageBreakPreview:
                    this.zoom = this.PageBreakZoom;
                    break;
                case ViewMode.PageLayout:
                    this.zoom = this.PageLayoutZoom;
                    break;
            }
        }

        public int Zoom
        {
            get => this.zoom;
            // Writes both the live zoom and the current mode's slot, so switching away and back
            // restores it. For example, set 150 in Normal, switch to PageLayout (100), then back
            // to Normal, and Zoom reads 150 again. UseDefaults is cleared even when the value is
            // unchanged.
            set
            {
                this.zoom = value;
                this.UseDefaults = false;
                switch (this.ViewMode)
                {
                    case ViewMode.Normal:
                    {
                        this.NormalZoom = value;
                        break;
                    }
                    case ViewMode.PageBreakPreview:
                    {
                        this.PageBreakZoom = value;
                        break;
                    }
                    case ViewMode.PageLayout:
                    {
                        this.PageLayoutZoom = value;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the live zoom without touching UseDefaults or any per-mode slot, so the next
        /// ViewMode change replaces it with that mode's slot.
        /// </summary>
        public void SetZoomRaw(int a)
        {
            this.zoom = a;
        }

        /// <summary>
        /// Sets the mode without clearing UseDefaults or reloading zoom, so zoom keeps whatever it
        /// already held.
        /// </summary>
        public void SetViewModeRaw(ViewMode a)
        {
            this.viewMode = a;
        }

        internal int ScrollLeft
        {
            get
            {
                if (Pane.FrozenRows != 0)
                    return Pane.FrozenRows + Margins.Y;
                return 0;
            }
        }

        internal int ScrollTop
        {
            get
            {
                if (Pane.FrozenColumns != 0)
                    return Pane.FrozenColumns + Margins.X;
                return 0;
            }
        }

        public bool IsInitializedFlag
        {
            get => isInitialized;
            set => isInitialized = value;
        }
    }

    internal class PaneSettings
    {
        public int FrozenRows, FrozenColumns;
        public IntPoint FreezeOffset;
        /// <summary>
        /// A new pane starts anchored at TopLeft, with no frozen rows or columns and the default
        /// State.
        /// </summary>
        public PaneRegion Anchor = PaneRegion.TopLeft;
        public PaneType State;

        /// <summary>The active pane (the region that has the selection), as the sheet API names it.</summary>
        public PaneRegion ActivePane
        {
            // ActivePane and Anchor are the same stored value.
            get { return this.Anchor; }
            set { this.Anchor = value; }
        }

        /// <summary>
        /// A member-wise copy; ViewOptions.Clone and SheetView2.Clone use it to give each clone its
        /// own PaneSettings object.
        /// </summary>
        public PaneSettings Clone()
        {
            return (PaneSettings)this.MemberwiseClone();
        }
    }

    internal class Selection2
    {
        public PaneRegion Anchor;
        public IntPoint ActiveCell;
        public int ActiveIndex;

        /// <summary>
        /// A new selection starts with one range, the single cell at row 0, column 0, and its
        /// RangeType is MultiRange.
        /// </summary>
        public List<CellRange5> Ranges = new List<CellRange5>() {
            new CellRange5() {
                Row = 0,
                Column = 0,
                RowCount = 1,
                ColumnCount = 1
            }
        };

        public SelectionType RangeType = SelectionType.MultiRange;
        public CellScope Scope;

        /// <summary>The active cell (ActiveCell) under the name the public sheet sets it by.</summary>
        public IntPoint SelectedRange
        {
            get { return this.ActiveCell; }
            set { this.ActiveCell = value; }
        }

        /// <summary>The index of the range that holds the active cell (ActiveIndex), as the public sheet sets it.</summary>
        public int SelectedCellType
        {
            get { return this.ActiveIndex; }
            set { this.ActiveIndex = value; }
        }

        /// <summary>The selected ranges (Ranges), as the public sheet reads and sets them.</summary>
        public List<CellRange5> SelectedRanges
        {
            get { return this.Ranges; }
            set { this.Ranges = value; }
        }

        /// <summary>
        /// The clone gets a new Ranges list, so adding or removing ranges on one side leaves the
        /// other list alone; the CellRange5 elements themselves are added as they are.
        /// </summary>
        public Selection2 Clone()
        {
            Selection2 clone = (Selection2)this.MemberwiseClone();
            clone.Ranges = new List<CellRange5>();
            foreach (CellRange5 range in this.Ranges)
            {
                clone.Ranges.Add(range);
            }

            return clone;
        }

        public Selection2()
        {
            // Runs after the field initializers, so Ranges and RangeType are already filled when
            // Anchor is set.
            this.Anchor = PaneRegion.TopLeft;
        }
    }

    internal class ExtensionSettings
    {
        public bool ShowGrid, ShowLabels, IsVisible, IsLocked;
        public int Top, Left, Right, Bottom, RowIndex, ColumnIndex, RowSpan, ColumnSpan, SortOrder, Priority;
        public string Label;
        public Condition Filter;
        /// <summary>
        /// Alignment starts at TopLeft and Axis at AxisValues; the other fields start at their type
        /// defaults.
        /// </summary>
        public PaneRegion Alignment = PaneRegion.TopLeft;
        public PivotFieldPlacement Axis = PivotFieldPlacement.AxisValues;

        public ExtensionSettings Clone()
        {
            // A member-wise copy in which Filter alone gets its own Copy() when it is present.
            ExtensionSettings clone = (ExtensionSettings)this.MemberwiseClone();
            if (this.Filter != null)
                clone.Filter = this.Filter.Copy();
            return clone;
        }
    }

    internal class SheetViewCollection
    {
        private readonly Worksheet2 worksheet;

        public List<SheetView2> Views = new List<SheetView2>();

        public SheetViewCollection(Worksheet2 a)
        {
            this.worksheet = a;
        }

        /// <summary>
        /// Each SheetView2 is cloned against the new worksheet into a fresh list.
        /// </summary>
        public SheetViewCollection Clone(Worksheet2 a)
        {
            SheetViewCollection clone = new SheetViewCollection(a);
            foreach (SheetView2 view in this.Views)
            {
                clone.Views.Add(view.Clone(a));
            }

            return clone;
        }
    }

    internal class SheetView2
    {
        private Worksheet2 worksheet;
        /// <summary>
        /// Defaults: row height 64, zoom 100, active, and ruler, objects, notes and zeros shown.
        /// Gridlines, headers, outline, page breaks, comments and IsVisible start false.
        /// </summary>
        private int defaultRowHeight = 64;
        private bool showGridlines, showRowHeaders, showColumnHeaders;
        private string name;
        private bool showFormulas, isSelected;
        private bool isActive = true;
        private int zoom = 100;
        private bool isVisible, showOutline, showPageBreaks, showComments, showRuler = true, showObjects = true, showNotes = true, showZeros = true;
        private IntPoint position;
        private ViewMode viewMode;
        private AutoFilterColumn fill;

        public int DefaultRowHeight
        {
            get => this.defaultRowHeight;
            set => this.defaultRowHeight = value;
        }

        public bool ShowGridlines
        {
            get => this.showGridlines;
            set => this.showGridlines = value;
        }

        public bool ShowRowHeaders
        {
            get => this.showRowHeaders;
            set => this.showRowHeaders = value;
        }

        public bool ShowColumnHeaders
        {
            get => this.showColumnHeaders;
            set => this.showColumnHeaders = value;
        }

        public string Name
        {
            get => this.name;
            set => this.name = value;
        }

        public bool ShowFormulas
        {
            get => this.showFormulas;
            set => this.showFormulas = value;
        }

        public bool IsSelected
        {
            get => this.isSelected;
            set => this.isSelected = value;
        }

        public bool IsActive
        {
            get => this.isActive;
            set => this.isActive = value;
        }

        public bool IsVisible
        {
            get => this.isVisible;
            set => this.isVisible = value;
        }

        public int Zoom
        {
            get => this.zoom;
            set => this.zoom = value;
        }

        public bool ShowOutline
        {
            get => this.showOutline;
            set => this.showOutline = value;
        }

        public bool ShowPageBreaks
        {
            get => this.showPageBreaks;
            set => this.showPageBreaks = value;
        }

        public bool ShowComments
        {
            get => this.showComments;
            set => this.showComments = value;
        }

        public bool ShowRuler
        {
            get => this.showRuler;
            set => this.showRuler = value;
        }

        public bool ShowObjects
        {
            get => this.showObjects;
            set => this.showObjects = value;
        }

        public bool ShowNotes
        {
            get => this.showNotes;
            set => this.showNotes = value;
        }

        public bool ShowZeros
        {
            get => this.showZeros;
            set => this.showZeros = value;
        }

        public Visibility DisplayVisibility
        {
            get => this.displayVisibility;
            set => this.displayVisibility = value;
        }

        /// <summary>
        /// Starts as Visible.
        /// </summary>
        private Visibility displayVisibility = Visibility.Visible;

        public IntPoint Position
        {
            // Unlike ViewOptions.Margins, this getter normalizes whenever the pane is missing or
            // not frozen. It moves X to the next visible row and Y to the next visible column and
            // stores the result.
            get
            {
                if (this.Pane == null || this.Pane.State != PaneType.Frozen)
                {
                    this.position.X = this.worksheet.Rows.GetNextVisibleRow(this.position.X);
                    this.position.Y = this.worksheet.Columns.GetNextVisibleRow(this.position.Y);
                }

                return this.position;
            }
            // Routes the value the same way as ViewOptions.Margins: to FreezeOffset for a frozen
            // pane, otherwise to position.
            set
            {
                if (this.Pane != null && this.Pane.State == PaneType.Frozen)
                    this.Pane.FreezeOffset = value;
                else
                    this.position = value;
            }
        }

        public ViewMode ViewMode
        {
            get => this.viewMode;
            set => this.viewMode = value;
        }

        public AutoFilterColumn Fill
        {
            get => this.fill;
            set => this.fill = value;
        }

        private PaneSettings pane;

        public PaneSettings Pane
        {
            get => this.pane;
            set => this.pane = value;
        }

        private List<Annotation> annotations;

        public List<Annotation> Annotations
        {
            get => this.annotations;
            set => this.annotations = value;
        }

        private List<Annotation> overlays;

        public List<Annotation> Overlays
        {
            get => this.overlays;
            set => this.overlays = value;
        }

        private GridPrintOptions legend;

        public GridPrintOptions Legend
        {
            get => this.legend;
            set => this.legend = value;
        }

        private PictureShape axis;

        public PictureShape Axis
        {
            get => this.axis;
            set => this.axis = value;
        }

        private HeaderFooterOptions marker;

        public HeaderFooterOptions Marker
        {
            get => this.marker;
            set => this.marker = value;
        }

        private Gradient2 gradient;

        public Gradient2 Gradient
        {
            get => this.gradient;
            set => this.gradient = value;
        }

        private Selection2 selection;

        public Selection2 Selection
        {
            get => this.selection;
            set => this.selection = value;
        }

        public SheetView2(Worksheet2 a)
        {
            this.worksheet = a;
        }

        /// <summary>
        /// A member-wise copy, then a new pane and a new selection, with worksheet rebound to a.
        /// The Annotations and Overlays lists stay the same list objects in both views.
        /// </summary>
        public SheetView2 Clone(Worksheet2 a)
        {
            SheetView2 clone = (SheetView2)this.MemberwiseClone();
            clone.worksheet = a;
            if (this.Pane != null)
            {
                clone.Pane = this.Pane.Clone();
            }

            clone.Selection = this.Selection.Clone();
            return clone;
        }
    }

    internal partial class ProtectionSettings
    {
        private const int DefaultSpinCount = 100000;
        private const string DefaultHashAlgorithm = "SHA-512";
        public string PasswordVerifier;
        public bool IsPasswordSet, AllowFormatCells, AllowFormatColumns, AllowFormatRows, AllowInsertColumns, AllowInsertRows, AllowInsertHyperlinks, AllowDeleteColumns, AllowDeleteRows, AllowSort, AllowFilter, AllowPivot, AllowEditRanges = true, AllowSelectLocked, AllowSelectUnlocked, AllowObjects, AllowScenarios = true;
        public bool AllowPivotTables, AllowAutoFilter, AllowInsertCells, ProtectStructure;
        public int SpinCount = 100000;
        public string PasswordHash;
        public string PasswordSalt;
        public bool ProtectWindows, ProtectRecalc, ProtectSheet;
        public string HashAlgorithm = "SHA-512";

        /// <summary>
        /// True when every field it checks still holds the value Reset writes: AllowEditRanges and
        /// AllowScenarios true, the other flags false, the strings null, SpinCount 100000 and
        /// HashAlgorithm "SHA-512". ProtectSheet, ProtectStructure, ProtectRecalc and
        /// AllowInsertCells are checked by HasNoProtection instead.
        /// </summary>
        public bool IsDefault
        {
            get => PasswordVerifier == null && !IsPasswordSet && !AllowFormatCells && !AllowFormatColumns && !AllowFormatRows && !AllowInsertColumns && !AllowInsertRows && !AllowInsertHyperlinks && !AllowDeleteColumns && !AllowDeleteRows && !AllowSort && !AllowFilter && !AllowPivot && AllowEditRanges && !AllowSelectLocked && !AllowSelectUnlocked && !AllowObjects && AllowScenarios && SpinCount == 100000 && PasswordHash == null && PasswordSalt == null && !ProtectWindows && HashAlgorithm.Equals("SHA-512");
        }

        public bool HasNoProtection
        {
            // True when none of the four switches, sheet, structure, recalculation and cell
            // insertion, is on.
            get => !ProtectSheet && !ProtectStructure && !ProtectRecalc && !AllowInsertCells;
        }

        /// <summary>
        /// Every field is a string, bool or int, so the member-wise copy leaves nothing mutable
        /// shared between source and clone, since strings cannot change.
        /// </summary>
        public ProtectionSettings Clone()
        {
            return (ProtectionSettings)this.MemberwiseClone();
        }

        public bool VerifyPassword(string a)
        {
            // Hands the stored verifier, algorithm, salt, spin count and hash to PasswordHashing,
            // which decides which of them the password is checked against.
            return PasswordHashing.VerifyPassword(a, this.PasswordVerifier, this.HashAlgorithm, this.PasswordSalt, this.SpinCount, this.PasswordHash);
        }

        /// <summary>
        /// A fresh salt is drawn on every call and must be stored before hashing, because
        /// HashPassword is given PasswordSalt. The current HashAlgorithm and SpinCount are used, so
        /// set those first. PasswordVerifier and IsPasswordSet are left unchanged.
        /// </summary>
        public void SetPassword(string a)
        {
            this.PasswordSalt = PasswordHashing.GenerateSalt();
            this.PasswordHash = PasswordHashing.HashPassword(a, this.HashAlgorithm, this.PasswordSalt, this.SpinCount);
        }

        /// <summary>
        /// Writes each listed field back to its initializer value; afterwards both IsDefault and
        /// HasNoProtection are true.
        /// </summary>
        public void Reset()
        {
			this.PasswordVerifier = null;
			this.IsPasswordSet = false;
			this.AllowFormatCells = false;
			this.AllowFormatColumns = false;
			this.AllowFormatRows = false;
			this.AllowInsertColumns = false;
			this.AllowInsertRows = false;
			this.AllowInsertHyperlinks = false;
			this.AllowDeleteColumns = false;
			this.AllowDeleteRows = false;
			this.AllowSort = false;
			this.AllowFilter = false;
			this.AllowPivot = false;
			this.AllowEditRanges = true;
			this.AllowSelectLocked = false;
			this.AllowSelectUnlocked = false;
			this.AllowObjects = false;
			this.AllowScenarios = true;
			this.SpinCount = 100000;
			this.PasswordHash = null;
			this.PasswordSalt = null;
			this.ProtectWindows = false;
			this.HashAlgorithm = "SHA-512";
			this.ProtectSheet = false;
			this.ProtectStructure = false;
			this.ProtectRecalc = false;
			this.AllowInsertCells = false;
        }
    }

    internal class ItemCollection
    {
        public bool IsEnabled;
        public List<Item> Items = new List<Item>();

        /// <summary>
        /// A deep copy: IsEnabled plus a clone of each Item in a new list.
        /// </summary>
        public ItemCollection Clone()
        {
            ItemCollection clone = new ItemCollection();
            clone.IsEnabled = this.IsEnabled;
            foreach (Item item in this.Items)
            {
                clone.Items.Add(item.Clone());
            }

            return clone;
        }
    }

    internal class Item
    {
        public string Name;
        public CellRangeList Format;
        public string Text, Description;

        /// <summary>
        /// The string fields are copied as references to immutable strings, and Format gets its own
        /// Clone when it is present.
        /// </summary>
        public Item Clone()
        {
            Item clone = (Item)this.MemberwiseClone();
            if (this.Format != null)
            {
                clone.Format = this.Format.Clone();
            }

            return clone;
        }
    }

    internal class DataPoint
    {
        public CellHorizontalAlignment Source;
        public PhoneticType Marker;
        /// <summary>
        /// Starts at -1 and stays there until something assigns it.
        /// </summary>
        public int Index = -1;
    }

    internal class StringList
    {
        /// <summary>
        /// A plain list of strings; setting IsSorted does not reorder Items.
        /// </summary>
        public bool IsSorted;
        public List<string> Items = new List<string>();
    }

    internal class FontSettings
    {
        public string FontName;
        public bool Bold, Italic, Underline, Strikethrough, Subscript, Superscript, Shadow, Outline, Condense;
    }

    internal class DataTable2
    {
        public string Name;
        /// <summary>
        /// A named list of rows; each DataRow2 keys its values by string.
        /// </summary>
        public List<DataRow2> Rows = new List<DataRow2>();
    }

    internal class DataRow2
    {
        public int Index;
        public bool IsHeader, IsTotal;
        public Dictionary<string, string> Values = new Dictionary<string, string>();
    }

    internal class ImageData
    {
        public GrapeCity.Documents.Excel.Drawing.OOModels.ImageSource2 ImageInfo;
        public string Source;
        public RepeatMode? Kind;
        public bool? HasAlpha;
        public string Uri;

        /// <summary>
        /// MemberwiseClone already copies Kind, HasAlpha and Uri. ImageInfo is replaced by the
        /// result of its a() when present, so a null ImageInfo stays null.
        /// </summary>
        public ImageData Clone()
        {
            ImageData clone = (ImageData)this.MemberwiseClone();
            if (ImageInfo != null)
                clone.ImageInfo = this.ImageInfo.a();
            clone.Kind = this.Kind;
            clone.HasAlpha = this.HasAlpha;
            clone.Uri = this.Uri;
            return clone;
        }

        /// <summary>
        /// Null or empty input changes nothing.
        /// </summary>
        public void ParseDataUrl(string a)
        {
            if (string.IsNullOrEmpty(a))
                return;
            int index;
            index = a.LastIndexOf(",", StringComparison.Ordinal);
            // A string lacking either the comma or the "base64" marker is kept as a plain URI.
            // Only one with both is decoded as a data URL.
            if (index == -1 || !a.Contains("base64"))
            {
                this.Uri = a;
            }
            else
            {
                byte[] data;
                index = a.LastIndexOf(",", StringComparison.Ordinal);
                // Only the text after the last comma is decoded. Invalid base64 makes
                // Convert.FromBase64String throw a FormatException.
                data = Convert.FromBase64String(a.Substring(index + 1));
                // An existing ImageInfo is reused and overwritten; only a missing one is created.
                // Uri is left as it was in this branch.
                if (ImageInfo == null)
                {
                    ImageInfo = new GrapeCity.Documents.Excel.Drawing.OOModels.ImageSource2();
                }

                byte[] header;
                header = new byte[4];
                // Only the first four decoded bytes go to DetectImageFormat. Fewer than four
                // decoded bytes make this copy throw IndexOutOfRangeException before d and c are
                // set.
                for (int j = 0; j < header.Length; j++)
                {
                    header[j] = data[j];
                }

                ImageFormat2 format = Worksheet2.DetectImageFormat(header);
                // The detected format and the full decoded byte array are stored together.
                ImageInfo.d = format;
                ImageInfo.c = data;
            }
        }
    }

    internal class LinkInfo
    {
        public int Index;
        public string Target;
        public DefinedNameKind Options;
        public string Text, Tooltip, AnchorCell, Location;
        public bool IsExternal;
    }

    /// <summary>
    /// Defaults: no selected index (-1), disabled, AutoRelease on and MaxSize 10. Entries and Ids
    /// have no setters, but they return the live collections, which can be changed in place.
    /// </summary>
    internal class ImageCache2
    {
        public int SelectedIndex { get => this.selectedIndex; set => this.selectedIndex = value; }
        private int selectedIndex = -1;
        public bool IsEnabled { get => this.isEnabled; set => this.isEnabled = value; }
        public List<Tuple<object, GrapeCity.Documents.Excel.Drawing.ImageType>> Entries
        {
            get => this.entries;
        }
        public bool IsLoaded { get => this.isLoaded; set => this.isLoaded = value; }
        public bool AutoRelease { get => this.autoRelease; set => this.autoRelease = value; }
        public Tuple<object, GrapeCity.Documents.Excel.Drawing.ImageType> Primary { get => this.primary; set => this.primary = value; }
        public Tuple<object, GrapeCity.Documents.Excel.Drawing.ImageType> Secondary { get => this.secondary; set => this.secondary = value; }
        public int MaxSize { get => this.maxSize; set => this.maxSize = value; }
        public HashSet<int> Ids
        {
            get => this.ids;
        }
        private bool isEnabled;
        private readonly List<Tuple<object, GrapeCity.Documents.Excel.Drawing.ImageType>> entries = new List<Tuple<object, GrapeCity.Documents.Excel.Drawing.ImageType>>();
        private bool isLoaded;
        private bool autoRelease = true;
        private Tuple<object, GrapeCity.Documents.Excel.Drawing.ImageType> primary, secondary;
        private int maxSize = 10;
        private readonly HashSet<int> ids = new HashSet<int>();
    }

    /// <summary>
    /// Only IsRequired starts true. Key and Salt keep whatever array is assigned, with no copy, so
    /// later changes to that array show through.
    /// </summary>
    internal class EncryptionSettings
    {
        public bool IsEncrypted { get => this.isEncrypted; set => this.isEncrypted = value; }
        public bool UseStrongEncryption { get => this.useStrongEncryption; set => this.useStrongEncryption = value; }
        public bool IsSigned { get => this.isSigned; set => this.isSigned = value; }
        public byte[] Key { get => this.key; set => this.key = value; }
        public bool HasKey { get => this.hasKey; set => this.hasKey = value; }
        public bool HasSalt { get => this.hasSalt; set => this.hasSalt = value; }
        public bool IsRequired { get => this.isRequired; set => this.isRequired = value; }
        public bool UseCompat { get => this.useCompat; set => this.useCompat = value; }
        public byte[] Salt { get => this.salt; set => this.salt = value; }
        private bool isEncrypted, isSigned, useStrongEncryption;
        private byte[] key;
        private bool useCompat;
        private byte[] salt;
        private bool hasKey, hasSalt, isRequired = true;
    }

    /// <summary>
    /// Holds the sheet regions and plain cell ranges for one worksheet; StartRow and StartColumn
    /// start at -1. The insert methods shift every region in place, and the delete methods also
    /// drop each region whose delete call returns true.
    /// </summary>
    internal class RangeCollection
    {
        private readonly Worksheet2 worksheet;

        private List<SheetRegion> ranges = new List<SheetRegion>();

        public List<SheetRegion> Ranges
        {
            get => this.ranges;
        }

        private int startRow = -1;

        public int StartRow
        {
            get => this.startRow;
            set => this.startRow = value;
        }

        private int startColumn = -1;

        public int StartColumn
        {
            get => this.startColumn;
            set => this.startColumn = value;
        }

        private List<CellRange5> cells = new List<CellRange5>();

        public List<CellRange5> Cells
        {
            get => this.cells;
        }

        public RangeCollection(Worksheet2 a)
        {
            this.worksheet = a;
        }

        /// <summary>
        /// Start indices are copied, each region is cloned against a, and each CellRange5 is
        /// rebuilt from its four values, so the clone's lists and ranges are new objects.
        /// </summary>
        public RangeCollection Clone(Worksheet2 a)
        {
            RangeCollection clone = new RangeCollection(a);
            clone.startRow = this.startRow;
            clone.startColumn = this.startColumn;
            foreach (SheetRegion region in this.ranges)
            {
                clone.ranges.Add(region.Clone(a));
            }

            foreach (CellRange5 range in this.cells)
            {
                clone.cells.Add(new CellRange5(range.Row, range.Column, range.RowCount, range.ColumnCount));
            }

            return clone;
        }

        /// <summary>
        /// Passes the row insertion to every region; none are removed.
        /// </summary>
        public void ApplyRowOffset(int row, int count)
        {
            foreach (SheetRegion region in this.ranges)
            {
                region.InsertRows(row, count);
            }
        }

        /// <summary>
        /// Regions are only collected during the first loop, and Remove runs after that loop ends,
        /// so Remove never runs while this.ranges is being enumerated. A List&lt;T&gt; changed
        /// inside foreach throws InvalidOperationException.
        /// </summary>
        public void RemoveWithinRows(int row, int count)
        {
            List<SheetRegion> removed = new List<SheetRegion>();
            foreach (SheetRegion region in this.ranges)
            {
                if (region.DeleteRows(row, count))
                    removed.Add(region);
            }

            foreach (SheetRegion region in removed)
            {
                region.Remove();
            }
        }

        /// <summary>
        /// Passes the column insertion to every region; none are removed.
        /// </summary>
        public void ApplyColumnOffset(int column, int count)
        {
            foreach (SheetRegion region in this.ranges)
            {
                region.InsertColumns(column, count);
            }
        }

        /// <summary>
        /// Column deletion, with the same collect-then-remove order as RemoveWithinRows.
        /// </summary>
        public void RemoveWithinColumns(int column, int count)
        {
            List<SheetRegion> removed = new List<SheetRegion>();
            foreach (SheetRegion region in this.ranges)
            {
                if (region.DeleteColumns(column, count))
                    removed.Add(region);
            }

            foreach (SheetRegion region in removed)
            {
                region.Remove();
            }
        }

        /// <summary>
        /// Passes the block and its shiftRows flag unchanged to every region; none are removed.
        /// </summary>
        public void ApplyRangeShift(int row, int column, int rowCount, int columnCount, bool shiftRows)
        {
            foreach (SheetRegion region in this.ranges)
            {
                region.InsertBlock(row, column, rowCount, columnCount, shiftRows);
            }
        }

        /// <summary>
        /// Block deletion, with the same collect-then-remove order; shiftRows is passed to each
        /// region unchanged.
        /// </summary>
        public void RemoveWithinRange(int row, int column, int rowCount, int columnCount, bool shiftRows)
        {
            List<SheetRegion> removed = new List<SheetRegion>();
            foreach (SheetRegion region in this.ranges)
            {
                if (region.DeleteBlock(row, column, rowCount, columnCount, shiftRows))
                    removed.Add(region);
            }

            foreach (SheetRegion region in removed)
            {
                region.Remove();
            }
        }
    }
}
