/*
 * Stores a target string and an action string. Clone is only a MemberwiseClone, which is enough
 * because strings are immutable.
 */
namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    internal class ActionLink
    {
        private string target;
        private string action;

        public ActionLink Clone()
        {
            return (ActionLink)this.MemberwiseClone();
        }

        public string Target { get => this.target; set => this.target = value; }

        public string Action { get => this.action; set => this.action = value; }
    }
}
