/*
 * A node in a calculation tree owned by a CalcRequest. Each node pairs a parsed expression with
 * its range value, error and state. A parent keeps at most one child per expression, compared with
 * ==. Clone rebuilds the whole subtree and re-links each copied child's Parent to its new owner.
 */
#nullable disable
using GrapeCity.Documents.Drawing;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
  internal partial class CalcNode
  {
    private CalcRequest host;
    public CalcState2 state;
    private CalcNode parent;
    private readonly List<CalcNode> children = new List<CalcNode>();
    private Operand expression;
    private RangeReference value;
    private CalcError error;

    public CalcRequest Host
    {
      get => this.host;
      private set => this.host = value;
    }

    public CalcNode Parent
    {
      get => this.parent;
      set => this.parent = value;
    }

    public List<CalcNode> Children => this.children;

    public Operand Expression
    {
      get => this.expression;
      set => this.expression = value;
    }

    public RangeReference Value
    {
      get => this.value;
      set => this.value = value;
    }

    public CalcError Error
    {
      get => this.error;
      set => this.error = value;
    }

    public bool IsValid => this.state == CalcState2.Valid;

    public bool IsDirty => this.state == CalcState2.Dirty;

    public CalcNode(CalcRequest owner) => this.Host = owner;

    /// <summary>
    /// Linear scan in insertion order that returns the first child whose expression is == to ast,
    /// or null if none matches.
    /// </summary>
    public CalcNode FindChild(Operand ast)
    {
      foreach (CalcNode node in this.Children)
      {
        if (node.Expression == ast)
          return node;
      }
      return (CalcNode) null;
    }

    /// <summary>
    /// Throws ArgumentException on a duplicate expression, which keeps FindChild's first match the
    /// only match. Parent is set before the child is appended.
    /// </summary>
    public void AddChild(CalcNode child)
    {
      foreach (CalcNode node in this.Children)
      {
        if (node.Expression == child.Expression)
          throw new System.ArgumentException("Child expression already exists.", nameof (child));
      }
      child.Parent = this;
      this.Children.Add(child);
    }

    /// <summary>
    /// The copy keeps the same Host, state, expression, value and error. Children are cloned
    /// recursively. The root copy gets no Parent, while each child copy points to its new parent.
    /// </summary>
    public CalcNode Clone()
    {
      CalcNode node = new CalcNode(this.Host);
      node.state = this.state;
      node.Expression = this.Expression;
      node.Value = this.Value;
      node.Error = this.Error;
      if (this.Children != null && this.Children.Count > 0)
      {
        foreach (CalcNode child in this.Children)
        {
          CalcNode childCopy = child.Clone();
          childCopy.Parent = node;
          node.Children.Add(childCopy);
        }
      }
      return node;
    }
  }
}
