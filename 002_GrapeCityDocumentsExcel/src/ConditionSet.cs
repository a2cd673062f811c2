/*
 * Groups values, rule groups, group items and labels with a source string, and Clone copies all of
 * them into a new set.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal class ConditionSet
    {
        public List<CalcValue> Values = new List<CalcValue>();
        public List<RuleGroup> Rules = new List<RuleGroup>();
        public List<GroupItem> Groups = new List<GroupItem>();
        public List<LabelItem> Labels = new List<LabelItem>();
        public string Source;

        public ConditionSet Clone()
        {
            // Rules, groups and labels are cloned item by item, but the CalcValue entries are
            // added as the same objects, so both sets refer to them.
            ConditionSet clone = new ConditionSet();
            foreach (CalcValue item in Values)
            {
                clone.Values.Add(item);
            }
            foreach (RuleGroup item2 in Rules)
            {
                clone.Rules.Add(item2.Clone());
            }
            foreach (GroupItem item3 in Groups)
            {
                clone.Groups.Add(item3.Clone());
            }
            foreach (LabelItem item4 in Labels)
            {
                clone.Labels.Add(item4.Clone());
            }
            clone.Source = Source;
            return clone;
        }
    }
}
