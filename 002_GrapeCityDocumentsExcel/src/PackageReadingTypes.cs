/*
 * Declares package extraction through try-style calls that take a password and hand the result
 * back through an out stream. Alongside it are IEEE 754 double constants, table style part names,
 * XML reader states and drawing relation kinds.
 */
using System;
using System.IO;


namespace GrapeCity.Documents.Excel
{
    internal interface IPackageExtractor
    {
        /// <summary>
        /// Both Try methods follow the Try pattern: the bool reports success, and C# requires the
        /// out stream to be assigned on every return, even on failure.
        /// </summary>
        bool TryExtractToMemory(Stream sourceStream, out MemoryStream stream, string password);


        bool TryExtractToStream(Stream inputStream, out Stream stream, string password);


        bool IsValidPackage(Stream inputStream);
    }


    internal static class DoubleConstants
    {
        #region Fields

        /// <summary>
        /// A double stores 52 explicit mantissa bits, so integers up to 2^53 are exact;
        /// MaxSafeIntegerPlusOne is 1 shifted left 53, which is 9007199254740992.
        /// </summary>
        internal const int MantissaBits = 52;

        internal const int MinBinaryExponent = -1023;

        /// <summary>
        /// The 11-bit exponent field holds 0 to 2047, and the unbiased exponent is the field minus
        /// 1023.
        /// </summary>
        internal const int MaxBiasedExponent = 2047;

        internal const int BiasedExponentBits = 63;

        internal const int MinDecimalExponentShift = -22;

        internal const int DecimalDigitsPerWord = 22;

        internal const int DecimalExponentBias = 23;

        internal const int MinPowerOfTenShift = -4;

        internal const ulong MaxSafeIntegerPlusOne = 1ul << 53;

        internal const int MaxDecimalExponent = 308;

        internal const int MinDecimalExponent = -342;

        #endregion
    }

    /// <summary>
    /// Members are numbered from 0 in order, 43 in all, from wholeTable at 0 to
    /// selectedTimeBlockSpace at 42.
    /// </summary>
    internal enum TableStylePart
    {
        wholeTable,
        headerRow,
        totalRow,
        firstColumn,
        lastColumn,
        firstRowStripe,
        secondRowStripe,
        firstColumnStripe,
        secondColumnStripe,
        firstHeaderCell,
        lastHeaderCell,
        firstTotalCell,
        lastTotalCell,
        firstSubtotalColumn,
        secondSubtotalColumn,
        thirdSubtotalColumn,
        firstSubtotalRow,
        secondSubtotalRow,
        thirdSubtotalRow,
        blankRow,
        firstColumnSubheading,
        secondColumnSubheading,
        thirdColumnSubheading,
        firstRowSubheading,
        secondRowSubheading,
        thirdRowSubheading,
        pageFieldLabels,
        pageFieldValues,
        unselectedItemWithData,
        unselectedItemWithNoData,
        selectedItemWithData,
        selectedItemWithNoData,
        hoveredUnselectedItemWithData,
        hoveredSelectedItemWithData,
        hoveredUnselectedItemWithNoData,
        hoveredSelectedItemWithNoData,
        selectionLabel,
        timeLevel,
        periodLabel1,
        periodLabel2,
        selectedTimeBlock,
        unselectedTimeBlock,
        selectedTimeBlockSpace,
    }

    /// <summary>
    /// Unknown is 0, Start 1 and End 2 by implicit numbering, so StartEnd is 3, and Start and End
    /// can be tested as bits.
    /// </summary>
    [Flags]
    internal enum ElementBoundary
    {
        Unknown,
        Start,
        End,
        StartEnd = Start | End,
    }


    internal enum XmlReadState
    {
        BeforeStart,

        ElementStart,

        ElementNameStart,

        ElementNameEnd,

        ElementEnding,

        ElementEnd,

        ElementContentStart,

        ElementContentEnd,

        NextElementStart,

        AttributeNameStart,

        AttributeNameEnd,

        AttributeContentStart,

        AttributeContentEnd,
    }

    internal enum DrawingRelationType
    {
        Chart,
        Blip,
        ChartUserShape,
        Hyperlink,
        ChartEx,
        ChartStyle,
        ChartColorStyle,
        DataChart,
    }
}
