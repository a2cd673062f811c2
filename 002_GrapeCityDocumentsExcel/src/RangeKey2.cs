/*
 * Value-equality key for a (field, excolumn) range, letting two separately created instances find
 * the same dictionary entry.
 */
namespace GrapeCity.Documents.Excel
{
    internal class RangeKey2
    {
        private int _field, _excolumn;
        public RangeKey2(int field, int excolumn)
        {
            _field = field;
            _excolumn = excolumn;
        }
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var other = (RangeKey2)obj;

            return _field == other._field && _excolumn == other._excolumn;
        }

        /// <summary>
        /// Mixes both bounds so that ranges differing in either one tend to hash apart; Equals also
        /// requires the same runtime type.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = 755297355;
            hashCode = hashCode * -1521134295 + _field.GetHashCode();
            return hashCode * -1521134295 + _excolumn.GetHashCode();
        }
    }
}
