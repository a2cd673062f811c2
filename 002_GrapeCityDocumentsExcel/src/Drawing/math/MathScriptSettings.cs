/*
 * Holds a MathElementHolder under Start and a FillFormat under End, with StartValue and EndValue
 * as aliases over them. Clone is memberwise only, so the copy shares its Start and End objects
 * with the source.
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class MathScriptSettings
    {
        public MathElementHolder Start { get; set; }

        public MathElementHolder StartValue
        {
            get { return Start; }
            set { Start = value; }
        }

        public FillFormat End { get; set; }

        public FillFormat EndValue
        {
            get { return End; }
            set { End = value; }
        }

        public MathScriptSettings Clone()
        {
            var item = (MathScriptSettings)MemberwiseClone();
            return item;
        }
    }
}
