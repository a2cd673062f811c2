/*
 * Collects field text in two parallel buffers. Every append goes to both, but FlushTo empties only
 * _name into a run, so StatementString keeps all text since the last Reset while runs get only the
 * part not yet flushed.
 */
using System.Linq;
using System.Text;

namespace GrapeCity.Documents.Fields
{
    using GrapeCity.Documents.Word;

    internal class FieldTextBuilder
    {
        public string StatementString
        {
            get
            {
                return _value.ToString();
            }
        }

        public void FlushTo(Run run)
        {
            // Returns without touching the run when nothing was appended since the last flush, so
            // no empty text is added.
            if (_name.Length == 0)
                return;
            run.AddText(_name.ToString());
            _name.Clear();
        }

        public void Append(string s)
        {
            _name.Append(s);
            _value.Append(s);
        }

        public void AppendChar(char ch)
        {
            _name.Append(ch);
            _value.Append(ch);
        }

        StringBuilder _name = new StringBuilder();
        StringBuilder _value = new StringBuilder();

        /// <summary>
        /// Checks _value, so it stays false after FlushTo until Reset clears both buffers.
        /// </summary>
        public bool Empty
        {
            get
            {
                return _value.Length == 0;
            }
        }

        public void Reset()
        {
            _name.Clear();
            _value.Clear();
        }
    }
}
