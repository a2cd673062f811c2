/*
 * Implements the template formula functions: element-wise ADD, SUB, MUL, DIV and Concat over lists
 * of cell values, aggregates over numbers (SUM, Average, COUNT, MAX, MIN, Product, VAR, StdDev,
 * VARP, StdDevp), and the PageNumber and PageCount queries. Each class passes its function name to
 * the TemplateFunction base constructor and overrides Evaluate, which receives a FormulaContext
 * and the parsed arguments. The binary functions evaluate both arguments to value lists, pair them
 * element by element, and return a new list of CellValue3 results. Most aggregates collect numbers
 * through the inherited GetNumbers and return one value, an error, or null when no numbers were
 * found. The page functions resolve a path reference to a ReportNode and look it up in the page
 * tree or region tree reached through the context's Page.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Template
{
	internal class AddFunction : TemplateFunction
	{
		public AddFunction() : base("ADD")
		{
		}

		/// <summary>
		/// Returns a list, not a scalar: a one-element side is broadcast against a longer side, and
		/// otherwise values are paired by position. For example, left [1.0] with right [2.0, 3.0]
		/// gives [3.0, 4.0].
		/// </summary>
		public override object Evaluate(FormulaContext context, IList<FormulaArgument> arguments)
		{
			FormulaArgument left = arguments[0];
			FormulaArgument right = arguments[1];
			// A missing left operand makes ADD act as a unary plus, so the right argument's values
			// come back unchanged.
			if (left == null) { return right.Evaluate(context); }
			IReadOnlyList<CellValue2> leftValues = left.Evaluate(context);
			IReadOnlyList<CellValue2> rightValues = right.Evaluate(context);
			// If either side evaluates to null, the result is an empty list rather than an error
			// value.
			if (leftValues == null || rightValues == null) { return new List<CellValue2>(); }
			List<CellValue2> results = new List<CellValue2>();
			// This branch needs exactly one value on one side and more than one on the other; a
			// 1-to-1 pair, and any case with an empty side, go to the positional branch below.
			if (leftValues.Count == 1 && rightValues.Count > 1)
			{
				for (int i = 0; i < rightValues.Count; i++)
				{
					object value = this.Add(leftValues[0]?.Value, rightValues[i]?.Value);
					results.Add(new CellValue3(value));
				}
			}
			else if (rightValues.Count == 1 && leftValues.Count > 1)
			{
				for (int i = 0; i < leftValues.Count; i++)
				{
					object value = this.Add(leftValues[i]?.Value, rightValues[0]?.Value);
					results.Add(new CellValue3(value));
				}
			}
			else
			{
				// Positional pairing covers equal lengths and mismatches. Left [1, 2, 3] with
				// right [10, 20] gives [11, 22, NA]. An empty side against three values gives
				// three NA results.
				int minCount = Math.Min(leftValues.Count, rightValues.Count);
				int maxCount = Math.Max(leftValues.Count, rightValues.Count);
				for (int i = 0; i < minCount; i++)
				{
					object value = this.Add(leftValues[i]?.Value, rightValues[i]?.Value);
					results.Add(new CellValue3(value));
				}
				// One NA is appended for each element of the longer list that has no partner, so
				// the result length always equals the longer input.
				for (int i = 0; i < maxCount - minCount; i++)
				{
					results.Add(new CellValue3(CalcError.NA));
				}
			}
			return results;
		}

		/// <summary>
		/// Adds two scalars. Null counts as 0.0, so null + 2.0 = 2.0, and null + null = 0.0.
		/// </summary>
		object Add(object left, object right)
		{
			if (left == null) { left = 0.0; }
			if (right == null) { right = 0.0; }
			// Only boxed doubles count as numbers; a string, or a boxed int, yields
			// CalcError.Value instead.
			if (left is double)
			{
				double x = (double)left;
				if (right is double)
				{
					double y = (double)right;
					return x + y;
				}
			}
			return CalcError.Value;
		}
	}

	/// <summary>
	/// Has the same list pairing, broadcast and NA padding as ADD; each element is left minus
	/// right, with null read as 0.0.
	/// </summary>
	internal class SubtractFunction : TemplateFunction
	{
		public SubtractFunction() : base("SUB")
		{
		}

		public override object Evaluate(FormulaContext context, IList<FormulaArgument> arguments)
		{
			FormulaArgument left = arguments[0];
			FormulaArgument right = arguments[1];
			// Unlike ADD, the left argument is evaluated directly, without a null check first.
			IReadOnlyList<CellValue2> leftValues = left.Evaluate(context);
			IReadOnlyList<CellValue2> rightValues = right.Evaluate(context);
			if (leftValues == null || rightValues == null) { return new List<CellValue2>(); }
			List<CellValue2> results = new List<CellValue2>();
			if (leftValues.Count == 1 && rightValues.Count > 1)
			{
				for (int i = 0; i < rightValues.Count; i++)
				{
					object value = this.Subtract(leftValues[0]?.Value, rightValues[i]?.Value);
					results.Add(new CellValue3(value));
				}
			}
			else if (rightValues.Count == 1 && leftValues.Count > 1)
			{
				for (int i = 0; i < leftValues.Count; i++)
				{
					object value = this.Subtract(leftValues[i]?.Value, rightValues[0]?.Value);
					results.Add(new CellValue3(value));
				}
			}
			else
			{
				int minCount = Math.Min(leftValues.Count, rightValues.Count);
				int maxCount = Math.Max(leftValues.Count, rightValues.Count);
				for (int i = 0; i < minCount; i++)
				{
					object value = this.Subtract(leftValues[i]?.Value, rightValues[i]?.Value);
					results.Add(new CellValue3(value));
				}
				for (int i = 0; i < maxCount - minCount; i++)
				{
					results.Add(new CellValue3(CalcError.NA));
				}
			}
			return results;
		}

		object Subtract(object left, object right)
		{
			if (left == null) { left = 0.0; }
			if (right == null) { right = 0.0; }
			if (left is double)
			{
				double x = (double)left;
				if (right is double)
				{
					double y = (double)right;
					return x - y;
				}
			}
			return CalcError.Value;
		}
	}

	/// <summary>
	/// Has the same list pairing as ADD, multiplying element by element. A null element counts as
	/// 0.0, so it turns that product into 0.
	/// </summary>
	internal class MultiplyFunction : TemplateFunction
	{
		public MultiplyFunction() : base("MUL")
		{
		}

		public override object Evaluate(FormulaContext context, IList<FormulaArgument> arguments)
		{
			FormulaArgument left = arguments[0];
			FormulaArgument right = arguments[1];
			IReadOnlyList<CellValue2> leftValues = left.Evaluate(context);
			IReadOnlyList<CellValue2> rightValues = right.Evaluate(context);
			if (leftValues == null || rightValues == null) { return new List<CellValue2>(); }
			List<CellValue2> results = new List<CellValue2>();
			if (leftValues.Count == 1 && rightValues.Count > 1)
			{
				for (int i = 0; i < rightValues.Count; i++)
				{
					object value = this.Multiply(leftValues[0]?.Value, rightValues[i]?.Value);
					results.Add(new CellValue3(value));
				}
			}
			else if (rightValues.Count == 1 && leftValues.Count > 1)
			{
				for (int i = 0; i < leftValues.Count; i++)
				{
					object value = this.Multiply(leftValues[i]?.Value, rightValues[0]?.Value);
					results.Add(new CellValue3(value));
				}
			}
			else
			{
				int minCount = Math.Min(leftValues.Count, rightValues.Count);
				int maxCount = Math.Max(leftValues.Count, rightValues.Count);
				for (int i = 0; i < minCount; i++)
				{
					object value = this.Multiply(leftValues[i]?.Value, rightValues[i]?.Value);
					results.Add(new CellValue3(value));
				}
				for (int i = 0; i < maxCount - minCount; i++)
				{
					results.Add(new CellValue3(CalcError.NA));
				}
			}
			return results;
		}

		object Multiply(object left, object right)
		{
			if (left == null) { left = 0.0; }
			if (right == null) { right = 0.0; }
			if (left is double)
			{
				double x = (double)left;
				if (right is double)
				{
					double y = (double)right;
					return x * y;
				}
			}
			return CalcError.Value;
		}
	}

	/// <summary>
	/// Has the same list pairing as ADD, dividing left by right element by element; null elements
	/// count as 0.0.
	/// </summary>
	internal class DivideFunction : TemplateFunction
	{
		public DivideFunction() : base("DIV")
		{
		}

		public override object Evaluate(FormulaContext context, IList<FormulaArgument> arguments)
		{
			FormulaArgument left = arguments[0];
			FormulaArgument right = arguments[1];
			IReadOnlyList<CellValue2> leftValues = left.Evaluate(context);
			IReadOnlyList<CellValue2> rightValues = right.Evaluate(context);
			if (leftValues == null || rightValues == null) { return new List<CellValue2>(); }
			List<CellValue2> results = new List<CellValue2>();
			if (leftValues.Count == 1 && rightValues.Count > 1)
			{
				for (int i = 0; i < rightValues.Count; i++)
				{
					object value = this.Divide(leftValues[0]?.Value, rightValues[i]?.Value);
					results.Add(new CellValue3(value));
				}
			}
			else if (rightValues.Count == 1 && leftValues.Count > 1)
			{
				for (int i = 0; i < leftValues.Count; i++)
				{
					object value = this.Divide(leftValues[i]?.Value, rightValues[0]?.Value);
					results.Add(new CellValue3(value));
				}
			}
			else
			{
				int minCount = Math.Min(leftValues.Count, rightValues.Count);
				int maxCount = Math.Max(leftValues.Count, rightValues.Count);
				for (int i = 0; i < minCount; i++)
				{
					object value = this.Divide(leftValues[i]?.Value, rightValues[i]?.Value);
					results.Add(new CellValue3(value));
				}
				for (int i = 0; i < maxCount - minCount; i++)
				{
					results.Add(new CellValue3(CalcError.NA));
				}
			}
			return results;
		}

		/// <summary>
		/// A non-double operand gives CalcError.Value. A quotient that is infinite gives
		/// CalcError.Div0.
		/// </summary>
		object Divide(object left, object right)
		{
			if (left == null) { left = 0.0; }
			if (right == null) { right = 0.0; }
			if (left is double)
			{
				double x = (double)left;
				if (right is double)
				{
					double y = (double)right;
					// 5.0 / 0.0 is infinity, so Div0 is returned. 0.0 / 0.0, which null / null
					// also reaches, is NaN rather than infinity, so the NaN itself is returned.
					double quotient = x / y;
					if (double.IsInfinity(quotient))
					{
						return CalcError.Div0;
					}
					return quotient;
				}
			}
			return CalcError.Value;
		}
	}

	/// <summary>
	/// Adds all numbers that GetNumbers gathers from every argument into one scalar.
	/// </summary>
	internal class SumFunction : TemplateFunction
	{
		public SumFunction() : base("SUM")
		{
		}

		public override object Evaluate(FormulaContext context, IList<FormulaArgument> arguments)
		{
			CalcError error = CalcError.None;
			List<double> numbers = this.GetNumbers(context, arguments, out error);
			// An error reported by GetNumbers takes priority over any partial sum.
			if (error != CalcError.None) { return error; }
			// When no numbers are found, the result is null rather than 0.
			if (numbers.Count == 0) { return null; }
			double sum = 0.0;
			foreach (double number in numbers) { sum += number; }
			return sum;
		}
	}

	internal class AverageFunction : TemplateFunction
	{
		public AverageFunction() : base("Average")
		{
		}

		/// <summary>
		/// Returns GetAverage of the gathered numbers. It returns null when there are none, so
		/// GetAverage never sees an empty list here.
		/// </summary>
		public override object Evaluate(FormulaContext context, IList<FormulaArgument> arguments)
		{
			CalcError error = CalcError.None;
			List<double> numbers = this.GetNumbers(context, arguments, out error);
			if (error != CalcError.None) { return error; }
			if (numbers.Count == 0) { return null; }
			return this.GetAverage(numbers);
		}
	}

	/// <summary>
	/// Counts the non-null cell values of any type across all arguments, without going through
	/// GetNumbers. Text therefore counts as well as numbers.
	/// </summary>
	internal class CountFunction : TemplateFunction
	{
		public CountFunction() : base("COUNT")
		{
		}

		public override object Evaluate(FormulaContext context, IList<FormulaArgument> arguments)
		{
			bool isEmpty = true;
			int count = 0;
			foreach (FormulaArgument argument in arguments)
			{
				// Null arguments and arguments that evaluate to null are skipped, without
				// affecting the count or the empty check.
				if (argument == null) { continue; }
				IReadOnlyList<CellValue2> values = argument.Evaluate(context);
				if (values == null) { continue; }
				// The result counts as non-empty once any argument yields at least one element,
				// even if every element is null. In that case the result is 0 rather than null.
				if (values.Count > 0) { isEmpty = false; }
				foreach (CellValue2 value in values)
				{
					if (value != null && value.Value != null)
					{
						count++;
					}
				}
			}
			if (isEmpty) { return null; }
			return count;
		}
	}

	internal class MaxFunction : TemplateFunction
	{
		public MaxFunction() : base("MAX")
		{
		}

		public override object Evaluate(FormulaContext context, IList<FormulaArgument> arguments)
		{
			CalcError error = CalcError.None;
			List<double> numbers = this.GetNumbers(context, arguments, out error);
			if (error != CalcError.None) { return error; }
			if (numbers.Count == 0) { return null; }
			// Starts from double.MinValue, so the first number at or above it replaces it. For
			// example, [-5, 3] gives 3.
			double max = double.MinValue;
			foreach (double number in numbers)
			{
				if (max < number) { max = number; }
			}
			return max;
		}
	}

	internal class MinFunction : TemplateFunction
	{
		public MinFunction() : base("MIN")
		{
		}

		public override object Evaluate(FormulaContext context, IList<FormulaArgument> arguments)
		{
			CalcError error = CalcError.None;
			List<double> numbers = this.GetNumbers(context, arguments, out error);
			if (error != CalcError.None) { return error; }
			if (numbers.Count == 0) { return null; }
			// Starts from double.MaxValue, so the first number at or below it replaces it. For
			// example, [-5, 3] gives -5.
			double min = double.MaxValue;
			foreach (double number in numbers)
			{
				if (min > number) { min = number; }
			}
			return min;
		}
	}

	internal class ProductFunction : TemplateFunction
	{
		public ProductFunction() : base("Product")
		{
		}

		public override object Evaluate(FormulaContext context, IList<FormulaArgument> arguments)
		{
			CalcError error = CalcError.None;
			List<double> numbers = this.GetNumbers(context, arguments, out error);
			if (error != CalcError.None) { return error; }
			if (numbers.Count == 0) { return null; }
			// Seeding with the first number instead of 1.0 keeps a single number as its own
			// product. For example, [4, 0.5, 3] gives 6.
			double product = numbers[0];
			for (int i = 1; i < numbers.Count; i++)
			{
				product *= numbers[i];
			}
			return product;
		}
	}

	/// <summary>
	/// Computes the sample variance: the sum of squared deviations from the mean, divided by n - 1.
	/// </summary>
	internal class VarianceFunction : TemplateFunction
	{
		public VarianceFunction() : base("VAR")
		{
		}

		public override object Evaluate(FormulaContext context, IList<FormulaArgument> arguments)
		{
			CalcError error = CalcError.None;
			List<double> numbers = this.GetNumbers(context, arguments, out error);
			if (error != CalcError.None) { return error; }
			if (numbers.Count == 0) { return null; }
			// With exactly one number the n - 1 divisor would be zero, so Div0 is returned. Empty
			// input was already turned into null above.
			if (numbers.Count <= 1) { return CalcError.Div0; }
			double mean = this.GetAverage(numbers);
			double sum = 0.0;
			foreach (double number in numbers)
			{
				double deviation = number - mean;
				sum += deviation * deviation;
			}
			// For [2, 4], the mean is 3, the squared deviations sum to 2, and 2 / (2 - 1) = 2.
			return sum / (numbers.Count - 1);
		}
	}

	/// <summary>
	/// Takes the square root of VAR over the same arguments. For [2, 4] that is sqrt(2), about
	/// 1.414.
	/// </summary>
	internal class StdDevFunction : TemplateFunction
	{
		public StdDevFunction() : base("StdDev")
		{
		}

		public override object Evaluate(FormulaContext context, IList<FormulaArgument> arguments)
		{
			VarianceFunction variance = new VarianceFunction();
			object result = variance.Evaluate(context, arguments);
			// Errors and null from VAR are not doubles, so they pass through untouched.
			if (result is double)
			{
				double value = (double)result;
				return Math.Sqrt(value);
			}
			return result;
		}
	}

	/// <summary>
	/// Computes the population variance: the squared deviations are divided by n, so a single
	/// number gives 0 instead of Div0. For [2, 4], the result is 2 / 2 = 1.
	/// </summary>
	internal class PopulationVarianceFunction : TemplateFunction
	{
		public PopulationVarianceFunction() : base("VARP")
		{
		}

		public override object Evaluate(FormulaContext context, IList<FormulaArgument> arguments)
		{
			CalcError error = CalcError.None;
			List<double> numbers = this.GetNumbers(context, arguments, out error);
			if (error != CalcError.None) { return error; }
			if (numbers.Count == 0) { return null; }
			double mean = this.GetAverage(numbers);
			double sum = 0.0;
			foreach (double number in numbers)
			{
				double deviation = number - mean;
				sum += deviation * deviation;
			}
			return sum / numbers.Count;
		}
	}

	/// <summary>
	/// Takes the square root of VARP, passing non-double results such as errors or null through.
	/// For [2, 4], the result is sqrt(1) = 1.
	/// </summary>
	internal class PopulationStdDevFunction : TemplateFunction
	{
		public PopulationStdDevFunction() : base("StdDevp")
		{
		}

		public override object Evaluate(FormulaContext context, IList<FormulaArgument> arguments)
		{
			PopulationVarianceFunction variance = new PopulationVarianceFunction();
			object result = variance.Evaluate(context, arguments);
			if (result is double)
			{
				double value = (double)result;
				return Math.Sqrt(value);
			}
			return result;
		}
	}

	/// <summary>
	/// Has the same list pairing, broadcast and NA padding as ADD, including returning the right
	/// values unchanged when the left argument is missing. Each pair is joined as text.
	/// </summary>
	internal class ConcatFunction : TemplateFunction
	{
		public ConcatFunction() : base("Concat")
		{
		}

		public override object Evaluate(FormulaContext context, IList<FormulaArgument> arguments)
		{
			FormulaArgument left = arguments[0];
			FormulaArgument right = arguments[1];
			if (left == null) { return right.Evaluate(context); }
			IReadOnlyList<CellValue2> leftValues = left.Evaluate(context);
			IReadOnlyList<CellValue2> rightValues = right.Evaluate(context);
			if (leftValues == null || rightValues == null) { return new List<CellValue2>(); }
			List<CellValue2> results = new List<CellValue2>();
			if (leftValues.Count == 1 && rightValues.Count > 1)
			{
				for (int i = 0; i < rightValues.Count; i++)
				{
					object value = this.Concatenate(leftValues[0]?.Value, rightValues[i]?.Value);
					results.Add(new CellValue3(value));
				}
			}
			else if (rightValues.Count == 1 && leftValues.Count > 1)
			{
				for (int i = 0; i < leftValues.Count; i++)
				{
					object value = this.Concatenate(leftValues[i]?.Value, rightValues[0]?.Value);
					results.Add(new CellValue3(value));
				}
			}
			else
			{
				int minCount = Math.Min(leftValues.Count, rightValues.Count);
				int maxCount = Math.Max(leftValues.Count, rightValues.Count);
				for (int i = 0; i < minCount; i++)
				{
					object value = this.Concatenate(leftValues[i]?.Value, rightValues[i]?.Value);
					results.Add(new CellValue3(value));
				}
				for (int i = 0; i < maxCount - minCount; i++)
				{
					results.Add(new CellValue3(CalcError.NA));
				}
			}
			return results;
		}

		/// <summary>
		/// Null becomes the empty string, and any other value is converted with ToString, so a
		/// number and a string join with no separator. No error value is produced here.
		/// </summary>
		object Concatenate(object left, object right)
		{
			string leftText = string.Empty;
			string rightText = string.Empty;
			if (left != null) { leftText = left.ToString(); }
			if (right != null) { rightText = right.ToString(); }
			return leftText + rightText;
		}
	}

	internal class PageNumberFunction : TemplateFunction
	{
		public PageNumberFunction() : base("PageNumber")
		{
		}

		/// <summary>
		/// Returns a 1-based page number, or null when the arguments are unusable or the target
		/// cannot be located.
		/// </summary>
		public override object Evaluate(FormulaContext context, IList<FormulaArgument> arguments)
		{
			if (arguments.Count > 1)
			{
				return null;
			}
			if (arguments.Count == 0)
			{
				// With no argument, the result is the current page's position in context.Pages
				// plus one. This needs a context built with the page constructor, because only
				// that constructor sets Pages.
				return context.Pages.IndexOf(context.Page) + 1;
			}
			if (arguments.Count == 1)
			{
				// The single argument must be a PathReference. Any other argument type throws an
				// InvalidCastException at this cast.
				PathReference reference = (PathReference)arguments[0];
				if (reference == null)
				{
					return null;
				}
				ReportNode target = this.FindNode(context, reference);
				TemplateRegion region = null;
				// For a SheetPageRoot, the page tree is first searched breadth-first for a node
				// whose Element is the target. The region lookup is only used if that search finds
				// nothing.
				if (context.Page is SheetPageRoot)
				{
					SheetPageRoot pageRoot = (SheetPageRoot)context.Page;
					region = this.FindRegion(pageRoot.Root, context.RootNode);
					Queue<PageTreeNode> queue = new Queue<PageTreeNode>();
					queue.Enqueue(pageRoot.Root);
					while (queue.Count > 0)
					{
						PageTreeNode current = queue.Dequeue();
						if (current.Element == target)
						{
							// PageIndex is zero-based, so 1 is added. A match at index 0 therefore
							// reports page 1.
							return current.PageIndex + 1;
						}
						foreach (PageTreeNode child in current.Children)
						{
							queue.Enqueue(child);
						}
					}
				}
				else if (context.Page is SheetTemplateWriter)
				{
					SheetTemplateWriter writer = (SheetTemplateWriter)context.Page;
					region = this.FindRegion(writer.RootNode, context.RootNode);
				}
				// As a fallback, the first template region that GetCellsForGroup returns for the
				// target supplies the page number, as its Ordinal plus one.
				if (region != null)
				{
					List<TemplateRegion> groups = WorkbookTemplateProcessor.GetCellsForGroup(region, target);
					if (groups.Count > 0)
					{
						return groups[0].Ordinal + 1;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Tries each path in reference.Paths in order, each starting again from the context's root
		/// node. It returns the first path's end node that is not null, or null if every path ends
		/// at null.
		/// </summary>
		ReportNode FindNode(FormulaContext context, PathReference reference)
		{
			ReportNode node = context.RootNode;
			foreach (List<PathSegment2> path in reference.Paths)
			{
				node = context.RootNode;
				for (int i = 0; i < path.Count; i++)
				{
					if (path[i] is DirectionStep)
					{
						DirectionStep step = (DirectionStep)path[i];
						// Left steps go to Leading and Top steps go to Trailing.
						if (step.Direction == PathDirection.Left)
						{
							node = node.Leading;
						}
						else if (step.Direction == PathDirection.Top)
						{
							node = node.Trailing;
						}
						else
						{
							// Any other direction climbs until a sheet-level node is reached,
							// taking Leading when it exists and Trailing otherwise.
							while (!node.IsSheetLevel)
							{
								if (node.Leading != null)
								{
									node = node.Leading;
								}
								else
								{
									node = node.Trailing;
								}
							}
						}
					}
					else
					{
						// A NodeStep jumps straight to its node, whatever node was reached before.
						node = ((NodeStep)path[i]).Node;
					}
				}
				if (node != null)
				{
					return node;
				}
			}
			return null;
		}

		/// <summary>
		/// Searches depth-first for the region whose element sits at the same row and column index
		/// as the node, through either a TemplateRegion tree or a PageTreeNode tree.
		/// </summary>
		TemplateRegion FindRegion(LayoutItem2 item, ReportNode node)
		{
			if (item is TemplateRegion)
			{
				TemplateRegion region = (TemplateRegion)item;
				if (region.Element.RowIndex == node.RowIndex && region.Element.ColumnIndex == node.ColumnIndex)
				{
					return region;
				}
				foreach (TemplateRegion child in region.Children)
				{
					TemplateRegion found = this.FindRegion(child, node);
					if (found != null)
					{
						return found;
					}
				}
				return null;
			}
			// Any item that is not a TemplateRegion is cast to PageTreeNode. A match returns the
			// page node's Region, not the page node itself.
			PageTreeNode pageNode = (PageTreeNode)item;
			if (pageNode.Element.RowIndex == node.RowIndex && pageNode.Element.ColumnIndex == node.ColumnIndex)
			{
				return pageNode.Region;
			}
			foreach (PageTreeNode child in pageNode.Children)
			{
				TemplateRegion found = this.FindRegion(child, node);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}
	}

	/// <summary>
	/// Returns a page count: the whole document's count, or the count bound to the group that a
	/// path reference resolves to.
	/// </summary>
	internal class PageCountFunction : TemplateFunction
	{
		public PageCountFunction() : base("PageCount")
		{
		}

		public override object Evaluate(FormulaContext context, IList<FormulaArgument> arguments)
		{
			if (arguments.Count > 1)
			{
				return null;
			}
			if (arguments.Count == 0)
			{
				// With no argument, the result is the number of pages in context.Pages.
				return context.Pages.Count;
			}
			if (arguments.Count == 1)
			{
				PathReference reference = (PathReference)arguments[0];
				if (reference == null)
				{
					return null;
				}
				ReportNode target = this.FindNode(context, reference);
				// An unresolved path falls back to the total page count rather than null. This
				// differs from PageNumber.
				if (target == null)
				{
					return context.Pages.Count;
				}
				TemplateRegion region = null;
				if (context.Page is SheetPageRoot)
				{
					SheetPageRoot pageRoot = (SheetPageRoot)context.Page;
					region = this.FindRegion(pageRoot.Root, context.RootNode);
				}
				else if (context.Page is SheetTemplateWriter)
				{
					SheetTemplateWriter writer = (SheetTemplateWriter)context.Page;
					region = this.FindRegion(writer.RootNode, context.RootNode);
				}
				if (region != null)
				{
					List<TemplateRegion> groups = WorkbookTemplateProcessor.GetCellsForGroup(region, target);
					if (groups.Count > 0)
					{
						// Print layouts (SheetPageRoot) report the binding's PrintPageCount; the
						// other page type reports its PageCount.
						return context.Page is SheetPageRoot ? (object)groups[0].Binding.PrintPageCount : (object)groups[0].Binding.PageCount;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Resolves the path the same way as the PageNumber version: each path restarts at the
		/// root, and the first path that ends at a non-null node wins.
		/// </summary>
		ReportNode FindNode(FormulaContext context, PathReference reference)
		{
			ReportNode node = context.RootNode;
			foreach (List<PathSegment2> path in reference.Paths)
			{
				node = context.RootNode;
				for (int i = 0; i < path.Count; i++)
				{
					if (path[i] is DirectionStep)
					{
						DirectionStep step = (DirectionStep)path[i];
						if (step.Direction == PathDirection.Left)
						{
							node = node.Leading;
						}
						else if (step.Direction == PathDirection.Top)
						{
							node = node.Trailing;
						}
						else
						{
							while (!node.IsSheetLevel)
							{
								if (node.Leading != null)
								{
									node = node.Leading;
								}
								else
								{
									node = node.Trailing;
								}
							}
						}
					}
					else
					{
						node = ((NodeStep)path[i]).Node;
					}
				}
				if (node != null)
				{
					return node;
				}
			}
			return null;
		}

		/// <summary>
		/// Finds the region the same way as the PageNumber version: a depth-first match on row and
		/// column index over a region tree or a page tree.
		/// </summary>
		TemplateRegion FindRegion(LayoutItem2 item, ReportNode node)
		{
			if (item is TemplateRegion)
			{
				TemplateRegion region = (TemplateRegion)item;
				if (region.Element.RowIndex == node.RowIndex && region.Element.ColumnIndex == node.ColumnIndex)
				{
					return region;
				}
				foreach (TemplateRegion child in region.Children)
				{
					TemplateRegion found = this.FindRegion(child, node);
					if (found != null)
					{
						return found;
					}
				}
				return null;
			}
			PageTreeNode pageNode = (PageTreeNode)item;
			if (pageNode.Element.RowIndex == node.RowIndex && pageNode.Element.ColumnIndex == node.ColumnIndex)
			{
				return pageNode.Region;
			}
			foreach (PageTreeNode child in pageNode.Children)
			{
				TemplateRegion found = this.FindRegion(child, node);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}
	}

	/// <summary>
	/// Holds the state the template functions read during evaluation. Which fields are set depends
	/// on the constructor used.
	/// </summary>
	internal class FormulaContext
	{
		private EvalNode sheet;

		private EvalNode targetSheet;

		private int index;

		private GroupNode pageSetup;

		private CalcContext page;

		private IDataSource data;

		private IList<CalcContext> pages;

		private ReportNode rootNode;

		private bool isFullRender;

		private bool isPreview;

		private ParserOptions options;

		public EvalNode Sheet
		{
			get { return this.sheet; }
			private set { this.sheet = value; }
		}

		public EvalNode TargetSheet
		{
			get { return this.targetSheet; }
			set { this.targetSheet = value; }
		}

		public int Index
		{
			get { return this.index; }
			set { this.index = value; }
		}

		public GroupNode PageSetup
		{
			get { return this.pageSetup; }
			private set { this.pageSetup = value; }
		}

		public CalcContext Page
		{
			get { return this.page; }
			set { this.page = value; }
		}

		public IDataSource Data
		{
			get { return data; }
			private set { data = value; }
		}

		public IList<CalcContext> Pages
		{
			get { return pages; }
			private set { pages = value; }
		}

		public ReportNode RootNode
		{
			get { return rootNode; }
			private set { rootNode = value; }
		}

		public bool IsFullRender
		{
			get { return isFullRender; }
			private set { isFullRender = value; }
		}

		public bool IsPreview
		{
			get { return isPreview; }
			set { isPreview = value; }
		}

		/// <summary>
		/// Uses the workbook culture reached through the root node, and FormatContext.Default when
		/// there is no root node.
		/// </summary>
		public FormatContext Culture
		{
			get
			{
				if (RootNode != null)
				{
					return RootNode.Validation.Workbook.Culture;
				}
				return FormatContext.Default;
			}
		}

		public ParserOptions Options
		{
			get { return options; }
			set { options = value; }
		}

		/// <summary>
		/// Used when evaluating against a sheet node: PageSetup comes from the node's parent and
		/// RootNode from its template. Page and Pages stay unset.
		/// </summary>
		public FormulaContext(EvalNode node, IDataSource data, bool isFullRender, bool isPreview, ParserOptions options)
		{
			Sheet = node;
			PageSetup = node.Parent;
			RootNode = node.Template;
			Data = data;
			IsFullRender = isFullRender;
			IsPreview = isPreview;
			Options = options;
		}

		/// <summary>
		/// Used when evaluating against a group: Sheet is left null and RootNode comes from the
		/// group's definition.
		/// </summary>
		public FormulaContext(GroupNode group, IDataSource data, bool isFullRender, bool isPreview, ParserOptions options)
		{
			PageSetup = group;
			RootNode = group.Definition;
			Data = data;
			IsFullRender = isFullRender;
			IsPreview = isPreview;
			Options = options;
		}

		/// <summary>
		/// Used by the page functions. Only Page, Pages and RootNode are set, so Data, Sheet and
		/// Options keep their defaults.
		/// </summary>
		public FormulaContext(ReportNode rootNode, CalcContext page, IList<CalcContext> pages)
		{
			Page = page;
			Pages = pages;
			RootNode = rootNode;
		}
	}
}
