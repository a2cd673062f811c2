/*
 * Describes one function parameter: its expected type, whether it is optional or missing, and its
 * default value. Value returns the explicit value given to the constructor, or a fallback that
 * depends on the type when none was given.
 */
namespace GrapeCity.Documents.Excel
{
    internal class ParameterDescriptor
    {
        /// <summary>
        /// Stays null unless a non-null value is passed to the second constructor. For Number
        /// parameters it is stored as a double, so an int 1 becomes 1.0.
        /// </summary>
        private readonly object explicitValue;
        private ExpectedValueTypes type;
        private bool isOptional;
        private bool isMissing;

        public ExpectedValueTypes Type
        {
            get { return type; }
            private set { type = value; }
        }

        public object Value
        {
            get
            {
                if (explicitValue != null)
                {
                    return explicitValue;
                }

                // Fallbacks are 0.0 for Number, false for Logical, CalcError.None for Error, an
                // empty CalcValue for Element, and null for every other type.
                switch (Type)
                {
                    case ExpectedValueTypes.Number:
                        {
                            return 0.0;
                        }

                    case ExpectedValueTypes.Logical:
                        {
                            return false;
                        }

                    case ExpectedValueTypes.Error:
                        {
                            return CalcError.None;
                        }

                    case ExpectedValueTypes.Element:
                        {
                            return default(CalcValue);
                        }

                    default:
                        {
                            return null;
                        }
                }
            }
        }

        public bool IsOptional
        {
            get { return isOptional; }
            private set { isOptional = value; }
        }

        public bool IsMissing
        {
            get { return isMissing; }
            private set { isMissing = value; }
        }

        /// <summary>
        /// Leaves the parameter required, present and without an explicit value.
        /// </summary>
        public ParameterDescriptor(ExpectedValueTypes type)
        {
            Type = type;
        }

        public ParameterDescriptor(ExpectedValueTypes type, object value, bool isOptional = false, bool isMissing = false)
        {
            Type = type;
            IsOptional = isOptional;
            IsMissing = isMissing;
            if (value != null)
            {
                if (type == ExpectedValueTypes.Number)
                {
                    this.explicitValue = System.Convert.ToDouble(value);
                }
                else
                {
                    this.explicitValue = value;
                }
            }
        }
    }
}
