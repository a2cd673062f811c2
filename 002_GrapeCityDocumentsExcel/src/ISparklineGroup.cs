using System.Collections;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents the spark line group of one row(column).
    /// </summary>
    public interface ISparklineGroup : IEnumerable
    {
        /// <summary>
        /// Gets the Sparkline object by index.
        /// </summary>
        /// <param name="index">Index of the Spark line object</param>
        ISparkline this[int index] { get;}

        /// <summary>
        /// Specify the axes of the sparkline group.
        /// </summary>
        ISparkAxes Axes { get;}

        /// <summary>
        /// Gets the number of Sparkline objects.
        /// </summary>
        int Count { get;}

        /// <summary>
        /// Specify the date range for the date axis.
        /// </summary>
        string DateRange { get; set; }

        /// <summary>
        /// Specify how blank cells are handled when sparkline displayed.
        /// </summary>
        DisplayBlanksAs DisplayBlanksAs { get; set; }

        /// <summary>
        /// Indicate whether the group displays hidden data or not.
        /// </summary>
        bool DisplayHidden { get; set; }

        /// <summary>
        /// Specify the line weight of the sparkline.
        /// </summary>
        double LineWeight { get; set; }

        /// <summary>
        /// Gets or sets the spark line location.
        /// </summary>
        IRange Location { get; set; }

        /// <summary>
        /// Specify the range(sourcedata) is plotted in row(rows) or column(columns).
        /// </summary>
        SparklineRowCol PlotBy { get; set; }

        /// <summary>
        /// Gets an ISparkPoints object.
        /// </summary>
        ISparkPoints Points { get; }

        /// <summary>
        /// Gets an IFormatColor object.
        /// </summary>
        IFormatColor SeriesColor { get; }

        /// <summary>
        /// Gets or sets the source data of the spark line.
        /// </summary>
        string SourceData { get; set; }

        /// <summary>
        /// Gets or sets the type of the <see cref="ISparklineGroup"/>.
        /// </summary>
        SparkType Type { get; set; }

        /// <summary>
        /// Deletes this group.
        /// </summary>
        void Delete();

        /// <summary>
        /// From the data of Json format, it fills the most of the members of this Object.
        /// </summary>
        void FromJson(string json);

        /// <summary>
        /// Returns the driving data transmitted on objects content Json format.
        /// </summary>
        string ToJson();

    }
}
