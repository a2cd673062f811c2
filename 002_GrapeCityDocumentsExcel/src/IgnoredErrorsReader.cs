/*
 * Reads a JSON array of ignored-error entries into one sheet's IgnoredErrorStore. ReadArray walks
 * the array token by token. For each object it collects the ranges under sqref and ORs together
 * the flags of the checks named in Checks. It then stores that pair against the sheet given to the
 * constructor.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Reads a sheet's ignoredErrors element from its JSON part: each ignoredError's cells (sqref,
    /// ranges apart by spaces) and the error checks they ignore (evalError, twoDigitTextYear,
    /// numberStoredAsText, formula, formulaRange, unlockedFormula, emptyCellReference,
    /// listDataValidation, calculatedColumn) go to the sheet's ignored error store.
    /// </summary>
    internal class IgnoredErrorsReader : JsonConverterBase
    {
        /// <summary>
        /// Maps property names, matched ordinally and case-sensitively, to flags. Several flags can
        /// apply to one entry because ReadArray combines them with |.
        /// </summary>
        private static readonly Dictionary<string, IgnoredErrorType> Checks = new Dictionary<string, IgnoredErrorType>
        {
            { "evalError", IgnoredErrorType.EvaluationError },
            { "twoDigitTextYear", IgnoredErrorType.TwoDigitTextYear },
            { "numberStoredAsText", IgnoredErrorType.NumberAsText },
            { "formula", IgnoredErrorType.InconsistentFormula },
            { "formulaRange", IgnoredErrorType.OmittedCells },
            { "unlockedFormula", IgnoredErrorType.UnlockedFormulaCells },
            { "emptyCellReference", IgnoredErrorType.EmptyCellReferences },
            { "listDataValidation", IgnoredErrorType.ListDataValidation },
            { "calculatedColumn", IgnoredErrorType.InconsistentTableFormula },
        };

        private readonly Worksheet2 sheet;

        public IgnoredErrorsReader(Worksheet2 sheet)
        {
            this.sheet = sheet;
            b = "ignoredErrors";
            c = 2;
        }

        public override void ReadArray(JsonReader2 reader)
        {
            // Only an EndArray seen while aaa returns this same value ends the loop; any other
            // EndArray is passed over like other tokens.
            int depth = reader.aaa();
            while (reader.aab())
            {
                if (reader.aaj() == JsonToken2.EndArray && depth == reader.aaa())
                {
                    break;
                }
                if (reader.aaj() != JsonToken2.StartObject)
                {
                    continue;
                }
                // Fresh for each object, so ranges and flags never carry from one entry into the
                // next.
                List<CellRange5> ranges = new List<CellRange5>();
                IgnoredErrorType type = IgnoredErrorType.None;
                while (reader.aab())
                {
                    // The object ends only at an EndObject whose aaa value is one above the saved
                    // one; other EndObject tokens are skipped.
                    if (reader.aaj() == JsonToken2.EndObject && reader.aaa() == depth + 1)
                    {
                        break;
                    }
                    if (reader.aaj() != JsonToken2.PropertyName)
                    {
                        continue;
                    }
                    string name = reader.aah() as string;
                    IgnoredErrorType check;
                    if (name == "sqref")
                    {
                        // "A1:B3 D5" gives two ranges; empty pieces from doubled or edge spaces
                        // are skipped before CellRange5.Parse.
                        foreach (string part in reader.aaf().Split(' '))
                        {
                            if (part.Length > 0)
                            {
                                ranges.Add(CellRange5.Parse(part));
                            }
                        }
                    }
                    else if (name != null && Checks.TryGetValue(name, out check))
                    {
                        // The flag is added only when aac returns true.
                        if (reader.aac())
                        {
                            type |= check;
                        }
                    }
                }
                // An entry lacking either ranges or flags is not stored.
                if (ranges.Count > 0 && type != IgnoredErrorType.None)
                {
                    IgnoredErrorStore.Of(this.sheet).Set(ranges, type);
                }
            }
        }
    }
}
