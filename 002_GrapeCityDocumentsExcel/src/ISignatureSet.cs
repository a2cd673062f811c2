using System.Collections.Generic;
using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents a collection of the <see cref="ISignature"/>s in the current <see cref="IWorkbook"/>.
    /// </summary>
    public interface ISignatureSet : IReadOnlyList<ISignature>
    {
        /// <summary>
        /// Gets a boolean which indicates whether it is currently possible to add a signature line.
        /// </summary>
        bool CanAddSignatureLine { get; }

        /// <summary>
        /// Gets the parent <see cref="IWorkbook"/>.
        /// </summary>
        IWorkbook Parent { get; }

        /// <summary>
        /// Adds an non visible <see cref="ISignature"/> to the set.
        /// </summary>
        /// <returns>a signature</returns>
        ISignature AddNonVisibleSignature();

        /// <summary>
        /// Adds a <see cref="ISignature"/> to the set.
        /// </summary>
        /// <param name="worksheet">the <see cref="IWorksheet"/></param>
        /// <param name="left">The distance, in points, from the left edge of the shape to the left edge of column A.</param>
        /// <param name="top">The distance, in points, from the top edge of the shape to the top edge of row 1.</param>
        /// <param name="width">The width of the signature line shape.</param>
        /// <param name="height">The height of the signature line shape.</param>
        /// <returns>the signature line</returns>
        ISignature AddSignatureLine(IWorksheet worksheet, double left, double top, double width = 192, double height = 100.5);

        /// <summary>
        /// Gets or sets a value indicating whether the signature certificate validation should be skipped on exporting. 
        /// </summary>
        bool SkipCertificateValidationOnExporting { get; set; }
    }
}
