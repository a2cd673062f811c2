/*
 * Holds the settings of one sort: its range, condition, format, data option, what to sort on, an
 * icon criterion, a ColorValue named CustomList and a custom order list. Each property only reads
 * or writes its backing field, with no checks or defaults, so every value stays at its type's
 * default until set.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal class SortState
    {
        private SortDataOption dataOption;

        private CellRange5 range;

        private SortCondition condition;

        private SortFormat style;

        private ColorValue customList;

        private IconSetSpec iconCriterion;

        private SortOnType sortOn;

        /// <summary>
        /// The setter keeps the given list itself, so changes the caller makes to that list
        /// afterwards show through CustomOrder.
        /// </summary>
        private IList<object> customOrder;

        public SortDataOption DataOption
        {
            get
            {
                return dataOption;
            }
            set
            {
                dataOption = value;
            }
        }

        public CellRange5 Range
        {
            get
            {
                return range;
            }
            set
            {
                range = value;
            }
        }

        public SortCondition Condition
        {
            get
            {
                return condition;
            }
            set
            {
                condition = value;
            }
        }

        public SortFormat Style
        {
            get
            {
                return style;
            }
            set
            {
                style = value;
            }
        }

        public ColorValue CustomList
        {
            get
            {
                return customList;
            }
            set
            {
                customList = value;
            }
        }

        public IconSetSpec IconCriterion
        {
            get
            {
                return iconCriterion;
            }
            set
            {
                iconCriterion = value;
            }
        }

        public SortOnType SortOn
        {
            get
            {
                return sortOn;
            }
            set
            {
                sortOn = value;
            }
        }

        public IList<object> CustomOrder
        {
            get
            {
                return customOrder;
            }
            set
            {
                customOrder = value;
            }
        }
    }
}
