/*
 * Holds a parsed formula's token tree and its source characters, works out how the formula is
 * computed as an array, and rewrites sheet references when sheets are inserted, deleted, renamed
 * or reordered. ApplyArrayKind marks each FunctionToken with an ArrayMode and sets the IsDynamic
 * and IsImplicitIntersection flags on tokens through Optimize and the recursive process walk.
 * Dimensions and IsMultiCell read those marks through GetSize and keep what they compute on first
 * read. Nothing here resets those cached values, so they should be read after ApplyArrayKind.
 * Every node search goes through EnumerateNodes, a depth-first walk over Arguments and ArrayRows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NodeArrayKind = GrapeCity.Documents.Excel.ArrayKind;

namespace GrapeCity.Documents.Excel
{
    internal partial class FormulaArrayContext
    {
        #region fields & properties
        char[] formulaChars;
        /// <summary>
        /// Source characters of the formula. Clone copies this array, so a clone and its source do
        /// not share it.
        /// </summary>
        public char[] FormulaChars
        {
            get { return formulaChars; }
            private set { formulaChars = value; }
        }
        FormulaToken rootNode;
        /// <summary>
        /// Root that every walk in this class starts from. Assigning a new root does not recompute
        /// ContainsSpecialNode or any cached property.
        /// </summary>
        public FormulaToken RootNode
        {
            get { return rootNode; }
            set { rootNode = value; }
        }
        /// <summary>
        /// True when the tree holds any SheetRangeToken. It is computed once in the constructor.
        /// </summary>
        bool containsSpecialNode;
        public bool ContainsSpecialNode
        {
            get { return containsSpecialNode; }
            private set { containsSpecialNode = value; }
        }
        /// <summary>
        /// Set by ApplyArrayKind or copied by Clone. Until then it keeps the enum's default value.
        /// </summary>
        FormulaKind arrayKind;
        public FormulaKind ArrayKind
        {
            get { return arrayKind; }
        }
        (int, int)? dimensions;
        /// <summary>
        /// Rows and columns of the formula's result, computed once and cached. int.MaxValue on an
        /// axis means unbounded. Dynamic-array formulas, and defined names whose root passes
        /// FontMetrics.IsLambdaFunction, are sized by GetSize. Every other kind counts as one cell.
        /// </summary>
        public (int, int) Dimensions  
        {
            get 
            {
                if (dimensions == null)
                {
                    // A root FunctionToken with no Attributes is treated as unbounded in both
                    // directions.
                    if (RootNode is FunctionToken nl && nl.Attributes == null)
                    {
                        dimensions = (int.MaxValue, int.MaxValue);
                    }
                    else
                    {
                        switch (ArrayKind)
                        {
                            case FormulaKind.DynamicArray:
                                dimensions = GetSize(RootNode);
                                break;
                            case FormulaKind.DefinedName when RootNode is FunctionToken pe && FontMetrics.IsLambdaFunction(pe.FunctionName):
                                dimensions = GetSize(RootNode);
                                break;
                            default:
                                dimensions = (1, 1);
                                break;
                        }
                    }
                }
                return dimensions.Value;
            } 
        }
        Nullable<bool> isMultiCell;
        /// <summary>
        /// Whether the result spans more than one cell, cached after the first read. For
        /// DynamicArray it comes from GetSize: a size of (3,1) gives true and (1,1) gives false.
        /// For lambda defined names it asks the root's IsArrayLike instead.
        /// </summary>
        public bool IsMultiCell
        {
            get
            {
                if (isMultiCell.HasValue) return isMultiCell.Value;

                // This is the same Attributes-less root test used by Dimensions, and here it means
                // multi-cell.
                if (RootNode is FunctionToken nl && nl.Attributes == null)
                {
                    isMultiCell = true;
                    return isMultiCell.Value;
                }

                switch (ArrayKind)
                {
                    case FormulaKind.DynamicArray:
                        var v = GetSize(RootNode);
                        isMultiCell = v.Item1 > 1 || v.Item2 > 1;
                        break;
                    case FormulaKind.DefinedName when RootNode is FunctionToken pf && FontMetrics.IsLambdaFunction(pf.FunctionName):
                        isMultiCell = RootNode.IsArrayLike(true, false);
                        break;
                    default:

                        isMultiCell = false;
                        break;
                }
                return isMultiCell.Value;
            }
        }
        Nullable<bool> hasGxCell;
        /// <summary>
        /// True when any FunctionToken in the tree has Attributes with IsDeterministic set. The
        /// scan stops at the first match and the answer is cached.
        /// </summary>
        public bool HasGxCell 
        {
            get 
            {
                if (!hasGxCell.HasValue)
                {
                    // Seeding false before the scan means that a tree with no match still caches
                    // false, so the scan does not run again.
                    hasGxCell = false;

                    foreach (FunctionToken item in GetNodes<FunctionToken>())
                    {
                        if(item.Attributes != null && item.Attributes.IsDeterministic)
                        {
                            hasGxCell = true;
                            break;
                        }
                    }
                }

                return hasGxCell.GetValueOrDefault();
            }
        }

        Nullable<bool> hasHyperlink;
        /// <summary>
        /// Cached result of searching the whole tree for a HYPERLINK call.
        /// </summary>
        public bool HasHyperlink
        {
            get
            {
                if (!hasHyperlink.HasValue)
                {
                    hasHyperlink = ContainsHyperlink(RootNode);
                }
                return hasHyperlink.GetValueOrDefault();
            }
        }

        /// <summary>
        /// Recursive search through the token, its Arguments and its ArrayRows for a FunctionToken
        /// whose name equals "HYPERLINK" exactly. The string comparison is ordinal, so other
        /// casings do not match. A null token returns false, which lets null children be passed in
        /// directly.
        /// </summary>
        static bool ContainsHyperlink(FormulaToken dq)
        {
            if(dq == null)return false;
            
            if(dq is FunctionToken ne && ne.FunctionName ==  "HYPERLINK")
            {
                return true;
            }

            foreach (var item in dq.Arguments)
            {
                if (ContainsHyperlink(item))
                {
                    return true;
                }
            }
            foreach (var item in dq.ArrayRows)
            {
                if (ContainsHyperlink(item))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Written only by Optimize, and only when that pass found an array node. Otherwise it
        /// keeps its earlier value, which is false for a new context.
        /// </summary>
        bool allSingle;
        public bool AllSingle { get { return allSingle; } }
        #endregion fields & properties

        public FormulaArrayContext(char[] chars, FormulaToken root)
        {
            FormulaChars = chars;
            RootNode = root;
            // A SheetRangeToken anywhere in the tree, including inside ArrayRows, sets this flag.
            ContainsSpecialNode = EnumerateNodes<SheetRangeToken>(RootNode).Any();
        }

        /// <summary>
        /// Scratch flag shared by ApplyArrayKind and Optimize. Optimize sets it when any
        /// FunctionToken ends with a non-Single ArrayMode, or when the root yields multiple values
        /// and is not a single cell. It is never cleared inside Optimize, so it accumulates over
        /// consecutive passes.
        /// </summary>
        bool hasArrayNode;

        /// <summary>
        /// Decides the formula's kind and marks the tree. A trial pass for the requested kind runs
        /// first. A DynamicArray request stays DynamicArray only if that pass found an array node,
        /// and falls back to General otherwise. Other kinds are kept as requested. For General the
        /// tree is marked twice: first a DynamicArray pass with setBackTo, which flags array-valued
        /// dynamic arguments for implicit intersection, and then a General pass.
        /// </summary>
        public void ApplyArrayKind(FormulaKind expectReturnType)
        {
            // ResetArrayModes does not touch IsImplicitIntersection, so those flags from any
            // earlier call are cleared here first.
            foreach (var item in GetNodes<FormulaToken>())
            {
                item.IsImplicitIntersection = false;
            }

            hasArrayNode = false;
            ResetArrayModes(RootNode);

            Optimize(expectReturnType, false);

            // Example: DynamicArray is requested, every node stays Single and the root yields one
            // value. hasArrayNode stays false, so the kind becomes General.
            if (expectReturnType == FormulaKind.DynamicArray)
            {
                if (hasArrayNode)
                {
                    arrayKind = FormulaKind.DynamicArray;
                }
                else
                {
                    arrayKind = FormulaKind.General;
                }
            }
            else
            {
                arrayKind = expectReturnType;
            }

            // Cleared so that the flag afterwards reflects only the two General passes below, not
            // the trial pass.
            hasArrayNode = false;
            switch (arrayKind)
            {
                case FormulaKind.General:
                    // ResetArrayModes clears only IsDynamic and ArrayMode. Because of that, the
                    // intersection flags set by this DynamicArray pass survive into the General
                    // pass that follows.
                    ResetArrayModes(RootNode);
                    Optimize(FormulaKind.DynamicArray, true);
                    ResetArrayModes(RootNode);
                    Optimize(FormulaKind.General, true);

                    // Arguments that the General pass still marks IsDynamic lose the intersection
                    // flag set by the DynamicArray pass. Only non-dynamic arguments keep it.
                    foreach (var item in GetNodes<FunctionToken>())
                    {
                        foreach (var v in item.Arguments)
                        {
                            if(v != null && v.IsDynamic)
                            {
                                v.IsImplicitIntersection = false;
                            }
                        }
                    }
                    
                    break;
                default:
                    
                    break;
            }
        }

        #region array evaluation

        /// <summary>
        /// One marking pass for the given return kind. It first strips ArgumentListNode wrappers
        /// that have one argument and no array rows, to reach the real root. If that root is a
        /// FunctionToken, the pass starts the recursive process walk. Afterwards it records whether
        /// any node became an array and, if so, recomputes allSingle. setBackTo is passed down to
        /// IsArrayLike and also enables the argument-flagging loop below.
        /// </summary>
        void Optimize(FormulaKind returnType, bool setBackTo)
        {
            var currRoot = RootNode;
            while (currRoot is ArgumentListNode rk && rk.Arguments.Count == 1 && rk.ArrayRows.Count == 0)
            {
                currRoot = rk.Arguments[0];
            }

            if (currRoot is FunctionToken pg)
            {
                var root = (FunctionToken)currRoot;
                bool needResult = false;

                // Only DefinedName sets needResult here. The root must yield a single value or
                // carry one of the two listed lookup signatures.
                switch (returnType)
                {
                    case FormulaKind.DefinedName:
                        if (ValueKindExtensions.IsSingleValue(root.ValueType) || root.Signature == LookupResultMode.CalclateAsArrayInArrayFormula || root.Signature == LookupResultMode.LookResultAsSingleValue)
                        {
                            needResult = true;
                        }
                        break;
                }

                // In a dynamic-array pass every root except SINGLE is walked with a needed result
                // and strong intersection. Otherwise strong intersection applies to every kind but
                // General.
                if(returnType == FormulaKind.DynamicArray && pg.FunctionName != "SINGLE")
                {
                    process(root, true, true, setBackTo, returnType);
                }
                else
                {
                    process(root, needResult, returnType != FormulaKind.General, setBackTo, returnType);
                }
            }

            // Each function left in an array mode marks the pass as having an array node. With
            // setBackTo, each of its arguments is flagged for implicit intersection only when it
            // is dynamic and its ValueType is not single-valued.
            foreach (var item in GetNodes<FunctionToken>())
            {
                if (item.ArrayMode != NodeArrayKind.Single)
                {
                    if (setBackTo)
                    {
                        foreach (FormulaToken x in item.Arguments)
                        {
                            if (x != null)
                            {
                                x.IsImplicitIntersection = x.IsDynamic && !ValueKindExtensions.IsSingleValue(x.ValueType);
                            }
                        }
                    }

                    hasArrayNode = true;
                }
            }

            // This checks RootNode itself, not the unwrapped root. A multi-valued root always gets
            // implicit intersection, but it counts as an array node only when it is not a single
            // cell.
            if (!ValueKindExtensions.IsSingleValue(RootNode.ValueType))
            {
                RootNode.IsImplicitIntersection = true;

                if (!RootNode.IsSingleCell) hasArrayNode = true;
            }

            if (hasArrayNode)
            { 
                // allSingle is computed only in passes that found an array node.
                allSingle = AllNodesSupportArray(RootNode);
            }

        }

        /// <summary>
        /// Recursive marking step for one function and its arguments. The function starts as
        /// StrongArray only under strong intersection with the CalclateAsArrayInArrayFormula
        /// signature, and as Single otherwise. Each FunctionToken argument is processed first, with
        /// its own needresult chosen from its ResultType, the formula kind and its Signature. An
        /// argument can then promote the function to an array mode. A function that needed a result
        /// but stayed Single has its arguments reverted at the end.
        /// </summary>
        static void process(FunctionToken root, bool needresult, bool interSectIsStrongCalc, bool setBackTo, FormulaKind kind)
        {
            if (interSectIsStrongCalc && root.Signature == LookupResultMode.CalclateAsArrayInArrayFormula)
            {
                root.ArrayMode = NodeArrayKind.StrongArray;
            }
            else
            {
                root.ArrayMode = NodeArrayKind.Single;
            }

            foreach (var item in root.Arguments)
            {
                var currentData = item;
                // Nested ArgumentListNode wrappers are treated as transparent by following each
                // one's first argument.
                while (currentData is ArgumentListNode)
                {
                    currentData = currentData.Arguments[0];
                }
                if (currentData is FunctionToken ffp)
                {
                    bool result = false;
                    // Value-typed children are handled here. Under General with a non-operator
                    // parent, they are walked with weak intersection and need a result only when
                    // single-valued or LookResultAsSingleValue. Otherwise they are walked with
                    // strong intersection and also need a result for
                    // CalclateAsArrayInArrayFormula, for the dynamic-array lookup signature in
                    // DynamicArray or DefinedName formulas, or when they have no Attributes.
                    if (ffp.ResultType == ValueTypes.Value)
                    {
                        if (kind != FormulaKind.General || root.IsOperatorNode)
                        {
                            if (ValueKindExtensions.IsSingleValue(ffp.ValueType) || ffp.Signature == LookupResultMode.CalclateAsArrayInArrayFormula || ffp.Signature == LookupResultMode.LookResultAsSingleValue ||
                                (ffp.Signature == LookupResultMode.LookResultAsSingleValueInDynamicArrayFormula && (kind == FormulaKind.DynamicArray || kind == FormulaKind.DefinedName)) || ffp.Attributes == null)
                            {
                                result = true;
                            }
                            process(ffp, result, true, setBackTo, kind);
                        }
                        else
                        {
                            if (ValueKindExtensions.IsSingleValue(ffp.ValueType) || ffp.Signature == LookupResultMode.LookResultAsSingleValue)
                            {
                                result = true;
                            }
                            process(ffp, result, false, setBackTo, kind);
                        }
                    }
                    else
                    {
                        // Non-value children need a result only when their parent does. They take
                        // the strong branch for any kind but General, or when the parent itself
                        // uses strong intersection.
                        if (kind != FormulaKind.General || interSectIsStrongCalc)
                        {
                            if (needresult)
                            {
                                if (ValueKindExtensions.IsSingleValue(ffp.ValueType) || ffp.Signature == LookupResultMode.LookResultAsSingleValue ||
                                    (ffp.Signature == LookupResultMode.LookResultAsSingleValueInDynamicArrayFormula && (kind == FormulaKind.DynamicArray || kind == FormulaKind.DefinedName)))
                                {
                                    result = true;
                                }
                            }
                            process(ffp, result, true, setBackTo, kind);
                        }
                        else
                        {
                            if (needresult && ValueKindExtensions.IsSingleValue(ffp.ValueType))
                            {
                                result = true;
                            }
                            process(ffp, result, false, setBackTo, kind);
                        }
                    }
                }

                // Promotion rule: when a result is needed and the child is array-like but its
                // ResultType is single-valued, the parent becomes StrongArray under strong
                // intersection and WeakArray otherwise. The child is marked IsDynamic so that
                // GetSize counts it when sizing the parent.
                if (needresult && currentData != null && currentData.IsArrayLike(interSectIsStrongCalc, setBackTo) && ValueKindExtensions.IsSingleValue(currentData.ResultType))
                {
                    if (interSectIsStrongCalc)
                    {
                        root.ArrayMode = NodeArrayKind.StrongArray;
                    }
                    else
                    {
                        root.ArrayMode = NodeArrayKind.WeakArray;
                    }
                    currentData.IsDynamic = true;
                }

                // A child FunctionToken with no Attributes takes the array mode itself. It is
                // marked dynamic only when its ResultType sorts below ValueTypes.LookUp.
                if (needresult && currentData != null)
                {
                    FunctionToken neo = currentData as FunctionToken;
                    if(neo != null && neo.Attributes == null)
                    {
                        if (interSectIsStrongCalc)
                            neo.ArrayMode = NodeArrayKind.StrongArray;
                        else
                            neo.ArrayMode = NodeArrayKind.WeakArray;
                        
                        if(currentData.ResultType < ValueTypes.LookUp)
                        {
                            currentData.IsDynamic = true;
                        }
                    }
                }
                
            }

            // A function that needed a result but is still Single after all its arguments were
            // checked undoes its subtree's array marks.
            if (needresult && root.ArrayMode == NodeArrayKind.Single)
            {
                foreach (var item in root.Arguments)
                {
                    RevertToSingle(item);
                }
            }
        }

        /// <summary>
        /// Clears IsDynamic on every token and sets every FunctionToken back to Single. It recurses
        /// through Arguments only, not ArrayRows, and leaves IsImplicitIntersection as it is.
        /// </summary>
        static void ResetArrayModes(FormulaToken pe)
        {
            if (pe == null) return;

            pe.IsDynamic = false;
            if (pe is FunctionToken ng) ng.ArrayMode = NodeArrayKind.Single;
            foreach (FormulaToken ph in pe.Arguments)
            {
                ResetArrayModes(ph);
            }
        }

        /// <summary>
        /// Clears IsDynamic on the token. A FunctionToken whose ResultType is single-valued and
        /// which is in an array mode is reset to Single, and the walk descends into its arguments.
        /// The descent stops at functions that are already Single or multi-valued, though their own
        /// IsDynamic is still cleared.
        /// </summary>
        static void RevertToSingle(FormulaToken dataElement)
        {
            if (dataElement == null)
            {
                return;
            }
            dataElement.IsDynamic = false;
            FunctionToken data = dataElement as FunctionToken;
            if (data != null && ValueKindExtensions.IsSingleValue(data.ResultType) && data.ArrayMode != NodeArrayKind.Single)
            {
                data.ArrayMode = NodeArrayKind.Single;
                foreach (var item in data.Arguments)
                {
                    RevertToSingle(item);
                }
            }
        }

        /// <summary>
        /// Post-order walk over Arguments that fails on the first FunctionToken whose i flag is
        /// false and whose ValueType is not single-valued. A null token and a tree with no such
        /// function give true.
        /// </summary>
        static bool AllNodesSupportArray(FormulaToken dq)
        {
            if (dq == null) return true;

            foreach (FormulaToken ci in dq.Arguments)
            {
                if (!AllNodesSupportArray(ci)) return false;
            }

            if (dq is FunctionToken ng)
            {
                if (!ng.i && !ValueKindExtensions.IsSingleValue(ng.ValueType)) return false;
            }


            return true;
        }

        /// <summary>
        /// Estimates the rows and columns a token yields, with int.MaxValue meaning unbounded.
        /// Array constants give their own size. A one-item ArgumentListNode is unwrapped. A
        /// multi-valued function is unbounded. A single-valued function in an array mode takes the
        /// largest size among its dynamic arguments, which ties this result to the IsDynamic marks
        /// left by process.
        /// </summary>
        static (int row, int col) GetSize(FormulaToken de)
        {
            if (de == null)
            {
                return default;
            }

            if (de is ArrayConstantNode atr)
            {
                return (atr.Values.Rows, atr.Values.Columns);
            }

            if (de is CellReferenceToken bo)
            {
                // An invalid reference, or one that is not a range, counts as one cell.
                if (bo.n.IsInvalid) return (1, 1);
                if (!bo.n.IsRange) return (1, 1);

                // Example: rows 3 to 7 with both ends relative, or both absolute, give 5. A mixed
                // pair, or no row part at all, leaves the axis at int.MaxValue.
                int row = int.MaxValue;
                if (bo.n.HasRow)
                {
                    if (bo.n.IsRowRelative && bo.n.IsLastRowRelative || !bo.n.IsRowRelative && !bo.n.IsLastRowRelative)
                    {
                        row = bo.n.EndRow - bo.n.StartRow + 1;
                    }
                }

                int col = int.MaxValue;
                if (bo.n.HasColumn)
                {
                    if (bo.n.IsColumnRelative && bo.n.IsLastColumnRelative || !bo.n.IsColumnRelative && !bo.n.IsLastColumnRelative)
                    {
                        col = bo.n.EndColumn - bo.n.StartColumn + 1;
                    }
                }

                return (row, col);
            }

            if (de is FunctionToken hku)
            {
                if (ValueKindExtensions.IsSingleValue(hku.ValueType))
                {
                    if(hku.ArrayMode != NodeArrayKind.Single)
                    {
                        //检查子节点
                        int maxRow = 1;
                        // Both counts start at 1, so an array-mode function with no dynamic
                        // arguments is one cell. Example: dynamic arguments sized (3,1) and (1,4)
                        // give (3,4).
                        int maxCol = 1;
                        foreach (var item in hku.Arguments)
                        {
                            if (item != null && item.IsDynamic)
                            {
                                var v = GetSize(item);
                                if (maxRow < v.row) maxRow = v.row;
                                if (maxCol < v.col) maxCol = v.col;
                            }
                        }

                        return (maxRow, maxCol);
                    }
                    else
                    {
                        return (1, 1);
                    }
                }
                else
                {
                    return (int.MaxValue, int.MaxValue);
                }
            }

            if (de is ArgumentListNode hj)
            {
                // A list with zero or several items counts as one cell.
                if (hj.Arguments.Count != 1) return (1, 1);
                return GetSize(hj.Arguments[0]);
            }

            // Any other token is sized by its ValueType alone.
            if (ValueKindExtensions.IsSingleValue(de.ValueType))
            {
                return (1, 1);
            }

            return (int.MaxValue, int.MaxValue);
        }
        #endregion array evaluation

        #region Operations

        #region Insert
        /// <param name="position">the sheet index</param>
        /// <returns>1 if the position falls inside a multi-sheet reference, otherwise 0</returns>
        public int IsInsertionInRange(int position, IWorkbookModel2 sheet)
        {
            bool found = false;
            // Only references with SheetIndex 0 and a LastSheetName (multi-sheet spans) are
            // checked. A span whose start or end name is not found in sheet.Sheets is skipped.
            // Example: a span from the sheet at index 2 to the one at index 4 matches positions 3
            // and 4, but not 2.
            foreach (var item0 in GetNodes<CellReferenceToken>())
            {
                if (item0.n.SheetIndex == 0 && item0.n.LastSheetName != null)
                {
                    var startSh = sheet.Sheets[item0.n.SheetName];
                    var endSh = sheet.Sheets[item0.n.LastSheetName];
                    if (startSh != null && endSh != null)
                    {
                        if (position > startSh.Index && position <= endSh.Index)
                        {
                            found = true;
                            break;
                        }
                    }
                }
            }

            if (found)
            {
                return 1;
            }

            return 0;
        }

        #endregion

        #region Delete
        /// <param name="sheetName">to be deleted</param>
        /// <param name="index">sheet index in the workbook before deleted</param>
        /// <returns>2 if a reference changed, 1 if the sheet lies inside a multi-sheet reference, otherwise 0</returns>
        public int RemapReference(string sheetName, int index, IWorkbookModel2 sheet)
        {
            // changed takes precedence over found. Any rewritten reference or name returns 2, even
            // if another span also contains the deleted sheet.
            bool changed = false;
            bool found = false;
            foreach (var item in GetNodes<CellReferenceToken>())
            {
                // Only references with SheetIndex 0 are rewritten. All others are left as they
                // are.
                if (item.n.SheetIndex == 0)
                {
                    if (item.n.LastSheetName != null)
                    {
                        // When the span's first sheet is deleted, the start takes the name of the
                        // sheet at index in sheet.Sheets, or "#REF" when index is not below
                        // Sheets.d. If the new start equals the end sheet, the span becomes a
                        // single-sheet reference.
                        if (item.n.SheetName == sheetName)
                        {
                            if (index < sheet.Sheets.d)
                            {
                                item.n.SheetName = sheet.Sheets[index].Name;
                            }
                            else
                            {
                                item.n.SheetName = "#REF";
                            }

                            if (item.n.LastSheetName == item.n.SheetName)
                            {
                                item.n.LastSheetName = null;
                            }

                            changed = true;
                        }
                        else if (item.n.LastSheetName == sheetName)
                        {
                            // When the span's end sheet is deleted, the end moves to the sheet at
                            // index - 1. For example, index 4 gives the sheet at index 3. At index
                            // 0 there is nothing before it, so the end becomes "#REF".
                            if (index > 0)
                            {
                                item.n.LastSheetName = sheet.Sheets[index - 1].Name;
                            }
                            else
                            {
                                item.n.LastSheetName = "#REF";
                            }

                            if (item.n.LastSheetName == item.n.SheetName)
                            {
                                item.n.LastSheetName = null;
                            }

                            changed = true;
                        }
                        else
                        {
                            // A span that neither starts nor ends on the deleted sheet only
                            // reports whether index falls after its start and at or before its
                            // end.
                            var startSh = sheet.Sheets[item.n.SheetName];
                            var endSh = sheet.Sheets[item.n.LastSheetName];
                            if (startSh != null && endSh != null)
                            {
                                if (index > startSh.Index && index <= endSh.Index)
                                {
                                    found = true;
                                }
                            }
                        }
                    }
                    else if (item.n.SheetName == sheetName)
                    {
                        // A single-sheet reference to the deleted sheet is replaced with "#REF".
                        item.n.SheetName = "#REF";
                        changed = true;
                    }
                }
            }

            foreach (var item in GetNodes<NameToken>())
            {
                // Names with a negative WorkbookIndex and the deleted sheet's name are reset to
                // WorkbookIndex 0 with no sheet name.
                if (item.WorkbookIndex < 0 && item.SheetName == sheetName)
                {
                    item.WorkbookIndex = 0;
                    item.SheetName = null;
                    changed = true;
                }
            }

            if (changed)
            {
                return 2;
            }

            if (found)
            {
                return 1;
            }

            return 0;
        }
        #endregion

        #region Rename
        /// <returns>changed if true</returns>
        public bool RenameReference(string oldName, string newName)
        {
            // Each end of a span is compared separately, so a span that starts and ends on the
            // renamed sheet has both ends updated. Names match when WorkbookIndex is zero or
            // negative, which is a wider test than the negative-only one in RemapReference.
            bool changed = false;
            foreach (var item in GetNodes<CellReferenceToken>())
            {
                if (item.n.SheetIndex == 0)
                {
                    if (item.n.SheetName == oldName)
                    {
                        item.n.SheetName = newName;
                        changed = true;
                    }

                    if (item.n.LastSheetName == oldName)
                    {
                        item.n.LastSheetName = newName;
                        changed = true;
                    }
                }
            }

            foreach (var item in GetNodes<NameToken>())
            {
                if (item.WorkbookIndex <= 0 && item.SheetName == oldName)
                {
                    item.SheetName = newName;
                    changed = true;
                }
            }

            return changed;
        }

        #endregion

        #region index changed as sheet order changed
        /// <returns>changed if true</returns>
        public bool RemapIndexes(Dictionary<int, int> diccy)
        {
            // Maps each old positive index to its new index through diccy, for references, names
            // and functions alike. Zero and negative indexes, and indexes missing from the map,
            // stay as they are. Example: with the pair 2 to 5, an index of 2 becomes 5 and an
            // index of 3 is unchanged. The method returns true only if some index actually moved.
            bool changed = false;
            if (diccy is not null && diccy.Count > 0)
            {
                foreach (var item in GetNodes<CellReferenceToken>())
                {
                    int newIndex;
                    if (item.n.SheetIndex > 0 && diccy.TryGetValue(item.n.SheetIndex, out newIndex) && item.n.SheetIndex != newIndex)
                    {
                        item.n.SheetIndex = newIndex;
                        changed = true;
                    }
                }

                foreach (var item in GetNodes<NameToken>())
                {
                    int newIndex;
                    if (item.WorkbookIndex > 0 && diccy.TryGetValue(item.WorkbookIndex, out newIndex) && item.WorkbookIndex != newIndex)
                    {
                        item.WorkbookIndex = newIndex;
                        changed = true;
                    }
                }

                foreach (var item in GetNodes<FunctionToken>())
                {
                    int newIndex;
                    if (item.SheetIndex > 0 && diccy.TryGetValue(item.SheetIndex, out newIndex) && item.SheetIndex != newIndex)
                    {
                        item.SheetIndex = newIndex;
                        changed = true;
                    }
                }
            }

            return changed;
        }
        #endregion
        #endregion

        #region nodes
        public IEnumerable<T> GetNodes<T>() where T : FormulaToken
        {
            // The walk is lazy, so each call re-traverses the current RootNode.
            return EnumerateNodes<T>(RootNode);
        }

        /// <summary>
        /// Pre-order walk: it yields root when it is a T, then recurses into each non-null
        /// Arguments item and after that each non-null ArrayRows item. A null root yields nothing.
        /// </summary>
        public static IEnumerable<T> EnumerateNodes<T>(FormulaToken root) where T : FormulaToken
        {
            if (root == null)
            {
                yield break;
            }

            if (root is T node)
            {
                yield return node;
            }

            foreach (FormulaToken item in root.Arguments)
            {
                if (item != null)
                {
                    foreach (T item2 in EnumerateNodes<T>(item))
                    {
                        yield return item2;
                    }
                }
            }

            foreach (FormulaToken q in root.ArrayRows)
            {
                if (q != null)
                {
                    foreach (T item2 in EnumerateNodes<T>(q))
                    {
                        yield return item2;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the character array and builds a new tree with RootNode.Duplicate(true). Only
        /// arrayKind is carried over. The copy's cached properties, allSingle and IsFlagged start
        /// unset, and ContainsSpecialNode is recomputed by the constructor.
        /// </summary>
        public FormulaArrayContext Clone()
        {
            char[] cachedCloneChars = FormulaChars.Clone() as char[];
            FormulaToken tree = RootNode.Duplicate(true);
            return new FormulaArrayContext(cachedCloneChars, tree)
            {
                arrayKind = arrayKind,
            };
        }

        bool isFlagged;
        public bool IsFlagged
        {
            get { return isFlagged; }
            set { isFlagged = value; }
        }
        #endregion
    }
}
