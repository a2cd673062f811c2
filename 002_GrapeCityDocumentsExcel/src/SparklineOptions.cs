using GrapeCity.Documents.Excel;
using Microsoft.Extensions.Logging;
namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Adds sparkline settings to a conditional format: the data and location ranges as text plus
    /// the show-hidden flag. The constructor sets the inherited rule type r to Sparkline and sets t
    /// to false. Clone casts the result of the base clone back to SparklineOptions and copies the
    /// three settings onto it.
    /// </summary>
    internal class SparklineOptions : ConditionalFormat2
    {
        private string dataRange;

        private string locationRange;

        private bool showHidden;

        public string DataRange
        {
            get
            {
                return dataRange;
            }

            set
            {
                dataRange = value;
            }
        }

        public string LocationRange
        {
            get
            {
                return locationRange;
            }

            set
            {
                locationRange = value;
            }
        }

        public bool ShowHidden
        {
            get
            {
                return showHidden;
            }

            set
            {
                showHidden = value;
            }
        }

        public SparklineOptions() : base()
        {
            r = ConditionalRuleType.Sparkline;
            t = false;
        }

        public override ConditionalFormat2 Clone()
        {
            // The cast needs base.Clone to return a SparklineOptions instance; any other type
            // would throw InvalidCastException here.
            SparklineOptions clone = (SparklineOptions)base.Clone();
            clone.DataRange = DataRange;
            clone.LocationRange = LocationRange;
            clone.ShowHidden = ShowHidden;
            return clone;
        }
    }
}
