/*
 * Acts as a calc engine provider and returns a new FeatureBuilder on each request.
 */
namespace GrapeCity.Documents.Excel
{
    internal class FeatureFactory : ICalcEngineProvider
    {
        public FeatureFactory()
        {
        }
        public ICalcEngine GetCalcEngine()
        {
            return new FeatureBuilder();
        }
    }
}
