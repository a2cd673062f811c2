/*
 * Keeps a tree of nodes, each with a 64-bit set of change flags whose masks come from converting a
 * T value to ulong. The Parent setter, the constructor and AddChild/RemoveChild keep parent links
 * and child lists in step. Setting or clearing a flag calls SetFlag with false for the same mask
 * on each child unless the node is suspended. The read methods can fall back to ancestors.
 */
using System;
using System.Collections.Generic;
namespace GrapeCity.Documents.Excel.Drawing;

internal class FlagNode<T> : ChartBase, IChildNode<T>
{
	protected ulong flags;

	protected IChildNode<T> parent;

	protected List<IChildNode<T>> children = new List<IChildNode<T>>();

	private int suspendCount;

	/// <summary>
	/// Joins the parent's child list but, unlike the Parent setter, does not call OnParentChanged.
	/// </summary>
	public FlagNode(IChildNode<T> p = null)
	{
		flags = 0uL;
		parent = p;
		if (parent != null)
		{
			parent.AddChild(this);
		}
	}

	public virtual void SetFlag(T prop, bool hasProp)
	{
		ulong num = Convert.ToUInt64(prop);
		if (hasProp)
		{
			flags |= num;
		}
		else
		{
			flags &= ~num;
		}
		// Suspension only stops the clearing of children; this node's own bits still change.
		if (!IsSuspended && children.Count > 0)
		{
			foreach (IChildNode<T> item in children)
			{
				item.SetFlag(prop, false);
			}
		}
	}

	public virtual bool IsFlagSet(T prop, bool inclParent = false)
	{
		ulong num = Convert.ToUInt64(prop);
		// Every bit of the mask must be set: mask 6 against flags 4 gives false, and a mask of 0
		// always counts as set.
		bool isSet = (num & flags) == num;
		if (!isSet && inclParent && parent != null)
		{
			isSet = parent.IsFlagSet(prop, true);
		}
		return isSet;
	}

	/// <summary>IsFlagSet under the letter the formats (pictures, fonts) read it by.</summary>
	public bool bbf(T prop, bool inclParent) => IsFlagSet(prop, inclParent);

	/// <summary>SetFlag under the letter the formats (pictures, fonts) set it by.</summary>
	public void bbg(T prop, bool hasProp) => SetFlag(prop, hasProp);

	public virtual void OnFlagChanged(T prop)
	{
	}

	public void Dirty(T prop)
	{
		SetFlag(prop, true);
	}

	public void ClearFlag(T prop)
	{
		SetFlag(prop, false);
	}

	public void ClearAllFlags()
	{
		flags = 0uL;
	}

	public bool HasOwnFlag(T prop)
	{
		return IsFlagSet(prop);
	}

	public bool HasFlagOrParent(T prop, bool inclParent)
	{
		if (IsFlagSet(prop))
		{
			return true;
		}
		if (inclParent && parent != null)
		{
			return parent.HasFlagOrParent(prop, true);
		}
		return false;
	}

	public virtual bool HasChanges(bool inclParent = false)
	{
		if (flags > 0)
		{
			return true;
		}
		if (inclParent && parent != null)
		{
			return parent.HasChanges(true);
		}
		return false;
	}

	public IChildNode<T> Parent
	{
		get
		{
			return parent;
		}
		set
		{
			if (value == parent)
			{
				return;
			}
			if (parent != null)
			{
				parent.RemoveChild(this);
			}
			parent = value;
			if (parent != null)
			{
				parent.AddChild(this);
			}
			OnParentChanged(value);
		}
	}

	public IChildNode<T>[] Children => children.ToArray();

	public void AddChild(IChildNode<T> child)
	{
		if (!children.Contains(child))
		{
			children.Add(child);
		}
	}

	public void RemoveChild(IChildNode<T> child)
	{
		children.Remove(child);
	}

	/// <summary>
	/// Iterates a copy because a FlagNode child's Parent setter removes it from this list.
	/// </summary>
	public void ReparentChildren(IChildNode<T> newParent)
	{
		foreach (IChildNode<T> item in new List<IChildNode<T>>(children))
		{
			item.Parent = newParent;
		}
	}

	protected virtual void OnParentChanged(IChildNode<T> value)
	{
	}

	public void BeginSuspend()
	{
		suspendCount++;
	}

	public void EndSuspend()
	{
		suspendCount--;
	}

	public bool IsSuspended => suspendCount > 0;
}
