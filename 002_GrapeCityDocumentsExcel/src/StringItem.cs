using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The phonetic part of a shared string: its text (a), its phonetic runs (b) and properties
    /// (c), under the writer's and the view's names Text, PhoneticRuns and PhoneticProperties
    /// (Properties).
    /// </summary>
    internal class StringItem
    {
        public string a;

        public List<PhoneticRun> b;

        public PhoneticProperties c;

        public string Text
        {
            get => a;
            set => a = value;
        }

        public List<PhoneticRun> PhoneticRuns
        {
            get => b;
            set => b = value;
        }

        public PhoneticProperties PhoneticProperties
        {
            get => c;
            set => c = value;
        }

        public PhoneticProperties Properties => c;
    }
}
