using System;

namespace GrapeCity.Documents.Fields
{
    /// <summary>
    ///     Holds formatting parsing results and will give a new state with a string passed as an argument
    /// </summary>
    internal class SectionBuilder
    {
        /// <summary>
        /// Plus parsing result
        /// </summary>
        public string PositivePattern => _plusFormatExpression;

        /// <summary>
        /// Minus parsing result. null if none
        /// </summary>
        public string NegativePattern => _minusFormatExpression;

        /// <summary>
        /// Nil parsing result. null if none
        /// </summary>
        public string ZeroPattern => _nilFormatExpression;

        /// <summary>
        /// Indicates which holds the next state
        /// </summary>
        private enum SectionState
        {
            ExpectPositive,
            ExpectNegative,
            ExpectZero
        }

        private SectionState _state;

        /// <summary>
        /// Plus parsing result
        /// </summary>
        private string _plusFormatExpression;
        //
        // Properties
        //
        /// <summary>
        /// Minus parsing result. null if none
        /// </summary>
        private string _minusFormatExpression;
        /// <summary>
        /// Nil parsing result. null if none
        /// </summary>
        private string _nilFormatExpression;

        public SectionBuilder()
        {
            _state = SectionState.ExpectPositive;
        }

        /// <summary>
        /// Returns false if the input doesn't have more states anymore.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public bool AddSection(string str)
        {
            switch (_state)
            {
                case SectionState.ExpectPositive:
                    _plusFormatExpression = str;
                    _state = SectionState.ExpectNegative;
                    return true;
                case SectionState.ExpectNegative:
                    _minusFormatExpression = str;
                    _state = SectionState.ExpectZero;
                    return true;
                case SectionState.ExpectZero:
                    _nilFormatExpression = str;
                    return false;
                default:
                    throw new InvalidOperationException();
            }
        }
    }
}
