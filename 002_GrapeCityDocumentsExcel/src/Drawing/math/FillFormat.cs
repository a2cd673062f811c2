/*
 * Wraps one RunPropertiesModel from the OOModels namespace. TextRun.Clone calls this type's Clone
 * for its highlight field.
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class FillFormat
    {
        private GrapeCity.Documents.Excel.Drawing.OOModels.RunPropertiesModel format;

        public GrapeCity.Documents.Excel.Drawing.OOModels.RunPropertiesModel Format { get => format; set => format = value; }

        public FillFormat Clone()
        {
            FillFormat clone = (FillFormat)MemberwiseClone();
            // When format is null the clone keeps null. Otherwise the clone's format is replaced
            // by whatever format.a() returns.
            if (format != null)
            {
                clone.format = format.a();
            }
            return clone;
        }
    }
}
