/*
 * Base for items holding one string Value that can be locked with IsReadOnly and that reports real
 * changes through ValueChanged.
 */
using System;

namespace GrapeCity.Documents.Excel.Forms
{
    public abstract class SelectorItem
    {
        private string _value;

        public string Value
        {
            get { return _value; }
            set
            {
                if (IsReadOnly)
                {
                    throw new InvalidOperationException("This element is read-only.");
                }
                // Uses ordinal string equality, so assigning "a" when Value is already "a" raises
                // nothing, while assigning "A" does.
                if (_value != value)
                {
                    _value = value;
                    ValueChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Internal path that skips both the read-only check and the ValueChanged event.
        /// </summary>
        internal void SetValue(string value)
        {
            _value = value;
        }

        internal event EventHandler ValueChanged;

        internal bool IsReadOnly { get; set; }

        protected SelectorItem()
        {
        }
    }
}
