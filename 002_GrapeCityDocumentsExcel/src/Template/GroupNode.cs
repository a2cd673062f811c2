/*
 * Expands report template nodes against tabular data. A GroupNode ties one ReportNode definition
 * to the EvalNode children it produces. It is linked into parent EvalNodes through RowParent and
 * ColumnParent. Calculate walks the tree recursively: it fills children from filter values or from
 * rows of a SortableDataSource, recurses into linked GroupNodes, and builds row-by-column cross
 * nodes. SortableDataSource reorders table rows through a composable row map and keeps a per-node
 * cache of column values. ValueGroup and IndexSet carry the row index sets that filter results
 * hold; IndexSet shares its storage until it is first changed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;

namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// Expansion state for one definition under one pair of parent contexts. Its State moves
    /// forward through ExpandState, and Calculate relies on that order to avoid repeated or early
    /// work.
    /// </summary>
    internal class GroupNode
    {
        // Member
        #region Member

        /// <summary>
        /// 親データが属するDataContext
        /// </summary>
        private EvalNode rowParent;

        /// <summary>
        /// 親データと1:1でバインドしている子データのDataContext
        /// </summary>
        private EvalNode columnParent;

        public bool IsLocked;

        /// <summary>
        /// Held by this node only. It is set once by the constructor through the private setter.
        /// </summary>
        private ReportNode definition;
        #endregion


        // Properties
        #region Properties

        // Expand状態
        public ExpandState State
        {
            get
            {
                return state;
            }
            set
            {
                state = value;
            }
        }

        /// <summary>
        /// 親データが属するDataContext
        /// </summary>
        public EvalNode RowParent
        {
            get
            {
                return rowParent;
            }
            set
            {
                // Replacing a parent removes this node from the old parent's links and adds it to
                // the new one. The field is cleared before RemoveLink runs, so any code that reads
                // this node during that call already sees it detached. Assigning the same value
                // again does nothing, so no link is added twice.
                if (rowParent != value)
                {
                    if (rowParent != null)
                    {
                        var temp = rowParent;
                        rowParent = null;
                        temp.RemoveLink(this);
                    }
                    rowParent = value;
                    if (rowParent != null)
                    {
                        rowParent.AddLink(this);
                    }
                }
            }
        }

        /// <summary>
        /// 親データと1:1でバインドしている子データのDataContext
        /// </summary>
        public EvalNode ColumnParent
        {
            get
            {
                return columnParent;
            }
            set
            {
                // Same protocol as RowParent. This node is removed from the old parent's links,
                // the field is cleared first, and then AddLink is called on the new value. An
                // equal value is ignored.
                if (columnParent != value)
                {
                    if (columnParent != null)
                    {
                        var temp = columnParent;
                        columnParent = null;
                        temp.RemoveLink(this);
                    }
                    columnParent = value;
                    if (columnParent != null)
                    {
                        columnParent.AddLink(this);
                    }
                }
            }
        }

        /// <summary>
        /// VariableにはIListが複数紐付くので、そのIListを判別するためのVariable
        /// </summary>
        public ReportNode Definition
        {
            get { return definition; }
            private set { definition = value; }
        }

        /// <summary>
        /// 子データへの参照。
        /// MasterRowにひも付く場合は、リストの数は1になる。
        /// </summary>
        public IList<EvalNode> Children
        {
            get
            {
                return children;
            }
        }
        #endregion


        // Methods
        #region Methods
        public void AddChild(EvalNode child)
        {
            // Setting child.Parent matters: nested GroupNodes reach this node through
            // RowParent.Parent or ColumnParent.Parent and read its State to decide whether they
            // may expand yet.
            children.Add(child);
            child.Parent = this;
        }
        #endregion

        #region Field

        /// <summary>
        /// 子データへの参照。
        /// MasterRowにひも付く場合は、リストの数は1になる。
        /// </summary>
        private List<EvalNode> children = new List<EvalNode>();

        private ExpandState state;
        #endregion

        #region Constructor

        /// <summary>
        /// The node starts with no children and the default ExpandState. Children are built lazily
        /// by Calculate.
        /// </summary>
        public GroupNode(ReportNode definition)
        {
            Definition = definition;
        }
        #endregion

        #region Calculate

        /// <summary>
        /// 全データのRowに対して、このVariableを適用し、
        /// 値を計算する。
        /// 子Variableは、Valueが持っているリストの数(＝MasterRowの数)だけ計算する。
        /// </summary>
        public void Calculate(ExpandContext context, CancellationToken cancellationToken)
        {
            //中断要求の確認
            cancellationToken.ThrowIfCancellationRequested();

            // 展開済みの場合は、何もしない。
            if (State >= ExpandState.Expanding) return;

            // 親展開中の場合は、展開しない。
            if (RowParent?.Parent?.State < ExpandState.Expanded) return;

            // 自分より下層の展開中の場合も、展開しない。
            if (ColumnParent?.Parent?.State < ExpandState.Expanded) return;

            // 展開中に設定
            State = ExpandState.Expanding;

            // The checks above use the ordering of ExpandState. A node already at Expanding or
            // later returns at once, and setting Expanding before any recursion stops a node from
            // being re-entered through its own links. A missing parent gives a null lifted
            // comparison, which is false, so a node with no RowParent is not held back. Every
            // later branch reads Children[0], so one layout child is always made here first.
            if (Children.Count == 0)
                AddChild(Definition.BuildLayoutTree());

            // ただ単に親のrowsを子に継承する場合
            if (Definition.Relation == NodeRelation.Parent)
            {
                // expanded状態にする
                State = ExpandState.Calculated;

                // フィルタの取得
                var filter = GetValues(context);

                // フィルタ後の行番号配列を取得
                List<int> r = new List<int>();
                // The table is taken from the scope by the first segment of the binding path. Its
                // rows are viewed only through the row map built below.
                var indis = context.Scope.GetTable((Definition.Binding as NameReference).Path[0]);

                if (filter == null || filter.Count == 0)
                {
                    // With no filter values the row map is empty. SortableDataSource then reports
                    // one row whose values are all null, so the child still gets one value list,
                    // and it is flagged with HasError.
                    var policies = new SortableDataSource(indis, r.ToArray());
                    Children[0].Cache = policies;
                    Children[0].Values = policies.GetColumnValues(Definition);
                    Children[0].HasError = true;
                    Children[0].State = ExpandState.Calculated;

                    // 孫Variableを計算済みにする
                    foreach (var vd in Children)       // IList
                    {
                        // Every linked GroupNode under the child is closed as Calculated with an
                        // error flag and is not recursed into. A later Calculate call on those
                        // nodes therefore returns at once.
                        foreach (var vl in vd.Links)    // 子Variable
                        {
                            foreach (var v in vl.Value)     // Variableは複数あり得る。
                            {
                                if (v.Children.Count == 0) v.Children.Add(v.Definition.BuildLayoutTree());
                                v.Children[0].HasError = true;
                                v.Children[0].State = ExpandState.Calculated;
                                v.State = ExpandState.Calculated;
                            }
                        }
                    }
                }
                else
                {
                    // Row indexes are gathered from every filter entry whose Settings is a
                    // RowSetExpression, in filter order and with duplicates kept. For example,
                    // entries with rows {2,5} and {5,7} give the map {2,5,5,7}.
                    foreach (var f in filter)
                    {
                        var vof = f.Settings as RowSetExpression;
                        if (vof != null)
                            r.AddRange(vof.Rows);
                    }

                    var avf = new SortableDataSource(indis, r.ToArray());
                    Children[0].Cache = avf;
                    Children[0].Values = avf.GetColumnValues(Definition);
                    Children[0].State = ExpandState.Calculated;
                    foreach (var vd in Children)       // IList
                    {
                        foreach (var vl in vd.Links)    // 子Variable
                        {

                            // Variableの条件がDataFieldの場合、新しいフィルタで値を再取得する
                            if (vl.Key.Role == FieldRole.DataField)
                            {
                                var newFilter = avf.GetColumnValues(vl.Key);
                                foreach (var v in vl.Value)         // Variableは複数あり得る。
                                {
                                    if (v.Children.Count == 0) v.AddChild(v.Definition.BuildLayoutTree());
                                    v.Children[0].Cache = avf;
                                    v.Children[0].Values = newFilter;
                                    v.Children[0].State = ExpandState.Calculated;
                                    v.State = ExpandState.Calculated;
                                }
                            }
                            else
                            {
                                foreach (var v in vl.Value)         // Variableは複数あり得る。
                                {
                                    v.Calculate(context, cancellationToken);
                                }
                            }

                        }
                    }
                }
                // The Parent-relation branch returns here and skips both the shared link loop and
                // the cross calculation below.
                return;
            }
            else if (Definition.Role == FieldRole.DataField || Definition.Role == FieldRole.None)
            {
                // フィルタの取得
                var filter = GetValues(context);

                // Filterが0件の場合は、unknown
                if (filter == null || filter.Count == 0)
                {
                    // Only the first child is flagged. It keeps whatever Value it already had.
                    Children[0].HasError = true;
                }
                else
                {
                    // aggregate
                    for (int i = 0; i < Children.Count; i++)
                    {
                        Children[i].Value = filter[i];
                    }

                    // plus
                    for (int i = Children.Count; i < filter.Count; i++)
                    {
                        var vt = Definition.BuildLayoutTree();
                        AddChild(vt);
                        vt.Value = filter[i];
                    }
                }

                foreach (var vd in Children)       // IList
                    vd.State = ExpandState.Calculated;

                // expanded状態にする
                State = ExpandState.Calculated;
            }
            else
            {
                // Other roles stop at Expanded, not Calculated. Children are not given values
                // here, but their links are still walked below.
                State = ExpandState.Expanded;
            }

            // 子Variableを、Valueが持っているリストの数(＝MasterRowの数)だけ計算する。
            foreach (var vd in Children)       // IList
            {
                // Link keys that have both Leading and Trailing set are not calculated by this
                // loop.
                foreach (var vl in vd.Links)    // Variable
                {
                    if (vl.Key.Leading == null || vl.Key.Trailing == null)
                    {
                        foreach (var v in vl.Value)     // Variableは複数あり得る。
                        {
                            v.Calculate(context, cancellationToken);
                        }
                    }
                }
            }

            // Cross集計項目を計算する。
            if (Definition.Lookup != null)
            {
                // Cross calculation. For each lookup pair, the row path (mt) and column path (gt)
                // are resolved from this definition. Every row context is then paired with every
                // column context under each child, and one new GroupNode is made per definition
                // for each pair. For example, 3 row contexts, 2 column contexts and 1 definition
                // give 6 GroupNodes.
                foreach (var s in Definition.Lookup)
                {
                    foreach (var kvp in s)
                    {
                        var mt = GetPath(kvp.Key);
                        foreach (var vl in kvp.Value)
                        {
                            var gt = GetPath(vl.Key);
                            foreach (var vd in Children)
                            {
                                var mtvl = CollectContexts(vd, mt);
                                var gtvl = CollectContexts(vd, gt);

                                for (int i = 0; i < mtvl.Count; i++)
                                {
                                    // The row-side dictionary is fetched or made once per row
                                    // context. It is reused for all column contexts in the inner
                                    // loop.
                                    Dictionary<EvalNode, List<GroupNode>> dic = null;

                                    for (int j = 0; j < gtvl.Count; j++)
                                    {
                                        // 2系列の子データの掛け合わせを行う。

                                        // 子VariableDataをCross用に初期化
                                        if (vd.Edges == null)
                                            vd.Edges = new Dictionary<EvalNode, Dictionary<EvalNode, List<GroupNode>>>();

                                        // 掛け合わせの親側
                                        if (dic == null && !vd.Edges.TryGetValue(mtvl[i], out dic))
                                        {
                                            dic = new Dictionary<EvalNode, List<GroupNode>>();
                                            vd.Edges.Add(mtvl[i], dic);
                                        }

                                        // このリストを使用してVariableを計算する。
                                        List<GroupNode> list;
                                        // 掛け合わせの子側
                                        if (!dic.TryGetValue(gtvl[j], out list))
                                        {
                                            list = new List<GroupNode>();
                                            dic.Add(gtvl[j], list);
                                        }

                                        foreach (var gt2 in vl.Value)
                                        {
                                            // 項目分走らせる
                                            var v = new GroupNode(gt2);
                                            // Both parents are set before Calculate. These
                                            // assignments register the node in each parent's
                                            // links, and Calculate then checks both parents'
                                            // owning nodes for Expanded.
                                            v.RowParent = mtvl[i];      // 入力データは親行データ、
                                            v.ColumnParent = gtvl[j];         // 子行データ
                                            v.Calculate(context, cancellationToken);

                                            list.Add(v);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// variableを階層順にソートしてListを返す
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private List<ReportNode> GetPath(ReportNode node)
        {
            // Builds the chain from just below Definition down to node. Leading is followed before
            // Trailing, and each step is inserted at the front. Example: if node C has Leading B
            // and B has Leading Definition, the result is [B, C] and Definition itself is left
            // out. The chain must reach Definition, because the loop only stops there.
            var list = new List<ReportNode>();
            ReportNode vc = node;
            while (vc != Definition)
            {
                list.Insert(0, vc);
                if (vc.Leading != null)
                    vc = vc.Leading;
                else if (vc.Trailing != null)
                    vc = vc.Trailing;
            }
            return list;
        }

        /// <summary>
        /// 指定コンテキストに属する子コンテキストのうち、パスに該当するものを列挙する。
        /// </summary>
        /// <param name="node"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        private List<EvalNode> CollectContexts(EvalNode node, List<ReportNode> path)
        {
            // Results come in depth-first order of links and children. The path must be non-empty.
            var list = new List<EvalNode>();
            CollectContextsCore(node, path, 0, list);
            return list;
        }

        /// <summary>
        /// At each depth, the GroupNodes linked under path[depth] are looked up. Their EvalNode
        /// children are collected at the last depth, or descended into one level deeper otherwise.
        /// Example: path [B, C] collects the children of C-groups under every child of the B-groups
        /// of node.
        /// </summary>
        private void CollectContextsCore(EvalNode node, List<ReportNode> path, int depth, List<EvalNode> result)
        {
            if (depth == path.Count - 1)
            {
                foreach (var vv in node.Links[path[depth]])
                {
                    foreach (var vc in vv.Children)
                    {
                        result.Add(vc);
                    }
                }
            }
            else
            {
                foreach (var vv in node.Links[path[depth]])
                {
                    foreach (var vc in vv.Children)
                    {
                        CollectContextsCore(vc, path, depth + 1, result);
                    }
                }
            }
        }


        /// <summary>
        /// Variableと参照Listを元に計算して値を返す
        /// </summary>
        public IReadOnlyList<CellValue2> GetValues(ExpandContext context)
        {
            // With no Options, the result is one value. A string-valued definition yields
            // Key+Title, or null when both are empty; its Value itself is not used. Any other
            // value is wrapped as is.
            ReportNode vari = Definition;

            if (vari.Options == null)
            {
                CellValue3 vo = null;
                if (vari.Value is string)
                {
                    string str = vari.Key + vari.Title;
                    if (string.IsNullOrEmpty(str)) str = null;
                    vo = new CellValue3(str);
                }
                else
                {
                    vo = new CellValue3(vari.Value);
                }
                return new CellValue2[] { vo };
            }



            // Options are evaluated in a FormulaContext made from this node and the expand
            // context's scope, forced flag and parser options.
            var baseindis = vari.Options.Evaluate(new FormulaContext(this, context.Scope, context.IsForced, true, context.Options));

            var indis = baseindis;
            // Null results, results with zero or one entry, and definitions that expand in a
            // direction are returned unchanged. Only a multi-entry result with Direction None is
            // folded into one value below.
            if (indis == null || indis.Count <= 1 || Definition.Direction != ExpansionDirection.None)
                return indis;

            var sb = new StringBuilder(string.Empty);
            // Non-null values are joined with commas into one string. For example, "A", null and
            // "B" give "A,B".
            foreach (var o in indis)
            {
                if (o.Value != null)
                {
                    if (sb.Length > 0)
                        sb.Append(',');
                    sb.Append(o.Value.ToString());
                }
            }
            var generateVarval = new CellValue3(sb.ToString());

            var indi = (EvalSettings)null;
            // The first non-null Settings becomes the merge target, and every later Settings is
            // merged into that same object. The target is the first entry's own Settings instance,
            // so it is changed in place.
            for (int i = 0; i < baseindis.Count; i++)
            {
                if (indi == null)
                {
                    if (baseindis[i] != null)
                        indi = baseindis[i].Settings;
                }
                else if (baseindis[i] != null && baseindis[i].Settings != null)
                {
                    indi.MergeFrom(baseindis[i].Settings);
                }
            }

            if (indi != null)
                generateVarval.Settings = indi;

            return new List<CellValue2>() { generateVarval };
        }

        /// <summary>
        /// Builds a CompositeSettings: the RowParent result goes into Right and the ColumnParent
        /// result into Left. A missing parent or a null result leaves that side unset.
        /// </summary>
        public EvalSettings CreateValue()
        {
            EvalSettings indi = new CompositeSettings();
            if (RowParent != null)
            {
                var p = RowParent.CreateResult();
                if (p != null)
                    indi.Right = p;
            }
            if (ColumnParent != null)
            {
                var p = ColumnParent.CreateResult();
                if (p != null)
                    indi.Left = p;
            }

            return indi;
        }
        #endregion
    }

    /// <summary>
    /// A read-only view of a TableDataSourceNode's table through an optional row map. It also
    /// caches column values per ReportNode, and those cached lists stay aligned to the current row
    /// order.
    /// </summary>
    internal class SortableDataSource : ITableDataSource
    {
        public SortableDataSource(TableDataSourceNode source, int[] rowMap)
        {
            this.source = source;
            this.rowMap = rowMap;
        }

        #region Member

        /// <summary>
        /// The wrapped table node. Column names and indexes always come straight from its table.
        /// </summary>
        private TableDataSourceNode source;
        /// <summary>
        /// Maps view rows to table rows. Null means the identity, and an empty array means no
        /// matching rows.
        /// </summary>
        private int[] rowMap;

        #endregion

        #region Property

        public TableDataSourceNode Source
        {
            get
            {
                return source;
            }
        }

        /// <summary>
        /// The first assignment stores the map as given. Later assignments are treated as positions
        /// in the current view and are composed with the existing map: new[i] = old[value[i]].
        /// Example: old {5,7,9} and value {2,0} give {9,5}. A null value is ignored once a map
        /// exists.
        /// </summary>
        public int[] RowMap
        {
            get
            {
                return rowMap;
            }
            set
            {
                if (rowMap == null)
                {
                    rowMap = value;
                }
                else if (value != null)
                {
                    var np = new int[value.Length];
                    for (var i = 0; i < value.Length; i++)
                    {
                        np[i] = rowMap[value[i]];
                    }

                    rowMap = np;

                    // Cached column lists are positional, so they are reordered with the same
                    // positions. This keeps GetColumnValues consistent without reading the table
                    // again.
                    if (columnValues.Count > 0)
                    {
                        var dx = new List<KeyValuePair<ReportNode, List<CellValue2>>>();
                        dx.AddRange(columnValues);
                        columnValues.Clear();

                        foreach (var kvp in dx)
                        {
                            var nwd = new List<CellValue2>();

                            foreach (int np2 in value)
                            {
                                nwd.Add(kvp.Value[np2]);
                            }

                            columnValues.Add(kvp.Key, nwd);
                        }
                    }
                }
            }
        }
        #endregion

        #region Methods

        public int GetColumnCount()
        {
            return source.Table.GetColumnCount();
        }
        public int GetColumnIndex(string name)
        {
            return source.Table.GetColumnIndex(name);
        }
        public string GetColumnName(int index)
        {
            return source.Table.GetColumnName(index);
        }

        /// <summary>
        /// With no map, the table's own count is used. An empty map still reports one row, so
        /// callers build exactly one placeholder value.
        /// </summary>
        public int GetRowCount()
        {
            if (rowMap == null)
                return source.Table.GetRowCount();

            if (rowMap.Length == 0)
                return 1;

            return rowMap.Length;
        }
        public object GetValue(int row, int column)
        {
            if (rowMap == null)
                return source.Table.GetValue(row, column);

            // The single placeholder row of an empty map reads as null in every column. Otherwise
            // the view row is translated through the map.
            if (rowMap.Length == 0)
                return null;

            return source.Table.GetValue(rowMap[row], column);
        }

        public object GetValue2(int row, string name)
        {
            // Resolves the column by name on every call.
            return ((ITableDataSource)this).GetValue(row, ((ITableDataSource)this).GetColumnIndex(name));
        }
        #endregion

        #region GetColumnValues

        /// <summary>
        /// Cached per ReportNode. Lists are created once and then only reordered by the RowMap
        /// setter or replaced by SetColumnValues.
        /// </summary>
        Dictionary<ReportNode, List<CellValue2>> columnValues = new Dictionary<ReportNode, List<CellValue2>>();

        /// <summary>
        /// Returns the cached list when present. Otherwise it reads the Caption column for every
        /// view row and caches the result. A node with a null Caption caches and returns null.
        /// </summary>
        public List<CellValue2> GetColumnValues(ReportNode node)
        {
            if (!columnValues.TryGetValue(node, out List<CellValue2> list))
            {
                #region 対象VariableのlistValue取得

                if (node.Caption != null)
                {
                    var indi = -1;
                    try
                    {
                        // A failed column lookup becomes -1, and then every row yields a null
                        // value instead of an exception.
                        indi = ((ITableDataSource)this).GetColumnIndex(node.Caption);
                    }
                    catch
                    {
                        indi = -1;
                    }

                    list = new List<CellValue2>();

                    // Formatting applies only when the node has Options and a Key or Title. Each
                    // value is formatted with node.Validation and wrapped as Key+value+Title. For
                    // example, Key "[" and Title "]" around a formatted "5" give "[5]".
                    var cr = node.Options != null && (node.Key != null || node.Title != null);


                    for (int i = 0; i < ((ITableDataSource)this).GetRowCount(); i++)
                    {
                        object o = null;
                        if (indi >= 0)
                        {
                            o = ((ITableDataSource)this).GetValue(i, indi);
                        }

                        if (cr)
                        {
                            o = ValueFormatter.Format(o, node.Validation);
                            o = node.Key + (o != null ? o.ToString() : null) + node.Title;
                        }

                        list.Add(new CellValue3(o));
                    }
                }

                columnValues.Add(node, list);

                #endregion
            }

            return list;

        }
        #endregion

        #region SetColumnValues

        public void SetColumnValues(ReportNode node, List<CellValue2> values)
        {
            // Replaces or adds the cached list for node. The list should have one entry per view
            // row, because later RowMap changes index into it by position.
            columnValues[node] = values;
        }
        #endregion

        #region GetRawColumnValues

        /// <summary>
        /// 指定列の値をそのまま取得する。
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private List<CellValue2> GetRawColumnValues(string name)
        {
            // Unlike GetColumnValues, this neither caches nor formats. It reads through the row
            // map, so the values follow the current order.
            var indi = ((ITableDataSource)this).GetColumnIndex(name);
            var list = new List<CellValue2>();

            for (int i = 0; i < ((ITableDataSource)this).GetRowCount(); i++)
            {
                var o = ((ITableDataSource)this).GetValue(i, indi);

                list.Add(new CellValue3(o));
            }
            return list;
        }
        #endregion

        /// <summary>
        /// 行をソートする
        /// </summary>
        /// <param name="node"></param>
        public void SortRows(ReportNode node)
        {
            // Zero or one view row needs no sorting; this includes the placeholder row of an empty
            // map.
            if (((ITableDataSource)this).GetRowCount() <= 1) return;

            #region Sort独自指定
            // Custom sort keys take precedence over GroupKey. Each key uses the last node of its
            // list, or this node when the list is empty.
            if (node.Pending != null)
            {
                var cop = new MultiKeyComparer();
                cop.source = this;
                cop.sortKeys = new List<ValueTuple<ReportNode, SortOrder2, object[]>>();

                foreach (var vt in node.Pending)
                {
                    if (vt.Item1 != null && vt.Item1.Count > 0)
                    {
                        cop.sortKeys.Add(new ValueTuple<ReportNode, SortOrder2, object[]>(vt.Item1.Last(), vt.Item2, vt.Item3));
                    }
                    else
                    {
                        cop.sortKeys.Add(new ValueTuple<ReportNode, SortOrder2, object[]>(node, vt.Item2, vt.Item3));
                    }
                }

                int rowCount = ((ITableDataSource)this).GetRowCount();
                var orders = new List<(List<object>, int)>();

                // ソートに使用する値配列を生成
                for (int i = 0; i < rowCount; i++)
                {
                    // Only the first key's value is computed up front. MultiKeyComparer appends
                    // further key values to each row's list only when earlier keys tie.
                    var value = GetSortValue(i, cop.sortKeys[0]);
                    var list = new List<object>();
                    list.Add(value);
                    orders.Add((list, i));
                }

                // ソート
                orders.Sort(cop.Compare);

                // 行情報の並び替え
                var rows = new List<int>();
                foreach (var order in orders)
                    rows.Add(order.Item2);

                // 取得リストにセット
                RowMap = rows.ToArray();

                return;
            }
            #endregion

            #region Sort
            // Plain ascending or descending sort on the Caption column. Any other GroupKey leaves
            // the order unchanged.
            if (node.GroupKey == SortOrder2.Asc || node.GroupKey == SortOrder2.Desc)
            {
                var ca = new SingleKeyComparer();

                var sorts = new List<(object key, int index)>();
                int rowCount = ((ITableDataSource)this).GetRowCount();
                int index = ((ITableDataSource)this).GetColumnIndex(node.Caption);

                // ソート用リストを生成
                for (int i = 0; i < rowCount; i++)
                {
                    sorts.Add((((ITableDataSource)this).GetValue(i, index), i));
                }

                // ソートオブジェクトの優先度をセット
                ca.direction = 1;
                if (node.GroupKey == SortOrder2.Desc)
                    ca.direction = -1;

                // ソート
                sorts.Sort(ca.Compare);

                // 行情報の並び替え
                var rows = new List<int>();
                foreach (var sorth in sorts)
                {
                    rows.Add(sorth.index);
                }

                // 取得リストにセット
                RowMap = rows.ToArray();
            }
            #endregion
        }

        /// <summary>
        /// Sort オブジェクト独自判定用
        /// </summary>
        /// <param name="row"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        private object GetSortValue(int row, System.ValueTuple<ReportNode, SortOrder2, object[]> key)
        {
            // The value comes from the cached column list for the key's node, so GetColumnValues
            // fills that cache as a side effect.
            var value = this.GetColumnValues(key.Item1)[row].Value;

            // A value equal to one of the key's listed special values is replaced by a marker
            // holding its position in that array. For example, with specials [X, Y], a value Y
            // becomes a marker with Index 1.
            if (key.Item3 != null)
            {
                for (int i = 0; i < key.Item3.Length; i++)
                {
                    if (object.Equals(value, key.Item3[i]))
                    {
                        return new SpecialValueKey(i);
                    }
                }
            }

            return value;
        }

        /// <summary>
        /// Sort オブジェクト独自判定用
        /// </summary>
        private class SpecialValueKey
        {
            /// <summary>
            /// Position of the matched special value. CompareSortValues orders markers by this
            /// index.
            /// </summary>
            public int Index;

            public SpecialValueKey(int index)
            {
                this.Index = index;
            }
        }

        /// <summary>
        /// Sort オブジェクトソート用の比較要求オブジェクト
        /// </summary>
        private sealed class MultiKeyComparer
        {
            /// <summary>
            /// Sort オブジェクト独自判定用
            /// </summary>
            public List<System.ValueTuple<ReportNode, SortOrder2, object[]>> sortKeys;

            /// <summary>
            /// Used to compute later key values on demand, by row index.
            /// </summary>
            public SortableDataSource source;


            /// <summary>
            /// ソート条件に使用する配列
            /// </summary>
            public int Compare(ValueTuple<List<object>, int> x, ValueTuple<List<object>, int> y)
            {
                // 先頭のソート条件で行を比較する。
                int result = SortableDataSource.CompareSortValues(x.Item1[0], y.Item1[0], sortKeys[0].Item2);

                // 先頭で行が同じと判定された場合は、以降のソート条件で比較を行う。
                if (result == 0 && sortKeys.Count > 1)
                {
                    // Each row's value list is extended at most once per key level. The list is a
                    // reference held in the tuple, so values added during one comparison are
                    // reused by later comparisons.
                    for (int i = 1; i < sortKeys.Count; i++)
                    {
                        if (x.Item1.Count == i)
                        {
                            x.Item1.Add(source.GetSortValue(x.Item2, sortKeys[i]));
                        }
                        if (y.Item1.Count == i)
                        {
                            y.Item1.Add(source.GetSortValue(y.Item2, sortKeys[i]));
                        }

                        result = SortableDataSource.CompareSortValues(x.Item1[i], y.Item1[i], sortKeys[i].Item2);
                        if (result != 0)
                            break;
                    }
                }

                // 以降の比較要素で同じと判断されたものは、ソート条件の行順序になるように返す。
                if (result == 0)
                {
                    if (x.Item2 < y.Item2)
                    {
                        result = -1;
                    }
                    else
                    {
                        result = 1;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Compares (value, row index) pairs by value, breaking ties by row index. The whole result
        /// is then scaled by direction.
        /// </summary>
        private sealed class SingleKeyComparer
        {
            /// <summary>
            /// Asc, Desc用の比較要求オブジェクト
            /// </summary>
            public int direction;

            public int Compare(System.ValueTuple<object, int> x, System.ValueTuple<object, int> y)
            {
                var result = ValueComparer.Compare(x.Item1, y.Item1);
                if (result == 0)
                {
                    result = x.Item2.CompareTo(y.Item2);
                }
                return direction * result;
            }
        }


        /// <summary>
        /// Special-value markers sort before ordinary values and among themselves by index.
        /// Ordinary values use ValueComparer. Desc negates the result, so markers move to the end.
        /// Example: markers 0 and 1 against 42 sort as 0, 1, 42 ascending and as 42, 1, 0
        /// descending.
        /// </summary>
        internal static int CompareSortValues(object x, object y, SortOrder2 order)
        {
            var result = 0;

            var xa = x as SpecialValueKey;
            if (xa != null)
            {
                var xb = y as SpecialValueKey;
                if (xb != null)
                {
                    if (xa.Index < xb.Index)
                    {
                        result = -1;
                    }
                    else if (xa.Index > xb.Index)
                    {
                        result = 1;
                    }
                }
                else
                {
                    result = -1;
                }
            }
            else if (y is SpecialValueKey)
            {
                result = 1;
            }
            else
            {
                result = ValueComparer.Compare(x, y);
            }

            if (order == SortOrder2.Desc)
            {
                return -result;
            }
            else
            {
                return result;
            }
        }

    }

    /// <summary>
    /// Carries the scope, forced flag and parser options through Calculate into every
    /// FormulaContext and table lookup.
    /// </summary>
    internal class ExpandContext
    {
        public IDataSource Scope;
        public bool IsForced;
        public ParserOptions Options;
    }

    /// <summary>
    /// Exposes one row of a DataTable by column name.
    /// </summary>
    internal class DataTableRow : IRowSource
    {
        System.Data.DataTable table;
        Dictionary<string, int> columns;
        int rowIndex;

        public DataTableRow(System.Data.DataTable table, Dictionary<string, int> columns, int rowIndex)
        {
            this.table = table;
            this.columns = columns;
            this.rowIndex = rowIndex;
        }

        /// <summary>
        /// 取得できるプロパティ一覧を取得する
        /// <para>テンプレートの〇〇.△△部分の△△を取得する</para>
        /// </summary>
        public IReadOnlyCollection<string> GetColumnNames()
        {
            // Names come from the supplied dictionary, not from the table's columns.
            return this.columns.Keys;
        }

        /// <summary>
        /// プロパティの値を取得できます。
        /// <para>テンプレートの〇〇.△△の値を取得する</para>
        /// </summary>
        /// <param name="name">プロパティを表す文字列</param>
        /// <returns>プロパティの値</returns>
        public object GetCellValue(string name)
        {
            // Reads through the DataRow string indexer, which throws ArgumentException for a
            // column name the table does not have.
            return this.table.Rows[this.rowIndex][name];
        }
    }

    /// <summary>
    /// 指標を集約したクラス
    /// </summary>
    internal class ValueGroup : EvalSettings, IEnumerable
    {
        /// <summary>
        /// Starts with one table node mapped to the set holding only this row index.
        /// </summary>
        public ValueGroup(IDataSource scope, TableDataSourceNode node, int index)
        {
            this.Scope = scope;

            IndexSet vl = new IndexSet();
            vl.Add(index);
            this.Cells.Add(node, vl);
        }

        /// <summary>
        /// Stores the given set itself, not a copy.
        /// </summary>
        public ValueGroup(IDataSource scope, TableDataSourceNode node, IndexSet indexes)
        {
            this.Scope = scope;
            this.Cells.Add(node, indexes);
        }

        private IDataSource scope;

        public IDataSource Scope
        {
            get
            {
                return scope;
            }
            set
            {
                scope = value;
            }
        }

        private Dictionary<TableDataSourceNode, IndexSet> cells = new Dictionary<TableDataSourceNode, IndexSet>();

        public Dictionary<TableDataSourceNode, IndexSet> Cells
        {
            get
            {
                return cells;
            }
            set
            {
                cells = value;
            }
        }

        /// <summary>
        /// データコンテキストのインデックス
        /// </summary>
        private EvalSettings leftValue;


        public EvalSettings LeftValue
        {
            get
            {
                return leftValue;
            }
            set
            {
                leftValue = value;
            }
        }
        private EvalSettings rightValue;

        public EvalSettings RightValue
        {
            get
            {
                return rightValue;
            }
            set
            {
                rightValue = value;
            }
        }

        /// <summary>
        /// Cross用に追加されたIndis
        /// </summary>
        private IWorkbook2 style;

        public IWorkbook2 Style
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

        /// <summary>
        /// 現在の指標にもう一方の指標を追加する。
        /// </summary>
        public bool MergeFrom(EvalSettings new_cia)
        {
            // Merging happens only with another ValueGroup of the same scope, and the result
            // reports whether it happened. Indexes of a table already present are added into this
            // group's set. A new table's set is stored as the same instance, so later changes to
            // it through either group reach both.
            if (new_cia is ValueGroup new_ma && new_ma.Scope == this.Scope)
            {
                // ディクショナリのValue結合
                // IndisManagerが違うIndisの結合は出来ない

                foreach (var kvp in new_ma.Cells)
                {
                    if (this.Cells.TryGetValue(kvp.Key, out IndexSet bHash))
                    {
                        foreach (var na in kvp.Value)
                            bHash.Add(na);
                    }
                    else
                    {
                        this.Cells.Add(kvp.Key, kvp.Value);
                    }
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 保持している指標全てを列挙する。
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            // A group with a scope enumerates as itself. A scopeless group enumerates its Left and
            // Right values, skipping nulls.
            if (this.Scope != null)
            {
                return new List<EvalSettings>() { this }.GetEnumerator();
            }
            else
            {
                var list = new List<EvalSettings>();
                if (this.LeftValue != null)
                {
                    list.Add(this.LeftValue);
                }
                if (this.RightValue != null)
                {
                    list.Add(this.RightValue);
                }
                return list.GetEnumerator();
            }
        }
    }

    /// <summary>
    /// A set of row indexes that enumerates in ascending order. A copy made with the IndexSet
    /// constructor shares storage until either side calls a changing method, which then copies it
    /// first.
    /// </summary>
    internal class IndexSet : IEnumerable<int>
    {
        public IndexSet()
        {
            items = new HashSet<int>();
        }

        /// <summary>
        /// Shares the other set's storage and marks only this instance as shared. Changes through
        /// this instance copy first; changes through the other do not, so they stay visible here.
        /// </summary>
        public IndexSet(IndexSet indi)
        {
            items = indi.items;
            shared = true;
        }

        /// <summary>
        /// Takes ownership of the given set without copying it.
        /// </summary>
        public IndexSet(HashSet<int> set)
        {
            this.items = set;
        }

        public IndexSet(IEnumerable<int> indis)
        {
            this.items = new HashSet<int>(indis);
        }

        /// <summary>
        /// indisを保持するHashSet
        /// </summary>
        private HashSet<int> items;

        /// <summary>
        /// 保持しているindis数
        /// </summary>
        public int Count
        {
            get
            {
                return this.items.Count;
            }
        }

        /// <summary>
        /// 返却用配列
        /// 値の変更があると、リセットされる
        /// </summary>
        private List<int> sortedCache;

        /// <summary>
        /// 保持しているindisを昇順の配列で取得
        /// </summary>
        public List<int> SortedItems
        {
            get
            {
                // The sorted list is built on first use and kept until a change clears it. Callers
                // get the cached list itself.
                if (this.sortedCache == null)
                {
                    this.sortedCache = new List<int>();
                    this.sortedCache.AddRange(items);

                    this.sortedCache.Sort();
                }
                return this.sortedCache;
            }
        }

        private bool shared = false;

        /// <summary>
        /// indisを追加メソッド
        /// </summary>
        /// <param name="value"></param>
        public void Add(int value)
        {
            // Copy-on-write comes first, then the sorted cache is invalidated. Adding an existing
            // value leaves the set unchanged.
            this.LookInto();
            items.Add(value);
        }

        /// <summary>
        /// 指定indisを削除
        /// </summary>
        /// <param name="value"></param>
        public void Remove(int value)
        {
            // Copying and invalidation happen only when the value is present, so removing a
            // missing value costs nothing.
            if (this.items.Contains(value))
            {
                this.LookInto();
                items.Remove(value);
            }
        }

        /// <summary>
        /// 指定Indisを含める
        /// </summary>
        public void UnionWith(IndexSet other)
        {
            // A null or empty other set does nothing and triggers no copy. The other set is
            // enumerated through its sorted cache.
            if (other != null && other.Count > 0)
            {
                this.LookInto();

                foreach (var i in other)
                {
                    this.items.Add(i);
                }
            }
        }

        /// <summary>
        /// 指定indsの存在確認
        /// </summary>
        /// <param name="indi"></param>
        /// <returns></returns>
        public bool Contains(int indi)
        {
            return this.items.Contains(indi);
        }

        /// <summary>
        /// 指定Indisとの積集合に置き換える
        /// </summary>
        /// <param name="indis"></param>
        public void IntersectWith(IndexSet indis)
        {
            // Iterates the smaller set and probes the larger one. Example: {1,2,3} with {2,3,4,5}
            // checks three values and keeps {2,3}. The result is a new set, so shared storage is
            // never changed.
            HashSet<int> newSet = new HashSet<int>();

            var hash1 = items;
            var hash2 = indis.items;

            if (hash1.Count < hash2.Count)
            {
                foreach (int indi in hash1)
                {
                    if (hash2.Contains(indi))
                    {
                        newSet.Add(indi);
                    }
                }
            }
            else
            {
                foreach (int indi in hash2)
                {
                    if (hash1.Contains(indi))
                    {
                        newSet.Add(indi);
                    }
                }
            }

            this.items = newSet;
            this.shared = false; //新しいHashSetを作ったので、リセット

            this.sortedCache = null;

        }

        /// <summary>
        /// 2つのIndis同士の積集合を算出します。
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static IndexSet Intersect(IndexSet a, IndexSet b)
        {
            // Same smaller-set probe as IntersectWith, but leaves both inputs unchanged and
            // returns a new unshared set.
            HashSet<int> newSet = new HashSet<int>();
            if (a.Count < b.Count)
            {

                foreach (int indi in a.items)
                {
                    if (b.items.Contains(indi))
                    {
                        newSet.Add(indi);
                    }
                }
            }
            else
            {
                foreach (int indi in b.items)
                {
                    if (a.items.Contains(indi))
                    {
                        newSet.Add(indi);
                    }
                }
            }
            return new IndexSet(newSet);
        }

        /// <summary>
        /// 共有しているHashSetを変更する前に、
        /// このメソッドを呼ぶ
        /// </summary>
        private void LookInto()
        {
            // Must run before any change to items. A shared set is copied once and then owned; the
            // sorted cache is cleared in every case.
            if (shared)
            {
                this.items = new HashSet<int>(items);
                shared = false;
            }

            this.sortedCache = null;
        }
        /// <summary>
        /// Enumerates in ascending order through SortedItems. Changing the set while enumerating
        /// does not affect the current loop, because a change replaces the cache rather than
        /// editing it.
        /// </summary>
        public IEnumerator<int> GetEnumerator()
        {
            foreach (var ix in SortedItems)
                yield return ix;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            foreach (var ix in SortedItems)
                yield return ix;
        }
    }

}
