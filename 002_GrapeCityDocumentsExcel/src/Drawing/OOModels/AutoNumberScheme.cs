/*
 * Enumerates forty-one automatic numbering schemes, each name joining a numeral family such as
 * alpha, arabic, roman, thai or hindi with a suffix such as ParenBoth, ParenR, Period, Plain or
 * Minus.
 */
namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    internal enum AutoNumberScheme
    {
        /// <summary>
        /// Ordinals follow declaration order from 0, so alphaLcParenBoth is 0 and hindiAlpha1Period
        /// is 40; inserting or reordering members shifts every later value.
        /// </summary>
        alphaLcParenBoth,
        alphaUcParenBoth,
        alphaLcParenR,
        alphaUcParenR,
        alphaLcPeriod,
        alphaUcPeriod,
        arabicParenBoth,
        arabicParenR,
        arabicPeriod,
        arabicPlain,
        romanLcParenBoth,
        romanUcParenBoth,
        romanLcParenR,
        romanUcParenR,
        romanLcPeriod,
        romanUcPeriod,
        circleNumDbPlain,
        circleNumWdBlackPlain,
        circleNumWdWhitePlain,
        arabicDbPeriod,
        arabicDbPlain,
        ea1ChsPeriod,
        ea1ChsPlain,
        ea1ChtPeriod,
        ea1ChtPlain,
        ea1JpnChsDbPeriod,
        ea1JpnKorPlain,
        ea1JpnKorPeriod,
        arabic1Minus,
        arabic2Minus,
        hebrew2Minus,
        thaiAlphaPeriod,
        thaiAlphaParenR,
        thaiAlphaParenBoth,
        thaiNumPeriod,
        thaiNumParenR,
        thaiNumParenBoth,
        hindiAlphaPeriod,
        hindiNumPeriod,
        hindiNumParenR,
        hindiAlpha1Period,
    }
}
