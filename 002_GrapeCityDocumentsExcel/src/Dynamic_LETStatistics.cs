/*
 * Counts calls to spreadsheet functions in a single process-wide instance, keyed by function name.
 * At debug verbosity it also counts how often each function ran at a given sheet, row and column.
 * RecordCall is the only writer: it finds or creates a FunctionCallStats entry and bumps its
 * total. When verbosity allows, it also bumps a per-location tally keyed by CallSignature, whose
 * equality and hashing make identical locations share one entry.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;

namespace GrapeCity.Documents.Excel
{
    internal class FunctionCallTracer
    {
        /// <summary>
        /// Created eagerly by the static initializer; the protected constructor stops other code
        /// from making instances except through subclasses.
        /// </summary>
        static readonly FunctionCallTracer instance = new FunctionCallTracer();

        readonly IDictionary<string, FunctionCallStats> functionStats = new ConcurrentDictionary<string, FunctionCallStats>();

        protected FunctionCallTracer()
        {
        }

        public static FunctionCallTracer Instance => instance;

        public IDictionary<string, FunctionCallStats> FunctionStats => functionStats;

        /// <summary>
        /// Warning or higher records nothing, Information (the default) counts calls only, and
        /// Debug or Trace also counts per-location signatures.
        /// </summary>
        public static LogLevel Level { get; set; } = LogLevel.Information;

        /// <summary>
        /// Synchronized makes this static method lock on the type, so concurrent callers cannot
        /// race on the plain Dictionary and counters it updates. Conditional drops call sites
        /// unless the calling code is compiled with DEBUG.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        [System.Diagnostics.Conditional("DEBUG")]
        internal static void RecordCall(IFunctionInvoker function, CalcContext2 context)
        {
            if (Level >= LogLevel.Warning)
            {
                return;
            }
            var name = function.gu[0];
            if (!Instance.FunctionStats.TryGetValue(name, out FunctionCallStats stats))
            {
                stats = new FunctionCallStats
                {
                    FunctionName = name
                };
                // The lookup and the Add run under the same method lock, so no other call can add
                // this name in between and make Add throw.
                Instance.FunctionStats.Add(name, stats);
            }
            stats.CallCount++;

            // Example: at Debug, three calls of one function from row 2, column 5 of the same
            // sheet leave CallCount at 3 and one signature counted 3.
            if (Level <= LogLevel.Debug)
            {
                CallSignature signature = new CallSignature
                {
                    Row = context.js,
                    Column = context.ju,
                    SheetName = context.jq.Name
                };
                if (stats.SignatureCounts.TryGetValue(signature, out int count))
                {
                    stats.SignatureCounts[signature] = count + 1;
                }
                else
                {
                    stats.SignatureCounts[signature] = 1;
                }
            }
        }
    }

    internal class FunctionCallStats
    {
        string functionName;
        long callCount;

        public string FunctionName { get => functionName; set => functionName = value; }
        public long CallCount { get => callCount; set => callCount = value; }

        public Dictionary<CallSignature, int> SignatureCounts => signatureCounts;
        readonly Dictionary<CallSignature, int> signatureCounts = new Dictionary<CallSignature, int>();
    }

    internal struct CallSignature : System.IEquatable<CallSignature>
    {
        int row, column;
        string sheetName;

        public int Row { readonly get => row; internal set => row = value; }

        public int Column { readonly get => column; internal set => column = value; }

        public string SheetName { readonly get => sheetName; internal set => sheetName = value; }

        public override bool Equals(object obj)
        {
            if (obj is CallSignature)
            {
                var o = (CallSignature)obj;
                return Equals(o);
            }
            else
            {
                return false;
            }
        }

        public bool Equals(CallSignature other)
        {
            // String equality here is ordinal and case-sensitive, and two null sheet names match.
            return Row == other.Row
                && Column == other.Column
                && SheetName == other.SheetName;
        }

        public override int GetHashCode()
        {
            // The multiply-and-add chain depends on field order, so row 1 column 2 and row 2
            // column 1 usually hash differently; EqualityComparer hashes a null sheet name without
            // throwing.
            var hashCode = -62019854;
            hashCode = hashCode * -1521134295 + Row.GetHashCode();
            hashCode = hashCode * -1521134295 + Column.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(SheetName);
            return hashCode;
        }

        public static bool operator ==(CallSignature left, CallSignature right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(CallSignature left, CallSignature right)
        {
            return !(left == right);
        }
    }
}
