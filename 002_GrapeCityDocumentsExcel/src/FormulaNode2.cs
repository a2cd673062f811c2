/*
 * Builds a tree of formula evaluation nodes. Each node holds an EvalState token, a CalcStatus, the
 * FormulaNode it stands for, a reference result and an error. AddChild links a child by setting
 * its parent. It refuses a second child for the same FormulaNode instance. FindChild looks
 * children up by that same reference identity. Clone copies the whole subtree and points each
 * copied child at its new parent.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal class FormulaNode2
    {
        public EvalState Token { get; private set; }
        public CalcStatus State;

        private FormulaNode2 parent;
        private FormulaNode formula;
        private CalcReferenceResult range;
        private CalcError error;

        private readonly List<FormulaNode2> children = new List<FormulaNode2>();

        public FormulaNode2(EvalState token)
        {
            Token = token;
        }

        public FormulaNode2 Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        public List<FormulaNode2> Children
        {
            get { return children; }
        }
        public FormulaNode Formula
        {
            get { return formula; }
            set { formula = value; }
        }

        public CalcReferenceResult Range
        {
            get { return range; }
            set { range = value; }
        }

        public CalcError Error
        {
            get { return error; }
            set { error = value; }
        }

        /// <summary>
        /// The object casts force a reference comparison, so a distinct but equal FormulaNode never
        /// matches, and any overloaded == is bypassed. It returns null when no child matches.
        /// </summary>
        public FormulaNode2 FindChild(FormulaNode expression)
        {
            foreach (var node in Children)
            {
                if ((object)node.Formula == (object)expression)
                    return node;
            }
            return null;
        }

        public void AddChild(FormulaNode2 child)
        {
            foreach (var node in Children)
            {
                if ((object)node.Formula == (object)child.Formula)
                {
                    // The throw happens before Parent is set, so a rejected child stays unattached
                    // and the list is unchanged.
                    throw new ArgumentException("Child expression already exists.", "child");
                }
            }
            child.Parent = this;
            Children.Add(child);
        }

        public bool IsValid { get { return this.State == CalcStatus.Valid; } }
        public bool IsDirty { get { return this.State == CalcStatus.Dirty; } }
        /// <summary>
        /// Only the FormulaNode2 nodes are newly built. Formula, Range and Error are assigned as
        /// they are. Children go straight into the list, so AddChild's duplicate check does not
        /// run. The returned root has no Parent.
        /// </summary>
        public FormulaNode2 Clone()
        {
            var copy = new FormulaNode2(Token);
            copy.State = this.State;
            copy.Formula = this.Formula;
            copy.Range = this.Range;
            copy.Error = this.Error;
            if (this.Children != null && this.Children.Count > 0)
            {
                foreach (var node in this.Children)
                {
                    var childCopy = node.Clone();
                    childCopy.Parent = copy;
                    copy.Children.Add(childCopy);
                }
            }
            return copy;
        }
    }
}
