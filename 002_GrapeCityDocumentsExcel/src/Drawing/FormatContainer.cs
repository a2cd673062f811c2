using System;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// A chart element with a format of its own (a series, a point): a node of the change-flag
    /// tree whose flags (one bit a value of T) mark the settings changed from their defaults
    /// (Dirty sets one, ResetSetting clears it again, IsSet tells whether any changed), with the element's
    /// format (c), made on first use by CreateDefaultFormat, loaded from (a) and written to (b)
    /// the chart part's shape properties.
    /// </summary>
    internal abstract class FormatContainer<T> : FlagNode<T>
    {
        /// <summary>The element's format, once made or set.</summary>
        protected ChartFillFormat StoredFormat;

        protected FormatContainer(IChildNode<T> parent)
            : base(parent)
        {
        }

        /// <summary>The element's format.</summary>
        public IChartFormat c
        {
            get { return this.StoredFormat ?? (this.StoredFormat = this.CreateDefaultFormat()); }
            set { this.StoredFormat = value as ChartFillFormat; }
        }

        /// <summary>Takes the element's format from the chart part's shape properties.</summary>
        public void LoadFormat(OOModels.AxisStyle model, DrawingContext2 context)
        {
            ((ChartFillFormat)this.c).LoadFromModel(model, context);
        }

        /// <summary>The element's format as the chart part's shape properties.</summary>
        public OOModels.AxisStyle BuildFormat(DrawingContext2 context, bool reuse = true)
        {
            return ((ChartFillFormat)this.c).ToModel(context, reuse);
        }

        /// <summary>The element's format as a new element has it: its line format.</summary>
        protected virtual ChartFillFormat CreateDefaultFormat()
        {
            return this.CreateLineFormat();
        }

        /// <summary>The element's line (and fill) format with its automatic colours.</summary>
        protected abstract ChartFillFormat CreateLineFormat();

        /// <summary>The setting is back at its default.</summary>
        public void ResetSetting(T setting)
        {
            this.ClearFlag(setting);
        }

        /// <summary>Whether any setting of the element (or, with inclParent, of those above) changed.</summary>
        public virtual bool IsSet(bool inclParent = false)
        {
            return this.HasChanges(inclParent);
        }

        /// <summary>Removes the element.</summary>
        public abstract void Delete();
    }

    /// <summary>The settings of a chart series that it tracks as changed from their defaults (one bit each).</summary>
    [Flags]
    internal enum FormatState
    {
        None = 0,
        MarkerSize = 1,
        MarkerStyle = 2,
        Has3DEffect = 4,
        InvertIfNegative = 8,
        Explosion = 16,
        PictureType = 32,
        PictureUnit = 64,
    }
}
