/*
 * Turns a parsed template formula into evaluable arguments. Literals become constant values, name
 * references become data queries, function calls map to a fixed set of registered functions, and
 * cell references become template paths. Paths come from searching the Leading and Trailing links
 * for nodes shared by the formula's node and the referenced node. Each path records upward
 * direction steps from the formula's node and downward node steps to the target.
 */
namespace GrapeCity.Documents.Excel.Template
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using GrapeCity.Documents.Excel;
  using GrapeCity.Documents.Excel.Resources;
  using GrapeCity.Documents.Excel.Template;
  internal class FormulaResolver
  {
    /// <summary>
    /// Keyed by each function's Name; Resolve looks names up upper-cased, so a match needs the
    /// registered Name in upper case.
    /// </summary>
    private Dictionary<string, TemplateFunction> functions = new Dictionary<string, TemplateFunction>();
    public FormulaResolver()
    {
      var list = new List<TemplateFunction>();
      list.Add(new AddFunction());
      list.Add(new SubtractFunction());
      list.Add(new MultiplyFunction());
      list.Add(new DivideFunction());
      list.Add(new SumFunction());
      list.Add(new CountFunction());
      list.Add(new AverageFunction());
      list.Add(new MaxFunction());
      list.Add(new MinFunction());
      list.Add(new ProductFunction());
      list.Add(new VarianceFunction());
      list.Add(new PopulationVarianceFunction());
      list.Add(new StdDevFunction());
      list.Add(new PopulationStdDevFunction());
      list.Add(new ConcatFunction());
      list.Add(new PageNumberFunction());
      list.Add(new PageCountFunction());
      foreach (var function in list)
      {
        // Dictionary.Add throws if two functions share a Name.
        this.functions.Add(function.Name, function);
      }
    }

    public FormulaArgument Resolve(ResolveContext context, Expression2 expression)
    {
      if (expression == null)
      {
        return null;
      }
      CellReferenceOperand cellReference = expression as CellReferenceOperand;
      if (cellReference != null)
      {
        var node = context.Node;
        // The prefix runs up to and including the first "!" in the node's description, or is empty
        // when there is none, since IndexOf then returns -1.
        int separatorIndex = node.Description.IndexOf("!");
        string sheetPrefix = node.Description.Substring(0, separatorIndex + 1);
        string columnName = CellReferenceHelper.GetColumnName(cellReference.Column);
        // The key's row number is one more than Row, e.g. Row 4 builds a key ending in 5.
        string key = sheetPrefix + columnName + (cellReference.Row + 1);
        ReportNode target;
        // A reference to an address with no template node resolves to null, which the
        // function-call branch drops.
        if (!context.Nodes.TryGetValue(key, out target))
        {
          return null;
        }
        if (target == null)
        {
          return null;
        }
        return new PathReference(FindPaths(node, target));
      }
      NameReference nameReference = expression as NameReference;
      if (nameReference != null)
      {
        // Name parts are copied to an array and queried against the data source only at evaluation
        // time.
        return new NamedRangeReference(nameReference.Path.ToArray());
      }
      FunctionCall functionCall = expression as FunctionCall;
      if (functionCall != null)
      {
        var arguments = new List<FormulaArgument>();
        foreach (var operand in functionCall.Operands)
        {
          FormulaArgument argument = this.Resolve(context, operand);
          // Dropped arguments shift later ones left, so a function sees fewer arguments than were
          // written.
          if (argument != null)
            arguments.Add(argument);
        }
        TemplateFunction function;
        if (this.functions.TryGetValue((functionCall.Name).ToUpper(), out function))
        {
          return new FunctionCall2(function, arguments);
        }
        else
        {
          // Unknown function names raise an error that includes the node's description.
          throw new InvalidTemplateException(context.Node.Description + TemplateMessages.InvalidFunctionName);
        }
      }
      var numberLiteral = expression as NumberLiteral;
      if (numberLiteral != null)
      {
        return new LiteralValue(numberLiteral.Value);
      }
      TextLiteral textLiteral = expression as TextLiteral;
      if (textLiteral != null)
      {
        return new LiteralValue(textLiteral.Value);
      }
      LogicalLiteral logicalLiteral = expression as LogicalLiteral;
      if (logicalLiteral != null)
      {
        return new LiteralValue(logicalLiteral.Value);
      }
      ErrorLiteral errorLiteral = expression as ErrorLiteral;
      if (errorLiteral != null)
      {
        return new LiteralValue(errorLiteral.Value);
      }
      ParenthesizedExpression parenthesized = expression as ParenthesizedExpression;
      if (parenthesized != null)
      {
        // Parentheses only group, so the single inner operand is resolved in their place.
        return this.Resolve(context, parenthesized.Operands[0]);
      }
      // Any expression kind not handled above is rejected.
      throw new NotSupportedException();
    }

    /// <summary>
    /// Returns one path per shared node; several shared nodes give several alternative paths, which
    /// PathReference intersects.
    /// </summary>
    public static List<List<PathSegment2>> FindPaths(ReportNode source, ReportNode target)
    {
      var paths = new List<List<PathSegment2>>();
      HashSet<ReportNode> common = new HashSet<ReportNode>();
      var ancestors = new HashSet<ReportNode>();
      Queue<ReportNode> queue = new Queue<ReportNode>();
      // First pass gathers the source and everything reachable from it through Leading and
      // Trailing.
      queue.Enqueue(source);
      while (queue.Count > 0)
      {
        ReportNode current = queue.Dequeue();
        ancestors.Add(current);
        if (current.Leading != null)
        {
          queue.Enqueue(current.Leading);
        }
        if (current.Trailing != null)
        {
          queue.Enqueue(current.Trailing);
        }
      }
      // Second pass walks from the target and stops on each branch at the first node in the
      // source's set, so only the nearest shared nodes are kept.
      queue.Enqueue(target);
      while (queue.Count > 0)
      {
        var current = queue.Dequeue();
        if (ancestors.Contains(current))
        {
          common.Add(current);
          continue;
        }
        if (current.Leading != null)
        {
          queue.Enqueue(current.Leading);
        }
        if (current.Trailing != null)
        {
          queue.Enqueue(current.Trailing);
        }
      }
      if (common.Count > 0)
      {
        foreach (var node in common)
        {
          List<ReportNode> sourcePath = FormulaResolver.FindPath(source, node);
          List<ReportNode> targetPath = FormulaResolver.FindPath(target, node);
          var path = new List<PathSegment2>();
          // Each upward move from the source becomes Left when it followed Leading and Top when it
          // followed Trailing.
          if (sourcePath.Count > 1)
          {
            for (int index = 1; index < sourcePath.Count; index++)
            {
              if (sourcePath[index] == sourcePath[index - 1].Leading)
              {
                path.Add(new DirectionStep(PathDirection.Left));
                continue;
              }
              path.Add(new DirectionStep(PathDirection.Top));
            }
          }
          if (targetPath.Count > 1)
          {
            // Node steps run from just below the shared node down to the target, which is the last
            // step.
            for (var index = targetPath.Count - 2; index >= 0; index--)
            {
              path.Add(new NodeStep(targetPath[index]));
            }
          }
          paths.Add(path);
        }
      }
      else
      {
        // With no shared node, the path starts at Root and lists, from the far end down to the
        // target, the chain FindPath returns for a null target, which is the target's first chain
        // to a node with no links.
        var list = new List<PathSegment2>();
        list.Add(new DirectionStep(PathDirection.Root));
        List<ReportNode> rootPath = FormulaResolver.FindPath(target, null);
        if (rootPath.Count > 0)
        {
          for (var index = rootPath.Count - 1; index >= 0; index--)
          {
            list.Add(new NodeStep(rootPath[index]));
          }
        }
        paths.Add(list);
      }
      return paths;
    }

    /// <summary>
    /// Breadth-first search from start over Leading and Trailing. It returns the first path that
    /// reaches target, or else the path to the first node with neither link; a start equal to
    /// target gives a one-item list.
    /// </summary>
    internal static List<ReportNode> FindPath(ReportNode start, ReportNode target)
    {
      List<ReportNode> found = null;
      if (target == start)
      {
        var single = new List<ReportNode>();
        single.Add(target);
        return single;
      }
      List<ReportNode> firstLeafPath = null;
      Queue<Tuple<ReportNode, List<ReportNode>>> queue = new Queue<Tuple<ReportNode, List<ReportNode>>>();
      var path = new List<ReportNode>();
      path.Add(start);
      queue.Enqueue(new Tuple<ReportNode, List<ReportNode>>(start, path));
      while (queue.Count > 0)
      {
        Tuple<ReportNode, List<ReportNode>> entry = queue.Dequeue();
        ReportNode current = entry.Item1;
        if (current == target)
        {
          found = entry.Item2;
          break;
        }
        if (current.Leading != null && current.Trailing != null)
        {
          path = entry.Item2;
          // On a fork the Trailing side gets a copy so the two routes never share one list; the
          // Leading side reuses the dequeued list.
          var copy = new List<ReportNode>(path);
          path.Add(current.Leading);
          copy.Add(current.Trailing);
          queue.Enqueue(new Tuple<ReportNode, List<ReportNode>>(current.Leading, path));
          queue.Enqueue(new Tuple<ReportNode, List<ReportNode>>(current.Trailing, copy));
          continue;
        }
        if (current.Leading != null)
        {
          path = entry.Item2;
          path.Add(current.Leading);
          queue.Enqueue(new Tuple<ReportNode, List<ReportNode>>(current.Leading, path));
          continue;
        }
        if (current.Trailing != null)
        {
          path = entry.Item2;
          path.Add(current.Trailing);
          queue.Enqueue(new Tuple<ReportNode, List<ReportNode>>(current.Trailing, path));
          continue;
        }
        if (firstLeafPath == null)
        {
          firstLeafPath = entry.Item2;
        }
      }
      if (found != null)
      {
        return found;
      }
      return firstLeafPath;
    }
  }
}
