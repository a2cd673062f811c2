/*
 * Defines mutable holders used around pivot cache and calculation data. Every holder except
 * GridSpan has a Copy or Clone method that gives the copy its own lists and nested holders, while
 * strings and other object references stay shared. CellValue2 is a typed cell value whose Kind
 * picks which payload field is live. Its Equals and GetHashCode compare only that payload, so it
 * can serve as a dictionary or set key. Condition and ConditionItem likewise define field-by-field
 * equality with matching hashes. Copies chain downward, from TableOptions to SheetSection to
 * SectionColumn to ColumnFlag, and from SnapshotState to RowGroup to PivotTuple, so a copied
 * top-level holder can be edited without touching its source.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal class CellValue2 : IEquatable<CellValue2>
    {
        /// <summary>
        /// Selects the live payload: B for BoolValue, D for DateValue, E for ErrorValue, N for
        /// NumberValue and S for StringValue. M carries no payload and compares equal to any other
        /// M.
        /// </summary>
        public PivotAxisCode Kind;
        public bool BoolValue;
        public DateTime DateValue;
        public CalcError ErrorValue;
        public double NumberValue;
        public string StringValue;
        public string DisplayText;
        public int Index;
        public bool IsVolatile;
        public bool IsArray;
        /// <summary>
        /// When set on an S value, equality and hashing switch from the case-insensitive
        /// StringValue to the case-sensitive key from GetText. A value with a Reference never
        /// equals one without.
        /// </summary>
        public object Reference;
        /// <summary>
        /// When non-null, GetText returns this directly instead of composing a key from Reference.
        /// </summary>
        public string ReferenceKey;
        public bool IsNull;
        public int Row;
        public int Column;
        public bool IsReadOnly;
        public int SheetIndex;
        public bool IsError;
        public bool IsText;

        /// <summary>
        /// Boxes the payload that Kind selects. M and any unlisted kind both give null, so a null
        /// result does not tell M apart from those kinds.
        /// </summary>
        public object Value
        {
            get
            {
                switch (Kind)
                {
                    case PivotAxisCode.B:
                        return BoolValue;
                    case PivotAxisCode.D:
                        return DateValue;
                    case PivotAxisCode.E:
                        return ErrorValue;
                    case PivotAxisCode.M:
                        return null;
                    case PivotAxisCode.N:
                        return NumberValue;
                    case PivotAxisCode.S:
                        return StringValue;
                    default:
                        return null;
                }
            }
        }

        public override bool Equals(object obj)
        {
            // Anything that is not a CellValue2 becomes null through the as cast in the call below
            // and so compares unequal.
            if (obj == null)
                return false;

            return Equals(obj as CellValue2);
        }

        //hash using string comparison should be case insensitive
        private string _upperValue;

        /// <summary>
        /// Upper-cases StringValue with the invariant culture and caches the result, so "abc" and
        /// "ABC" hash alike, matching the OrdinalIgnoreCase comparison in Equals. An empty result
        /// is recomputed on each call, and non-S kinds give null.
        /// </summary>
        private string UpperValue
        {
            get
            {
                if (Kind != PivotAxisCode.S)
                    return null;

                if (string.IsNullOrEmpty(_upperValue))
                {
                    _upperValue = StringValue.ToUpperInvariant();
                }

                return _upperValue;
            }
        }

        /// <summary>
        /// Mixes Kind with the hash of the live payload, shifting Kind by a different amount for
        /// some kinds. Fields outside the payload, such as DisplayText, Row or IsReadOnly, take no
        /// part, which keeps the hash in step with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            switch (Kind)
            {
                case PivotAxisCode.B:
                    // XOR with -1 flips every bit of the shifted Kind for true, while false leaves
                    // it unchanged, so the two bool values never collide.
                    return ((int)Kind << 18) ^ (BoolValue ? -1 : 0);
                case PivotAxisCode.D:
                    return (int)Kind ^ DateValue.GetHashCode();
                case PivotAxisCode.E:
                    return ((int)Kind << 20) ^ ErrorValue.GetHashCode();
                case PivotAxisCode.N:
                    return ((int)Kind << 21) ^ NumberValue.GetHashCode();
                case PivotAxisCode.S:
                    // A referenced string hashes its GetText key ordinally and XORs in 1,
                    // mirroring the ordinal rule in Equals. If that key is null, it falls through
                    // to the upper-cased text, still marked with 1 so it stays apart from plain
                    // strings.
                    if (Reference != null)
                    {
                        var textValue = GetText();
                        if (textValue != null)
                            return (int)Kind ^ StringComparer.Ordinal.GetHashCode(textValue) ^ 1;
                    }

                    return (int)Kind ^ UpperValue.GetHashCode() ^ (Reference != null ? 1 : 0);
                default:
                    return Kind.GetHashCode();
            }
        }

        /// <summary>
        /// Values of different Kind are never equal. Within a kind only the payload is compared, so
        /// two cells at different Row, Column or SheetIndex holding the same number are equal.
        /// </summary>
        public bool Equals(CellValue2 other)
        {
            if (other == null)
                return false;

            if (Kind == other.Kind)
            {
                switch (Kind)
                {
                    case PivotAxisCode.B:
                        return BoolValue == other.BoolValue;
                    case PivotAxisCode.D:
                        // DateTime.Equals compares ticks, so two dates at the same tick count
                        // match even if their DateTimeKind differs.
                        return DateValue.Equals(other.DateValue);
                    case PivotAxisCode.E:
                        return ErrorValue == other.ErrorValue;
                    case PivotAxisCode.M:
                        return true;
                    case PivotAxisCode.N:
                        return NumberValue == other.NumberValue;
                    case PivotAxisCode.S:
                        // A referenced string never equals a plain one, even when both hold
                        // identical text.
                        if ((Reference != null) != (other.Reference != null))
                            return false;

                        if (Reference != null)
                        {
                            var textValue = GetText();
                            var otherTextValue = other.GetText();
                            // Ordinal comparison decides once either side has a key, so a null key
                            // against a non-null one is unequal. Only when both keys are null does
                            // the case-insensitive text comparison below decide.
                            if (textValue != null || otherTextValue != null)
                                return string.Equals(textValue, otherTextValue, StringComparison.Ordinal);
                        }

                        return string.Equals(StringValue, other.StringValue, StringComparison.OrdinalIgnoreCase);
                }
            }

            return false;
        }

        /// <summary>
        /// Builds the case-sensitive identity for referenced strings. ReferenceKey wins when set;
        /// otherwise CacheKeys composes a key from the identity key and the reference name of
        /// Reference.
        /// </summary>
        private string GetText()
        {
            if (ReferenceKey != null)
                return ReferenceKey;

            var identityKey = CacheKeys.GetIdentityKey(Reference);
            var referenceName = CacheKeys.GetReferenceName(Reference);

            return CacheKeys.ComposeKey(identityKey, referenceName);
        }

        public CellValue2 Clone()
        {
            // MemberwiseClone copies every field, including the cached upper-case text, and the
            // Reference object itself is shared with the copy.
            return (CellValue2)MemberwiseClone();
        }
    }

    internal class LookupOptions
    {
        public int ColumnIndex;

        public int TopCount = -1;

        public bool Descending;

        public bool IsEnabled = true;

        public bool IgnoreCase = true;

        public GroupByType Format;

        public double LowerBound;

        public double UpperBound;

        public DateTime StartDate;

        public DateTime EndDate;

        public double Scale = 1.0d;

        public List<int> ColumnIndexes = new List<int>();

        public List<CellValue2> Values = new List<CellValue2>();

        /// <summary>
        /// ColumnIndexes gets a fresh list and each Values entry is cloned through
        /// CellValue2.Clone, so either list can be edited in the copy alone. The scalar fields and
        /// bounds come across through MemberwiseClone.
        /// </summary>
        public LookupOptions Copy()
        {
            var item = (LookupOptions)MemberwiseClone();

            item.ColumnIndexes = new List<int>(ColumnIndexes);

            item.Values = new List<CellValue2>();

            foreach (var c in Values)
            {
                item.Values.Add(c.Clone());
            }

            return item;
        }
    }

    internal class TableOptions
    {
        public string Title;
        public string Name;
        public bool Visible;
        public bool IsLocked;
        public int StartRow = -1;
        public int Depth;
        public bool IsMerged;
        public bool IsBold;
        public bool IsItalic;
        public string Caption;
        public string Prefix;
        public string Suffix;
        public string Pattern;
        public string Description;
        public string Footer;
        public bool IsRequired;
        public int EndRow = -1;
        public bool Wrap;
        public int Precision;
        public bool ShowHeader = true;
        public bool ShowTotals = true;
        public bool IsFrozen;
        public List<int> ItemIndexes = new List<int>();
        public List<SheetSection> Sections = new List<SheetSection>();
        public string Notes;

        /// <summary>
        /// Copies ItemIndexes into a new list and copies each section through SheetSection.Copy,
        /// which in turn rebuilds its Rows and their Items2, so the copy shares no list with its
        /// source.
        /// </summary>
        public TableOptions Copy()
        {
            var item = (TableOptions)MemberwiseClone();
            item.ItemIndexes = new List<int>(ItemIndexes);
            item.Sections = new List<SheetSection>();

            foreach (var c in Sections)
            {
                item.Sections.Add(c.Copy());
            }

            return item;
        }
    }

    internal class IndexGroups
    {
        /// <summary>
        /// Builds a new instance and copies each inner list, so a group changed in the copy leaves
        /// the original alone. An empty Groups gives an empty copy.
        /// </summary>
        public IndexGroups Copy()
        {
            var item = new IndexGroups();

            foreach (var rowList in Groups)
            {
                var row = new List<int>(rowList);
                item.Groups.Add(row);
            }

            return item;
        }

        /// <summary>
        /// Each inner list holds the item indexes of one record. lph and Rows below return this
        /// very list, so a write through any of the three names is seen by all of them.
        /// </summary>
        public List<List<int>> Groups = new List<List<int>>();

        /// <summary>The records (one list of item indexes per record) under the name the cache's readers and writers use.</summary>
        public List<List<int>> lph => this.Groups;

        /// <summary>The same records under the name the pivot cache's field sets write them by (CalcOperandSet).</summary>
        public List<List<int>> Rows => this.Groups;
    }

    internal class FormulaNode
    {
        /// <summary>
        /// Set once by the constructor; Clone shares it with the copy.
        /// </summary>
        private readonly PivotCache2 _sheet;

        private object _value;

        public string rawText;

        public string Label;

        public Condition Criteria;

        public FormulaNode(PivotCache2 sheet)
        {
            _sheet = sheet;
        }

        /// <summary>
        /// Only Criteria gets its own copy. Parts, Value and the owning cache are shared with the
        /// original through MemberwiseClone.
        /// </summary>
        public FormulaNode Clone()
        {
            var item = (FormulaNode)MemberwiseClone();
            if (Criteria != null)
            {
                item.Criteria = Criteria.Copy();
            }

            return item;
        }

        public object Value
        {
            get { return _value; }
            set { _value = value; }
        }

        /// <summary>
        /// Turns each doubled single quote into one, so the raw text it''s reads as it's.
        /// </summary>
        public string UnescapedText => rawText.Replace("''", "'");

        /// <summary>
        /// Clears the value and gives the node a new empty Parts list, leaving rawText, Label,
        /// Criteria and Position as they are. A clone made earlier keeps the old Parts list.
        /// </summary>
        public void Reset()
        {
            _value = null;
            Parts = new List<FormulaPart>();
        }

        /// <summary>
        /// True only when some criteria item sits at the given row and targets exactly that one
        /// column. An item with Targets [3] matches (row, 3), while one with [3, 4] does not; a
        /// node with no Criteria gives false.
        /// </summary>
        public bool MatchesSingleIndex(int row, int column)
        {
            if (Criteria == null)
            {
                return false;
            }

            foreach (var item in Criteria.Items)
            {
                if (item.Index == row && item.Targets.Contains(column) && item.Targets.Count == 1)
                {
                    return true;
                }
            }

            return false;
        }

        public int Position = -1;

        public List<FormulaPart> Parts = new List<FormulaPart>();
    }

    internal class Condition
    {
        /// <summary>
        /// Each ConditionItem is copied, Targets list included, so the copy's items can change
        /// freely. Expression and Comment carry over as the same strings.
        /// </summary>
        public Condition Copy()
        {
            var item = (Condition)MemberwiseClone();
            item.Items = new List<ConditionItem>();

            foreach (var node in Items)
            {
                item.Items.Add(node.Copy());
            }

            return item;
        }

        /// <summary>
        /// Compares every setting and then the items in order. Comment takes no part, so two
        /// conditions that differ only in Comment are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var condition = obj as Condition;
            if (condition == null)
                return false;

            return Priority == condition.Priority &&
                   Mode == condition.Mode &&
                   IsEnabled == condition.IsEnabled &&
                   IsCaseSensitive == condition.IsCaseSensitive &&
                   IsNegated == condition.IsNegated &&
                   IsWildcard == condition.IsWildcard &&
                   IsExact == condition.IsExact &&
                   IsCompound == condition.IsCompound &&
                   Expression == condition.Expression &&
                   IsOptional == condition.IsOptional &&
                   Operator == condition.Operator &&
                   Weight == condition.Weight &&
                   ItemsEqual(Items, condition.Items);
        }

        /// <summary>
        /// Order matters: the same items in a different order compare unequal.
        /// </summary>
        private static bool ItemsEqual(List<ConditionItem> left, List<ConditionItem> right)
        {
            if (left.Count != right.Count)
                return false;

            for (var i = 0; i < left.Count; i++)
            {
                if (!left[i].Equals((object)right[i]))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Folds the same fields as Equals, multiplying by 31 at each step and wrapping on overflow
        /// in the default unchecked context. A fresh condition starts at 17 * 31 + (-1) = 526 from
        /// Priority.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = 17;

            hash = hash * 31 + Priority;
            hash = hash * 31 + (int)Mode;
            hash = hash * 31 + IsEnabled.GetHashCode();
            hash = hash * 31 + IsCaseSensitive.GetHashCode();
            hash = hash * 31 + IsNegated.GetHashCode();
            hash = hash * 31 + IsWildcard.GetHashCode();
            hash = hash * 31 + IsExact.GetHashCode();
            hash = hash * 31 + IsCompound.GetHashCode();
            hash = hash * 31 + (Expression != null ? Expression.GetHashCode() : 0);
            hash = hash * 31 + IsOptional.GetHashCode();
            hash = hash * 31 + (int)Operator;
            hash = hash * 31 + Weight;

            for (var i = 0; i < Items.Count; i++)
            {
                hash = hash * 31 + Items[i].GetHashCode();
            }

            return hash;
        }

        public const int MaxItems = 255;

        public int Priority = -1;

        public FieldButtonMode Mode = FieldButtonMode.Normal;

        public bool IsEnabled = true;

        public bool IsCaseSensitive;

        public bool IsNegated;

        public bool IsWildcard;

        public bool IsExact;

        public bool IsCompound = true;

        public string Expression;

        public bool IsOptional;

        public PivotFieldPlacement Operator;

        public int Weight = -1;

        public List<ConditionItem> Items = new List<ConditionItem>();

        public string Comment;
    }

    internal class ConditionItem
    {
        /// <summary>
        /// Targets gets a new list; every other field is a value and copies through
        /// MemberwiseClone.
        /// </summary>
        public ConditionItem Copy()
        {
            var item = (ConditionItem)MemberwiseClone();
            item.Targets = new List<int>(Targets);

            return item;
        }

        /// <summary>
        /// Equal only when Index, every flag and the Targets sequence, in order, all match.
        /// </summary>
        public override bool Equals(object obj)
        {
            var node = obj as ConditionItem;
            if (node == null)
                return false;

            return Index == node.Index &&
                   IsCanonical == node.IsCanonical &&
                   IsAbsolute == node.IsAbsolute &&
                   IsDeleted == node.IsDeleted &&
                   IsStrict == node.IsStrict &&
                   IsSorted == node.IsSorted &&
                   IsRelative == node.IsRelative &&
                   IsLocal == node.IsLocal &&
                   IsInverse == node.IsInverse &&
                   IsHidden == node.IsHidden &&
                   IsLocked2 == node.IsLocked2 &&
                   IsBlank == node.IsBlank &&
                   IsGrouped == node.IsGrouped &&
                   IsTerminal == node.IsTerminal &&
                   IsFallback == node.IsFallback &&
                   IsPrimary == node.IsPrimary &&
                   TargetsEqual(Targets, node.Targets);
        }

        private static bool TargetsEqual(List<int> left, List<int> right)
        {
            if (left.Count != right.Count)
                return false;

            for (var i = 0; i < left.Count; i++)
            {
                if (left[i] != right[i])
                    return false;
            }

            return true;
        }

        /// <summary>
        /// For a fresh item the fold begins with 17 * 31 + (-1) = 526 for Index. It then gives 526
        /// * 31 + 1 = 16307, because IsCanonical defaults to true and a true bool hashes to 1.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = 17;

            hash = hash * 31 + Index;
            hash = hash * 31 + IsCanonical.GetHashCode();
            hash = hash * 31 + IsAbsolute.GetHashCode();
            hash = hash * 31 + IsDeleted.GetHashCode();
            hash = hash * 31 + IsStrict.GetHashCode();
            hash = hash * 31 + IsSorted.GetHashCode();
            hash = hash * 31 + IsRelative.GetHashCode();
            hash = hash * 31 + IsLocal.GetHashCode();
            hash = hash * 31 + IsInverse.GetHashCode();
            hash = hash * 31 + IsHidden.GetHashCode();
            hash = hash * 31 + IsLocked2.GetHashCode();
            hash = hash * 31 + IsBlank.GetHashCode();
            hash = hash * 31 + IsGrouped.GetHashCode();
            hash = hash * 31 + IsTerminal.GetHashCode();
            hash = hash * 31 + IsFallback.GetHashCode();
            hash = hash * 31 + IsPrimary.GetHashCode();

            for (var i = 0; i < Targets.Count; i++)
            {
                hash = hash * 31 + Targets[i];
            }

            return hash;
        }

        public bool IsInverse;

        public bool IsAbsolute;

        public bool IsRelative;

        public bool IsLocal;

        public bool IsStrict;

        public int Index = -1;

        public bool IsHidden;

        public bool IsLocked2;

        public bool IsBlank;

        public bool IsDeleted;

        public bool IsCanonical = true;

        public bool IsTerminal;

        public bool IsGrouped;

        public bool IsSorted;

        public bool IsPrimary;

        public bool IsFallback;

        /// <summary>
        /// Column indexes this item applies to. FormulaNode.MatchesSingleIndex counts only items
        /// whose list holds exactly one entry.
        /// </summary>
        public List<int> Targets = new List<int>();
    }

    internal class ReferenceTable
    {
        /// <summary>
        /// Builds a new table rather than cloning. It copies IsActive, each string list in Segments
        /// and each entry through ReferenceEntry.Copy.
        /// </summary>
        public ReferenceTable Copy()
        {
            var item = new ReferenceTable();
            item.IsActive = IsActive;

            foreach (var source in this.Segments)
            {
                item.Segments.Add(new List<string>(source));
            }

            foreach (var element in this.References)
            {
                item.References.Add(element.Copy());
            }

            return item;
        }

        public bool IsActive = true;

        public List<List<string>> Segments = new List<List<string>>();

        public List<ReferenceEntry> References = new List<ReferenceEntry>();
    }

    internal class ReferenceEntry
    {
        public int Start;

        public int End;

        public int Offset;

        public int Length;

        public string Source;

        public string Target;

        public string Section;

        public string Alias;

        public ReferenceEntry Copy()
        {
            // All fields are ints or strings, so the memberwise copy shares nothing that can
            // change.
            return (ReferenceEntry)MemberwiseClone();
        }
    }

    internal class SheetSection
    {
        public string Key;
        public string Title2;
        public bool IsVisible;
        public bool IsExpanded;
        public string Summary;

        /// <summary>
        /// Rows is rebuilt with a copy of each SectionColumn, and the string and bool fields come
        /// across through MemberwiseClone.
        /// </summary>
        public SheetSection Copy()
        {
            var item = (SheetSection)MemberwiseClone();
            item.Rows = new List<SectionColumn>();

            foreach (var cellRange in Rows)
            {
                item.Rows.Add(cellRange.Copy());
            }

            return item;
        }

        public List<SectionColumn> Rows = new List<SectionColumn>();
    }

    internal class SectionColumn
    {
        public string Name2;
        public string Description2;
        public string Tag;
        public string Path;
        public int Level;

        /// <summary>
        /// Items2 is rebuilt with a copy of each ColumnFlag, so flags toggled in the copy leave the
        /// source alone.
        /// </summary>
        public SectionColumn Copy()
        {
            var item = (SectionColumn)MemberwiseClone();
            item.Items2 = new List<ColumnFlag>();

            foreach (var columnRange in Items2)
            {
                item.Items2.Add(columnRange.Copy());
            }

            return item;
        }

        public List<ColumnFlag> Items2 = new List<ColumnFlag>();
    }

    internal class ColumnFlag
    {
        public ColumnFlag Copy()
        {
            return (ColumnFlag)MemberwiseClone();
        }

        public string Text;

        public bool IsSelected;
    }

    internal class ExternalLink
    {
        public string Id;
        public string Code;
        public string Type;
        public string Source2;
        public string Target2;
        public string Alias2;
        public string Prefix2;
        public string Suffix2;
        public string Format2;
        public string Note;
        public string Version;

        public ExternalLink Copy()
        {
            // Only strings, so the memberwise copy is fully independent.
            return (ExternalLink)MemberwiseClone();
        }
    }

    internal class SnapshotState
    {
        /// <summary>
        /// Creates a fresh instance and fills each list with copies. Cells go through
        /// CellValue2.Clone; row groups, merges and named ranges go through their Copy methods.
        /// Label2 is assigned as the same string.
        /// </summary>
        public SnapshotState Copy()
        {
            var item = new SnapshotState();

            foreach (var key in Cells)
            {
                item.Cells.Add(key.Clone());
            }

            foreach (var area in RowGroups)
            {
                item.RowGroups.Add(area.Copy());
            }

            foreach (var formula in Merges)
            {
                item.Merges.Add(formula.Copy());
            }

            foreach (var array in NamedRanges)
            {
                item.NamedRanges.Add(array.Copy());
            }

            item.Label2 = Label2;

            return item;
        }

        public string Label2;
        public List<CellValue2> Cells = new List<CellValue2>();
        public List<RowGroup> RowGroups = new List<RowGroup>();
        public List<MergeGroup> Merges = new List<MergeGroup>();
        public List<NamedRange> NamedRanges = new List<NamedRange>();
    }

    internal class RowGroup
    {
        public int StartRow2;
        public int EndRow2;
        public string Name3;
        public PivotSortType Category;
        public bool IsCollapsed;

        /// <summary>
        /// Rebuilds Levels one level at a time with a copied PivotTuple for each entry, keeping the
        /// order and nesting. It copies Cells2 the same way, and the scalar fields come through
        /// MemberwiseClone.
        /// </summary>
        public RowGroup Copy()
        {
            var item = (RowGroup)MemberwiseClone();
            item.Levels = new List<List<PivotTuple>>();

            foreach (var range in Levels)
            {
                var r = new List<PivotTuple>();

                item.Levels.Add(r);
                foreach (var m in range)
                {
                    r.Add(m.Copy());
                }
            }

            item.Cells2 = new List<PivotTuple>();
            foreach (var column in Cells2)
            {
                item.Cells2.Add(column.Copy());
            }

            return item;
        }

        public List<List<PivotTuple>> Levels = new List<List<PivotTuple>>();

        public List<PivotTuple> Cells2 = new List<PivotTuple>();
    }

    /// <summary>
    /// One member tuple of an OLAP pivot cache (a tpl element of a tuple set or query): the
    /// field (Row2, fld), the hierarchy (Column2, hier) and the item (Span, item).
    /// </summary>
    internal class PivotTuple
    {
        public PivotTuple Copy()
        {
            return (PivotTuple)MemberwiseClone();
        }

        /// <summary>
        /// All three indexes start at -1 until set. As plain ints they make the memberwise copy
        /// fully independent.
        /// </summary>
        public int Row2 = -1;

        public int Column2 = -1;

        public int Span = -1;
    }

    internal class MergeGroup
    {
        /// <summary>
        /// Creates a new group that carries Name4 and a copy of each tuple in Cells3.
        /// </summary>
        public MergeGroup Copy()
        {
            var item = new MergeGroup();
            item.Name4 = Name4;

            foreach (var r in Cells3)
            {
                item.Cells3.Add(r.Copy());
            }

            return item;
        }

        public string Name4;

        public List<PivotTuple> Cells3 = new List<PivotTuple>();
    }

    internal class NamedRange
    {
        public NamedRange Copy()
        {
            return (NamedRange)MemberwiseClone();
        }

        public string Key2;
        public string Target3;
    }

    /// <summary>
    /// A calculated member of a pivot cache, as PivotCacheReader reads it and PivotXmlWriter writes
    /// it. (It stood under the name HyperlinkInfo, which HyperlinkInfo.cs gives the hyperlink.)
    /// </summary>
    internal class CalculatedMember
    {
        public CalculatedMember Copy()
        {
            // Holds only strings, an int and a bool, so the memberwise copy shares nothing
            // mutable.
            return (CalculatedMember)MemberwiseClone();
        }

        public string Name5;
        public string Formula;
        public string Comment2;
        public string Caption2;
        public string Address;
        public int Order;
        public bool IsVisible2;
        public string Source3;
    }

    internal class ValidationRule
    {
        public ValidationRule Copy()
        {
            return (ValidationRule)MemberwiseClone();
        }

        public bool IsRequired2;
        public string Message;
        public string Title3;
        public string Formula2;
    }

    internal class PrintTitle
    {
        public PrintTitle Copy()
        {
            return (PrintTitle)MemberwiseClone();
        }

        public string Range;

        public string Caption3;
    }

    internal class PageBreak
    {
        public PageBreak Copy()
        {
            return (PageBreak)MemberwiseClone();
        }

        /// <summary>
        /// Both pages start at -1 until assigned.
        /// </summary>
        public int FirstPage = -1;
        public int LastPage = -1;
    }

    internal class PrintSettings
    {
        /// <summary>
        /// Groups2 is copied through IndexGroups.Copy when present; a null Groups2 stays null in
        /// the copy.
        /// </summary>
        public PrintSettings Copy()
        {
            var item = (PrintSettings)MemberwiseClone();
            if (Groups2 != null)
            {
                item.Groups2 = Groups2.Copy();
            }

            return item;
        }

        /// <summary>
        /// Each numeric setting starts at -1 until assigned.
        /// </summary>
        public int Scale2 = -1;
        public int Copies = -1;
        public int Orientation = -1;
        public int PaperSize = -1;
        public int StartPage = -1;
        public string Header;
        public string Footer2;
        public int Margin = -1;
        public IndexGroups Groups2;
    }

    /// <summary>
    /// Unlike the other holders here, it has no copy method.
    /// </summary>
    internal class GridSpan
    {
        public int Start2;

        public bool IsOpen;

        public int Count;

        public int[] Buckets;
    }
}
