/*
 * Holds optional margins for four sides and serializes only the sides that have a value. Nullable
 * ints let 0 differ from unset: Left = 0 writes "left": 0, while an untouched side is omitted.
 */
using Newtonsoft.Json.Linq;

namespace GrapeCity.Documents.Excel
{
    internal class QuietZone
    {
        int? _left;
        public int? Left
        {
            set { _left = value; }
            get { return _left; }
        }

        int? _right;
        public int? Right
        {
            set { _right = value; }
            get { return _right; }
        }

        int? _top;
        public int? Top
        {
            set { _top = value; }
            get { return _top; }
        }
        
        int? _bottom;
        public int? Bottom
        {
            set { _bottom = value; }
            get { return _bottom; }
        }

        public JObject ToJson()
        {
            var jobj = new JObject();

            if (Left.HasValue)
            {
                jobj["left"] = Left.Value;
            }
            if (Right.HasValue)
            {
                jobj["right"] = Right.Value;
            }
            if (Top.HasValue)
            {
                jobj["top"] = Top.Value;
            }
            if (Bottom.HasValue)
            {
                jobj["bottom"] = Bottom.Value;
            }

            // With no side set, this returns {}, which BarcodeBase still embeds.
            return jobj;
        }
    }
}
