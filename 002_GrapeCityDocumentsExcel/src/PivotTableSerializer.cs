/*
 * Holds two small record types for pivot settings. SubtotalSettings ties a PivotCellNode to a
 * subtotal function, type, position and list of item indexes, and reads its Items from that node's
 * Records. SortKeyInfo stores a source name, a caption and three integer keys that start at -1.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal class SubtotalSettings
    {
        public PivotCellNode pivotField;

        public AggregateType Function = AggregateType.Index;

        public SubtotalType Type = SubtotalType.Automatic;

        public int index;

        public int Position = -1;

        public List<int> itemIndexes = new List<int>();

        private bool enabled;
        /// <summary>
        /// Returns null while no node is attached; otherwise it returns pivotField.Records.
        /// </summary>
        public List<int> Items
        {
            get
            {
                if (pivotField == null)
                {
                    return null;
                }
                return pivotField.Records;
            }
        }
        public bool IsEnabled
        {
            get
            {
                return this.enabled;
            }
            set
            {
                this.enabled = value;
            }
        }

        public SubtotalSettings(PivotCellNode field)
        {
            pivotField = field;
        }

        /// <summary>
        /// Copies pivotField, Function, index and Position, and gives the clone its own itemIndexes
        /// list with the same values, so later changes to either list do not reach the other. The
        /// node itself is shared.
        /// </summary>
        public SubtotalSettings Clone()
        {
            var result = new SubtotalSettings(pivotField)
            {
                pivotField = pivotField,
                Function = Function,
                index = index,
                Position = Position,
                itemIndexes = new List<int>()
            };
            result.itemIndexes.AddRange(itemIndexes);
            return result;
        }
    }

    internal class SortKeyInfo
    {
        public string sourceName;

        public int First = -1;

        public int Second = -1;

        public int Third = -1;

        public string caption;

        /// <summary>
        /// Copies all five fields; the two strings are shared references.
        /// </summary>
        public SortKeyInfo Clone()
        {
            return new SortKeyInfo
            {
                sourceName = sourceName,
                First = First,
                Second = Second,
                Third = Third,
                caption = caption
            };
        }
    }
}
