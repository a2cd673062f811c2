/*
 * Computes LINEST, returning a grid of least-squares regression coefficients and, when requested,
 * regression statistics. If y and x have the same shape and either a constant is fitted or no
 * statistics are wanted, a single-variable fit is built from running sums. Otherwise, if y is one
 * column or one row matching x, it builds normal equations for every x variable and solves them by
 * Gauss-Jordan elimination. The same row operations turn an identity matrix into the inverse used
 * for standard errors. Any other shape gives #NUM!.
 */
using System;

namespace GrapeCity.Documents.Excel.Functions
{
	internal class LinestFunction : ValueFunction
	{
		public LinestFunction() : base(new[] { "LINEST" })
		{
			RequiredArguments = new ParameterList(new[] { new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Logical, true, false, false), new ParameterDescriptor(ExpectedValueTypes.Logical, false, false, false) });
			AcceptsBlanks = true;
			ExpectedTypes = ExpectedValueTypes.Array;
		}

		public override RangeReference Evaluate2(ICalcState context, IEvaluationContext args)
		{
			var knownY = args.GetValue(context, 0);
			var knownX = args.GetValue(context, 1);
			// Argument 2 decides whether an intercept is fitted, and argument 3 adds the four
			// statistics rows.
			var hasConstant = args.GetFlag(context, 2);
			var withStats = args.GetFlag(context, 3);
			if (FunctionArgumentChecks.AnyMissing(new[] { knownY }))
			{
				context.Error = CalcError.Value;
				return null;
			}
			// A supplied x must pass HasSingleItem, otherwise the result is #REF!.
			if (knownX != null && !FunctionArgumentChecks.HasSingleItem(knownX))
			{
				context.Error = CalcError.Ref;
				return null;
			}
			var yRows = knownY.RowCount;
			var yColumns = knownY.ColumnCount;
			if (knownX == null)
			{
				// Without x, a range shaped like y is filled with 1, 2, 3… in row-major order; for
				// a 2×3 y, the cell at row 1, column 2 gets 1·3 + 2 + 1 = 6.
				knownX = new CellRange4(knownY.Owner, true);
				var defaults = new double[yRows, yColumns];
				for (var row = 0; row < yRows; row++)
				{
					for (var column = 0; column < yColumns; column++)
					{
						defaults[row, column] = row * yColumns + column + 1;
					}
				}
				((CellRange4)knownX).SetNumbers(defaults);
			}
			var xRows = knownX.RowCount;
			var xColumns = knownX.ColumnCount;
			// The x count must be a whole multiple of the y count, as when two x variables supply
			// 8 values for 4 y values.
			if (knownX.CountNonEmpty(CriteriaTypes.All) % knownY.CountNonEmpty(CriteriaTypes.All) != 0)
			{
				context.Error = CalcError.Ref;
				return null;
			}
			if (yRows == xRows && yColumns == xColumns)
			{
				// With no constant but statistics wanted, same-shape inputs skip this branch and
				// use the general solver below when y is a single row or column.
				if (hasConstant || !withStats)
				{
					// count is the x cell count rather than a tally of pairs read; the loop
					// returns #VALUE! for any non-number instead of skipping it.
					double count = xRows * xColumns;
					var sumX = 0.0;
					var sumXX = 0.0;
					var sumY = 0.0;
					var sumYY = 0.0;
					var sumXY = 0.0;
					knownY.Prepare();
					knownX.Prepare();
					while (knownX.IsEmpty() && knownY.IsEmpty())
					{
						var xValue = knownX.GetValue();
						var yValue = knownY.GetValue();
						if (xValue.RawKind == CellValueType2.Error)
						{
							// An error inside a reference or multi-cell operand becomes #VALUE!;
							// only a single constant passes its own error through.
							if (knownX.Kind == OperandKind.Reference || knownX.ColumnCount > 1 || knownX.RowCount > 1)
							{
								context.Error = CalcError.Value;
								return null;
							}
							context.Error = xValue.Error;
							return null;
						}
						if (yValue.RawKind == CellValueType2.Error)
						{
							if (knownY.Kind == OperandKind.Reference || knownY.ColumnCount > 1 || knownY.RowCount > 1)
							{
								context.Error = CalcError.Value;
								return null;
							}
							context.Error = yValue.Error;
							return null;
						}
						if (xValue.RawKind != CellValueType2.Number || yValue.RawKind != CellValueType2.Number)
						{
							context.Error = CalcError.Value;
							return null;
						}
						var x = xValue.Number;
						var y = yValue.Number;
						sumX += x;
						sumXX += x * x;
						sumY += y;
						sumYY += y * y;
						sumXY += x * y;
					}
					double slope, intercept;
					if (hasConstant)
					{
						// A lone point fixes no slope, so slope is 0 and the intercept is that
						// point's y value.
						if (yRows == xRows && xRows == 1 && yColumns == xColumns && xColumns == 1)
						{
							slope = 0;
							knownY.Prepare();
							var first = knownY.GetValue();
							intercept = first.Number;
						}
						else
						{
							// For x = 1, 2, 3 and y = 2, 4, 6: slope = (3·28 − 6·12)/(3·14 − 36) =
							// 2 and intercept = (12·14 − 6·28)/6 = 0.
							slope = (count * sumXY - sumX * sumY) / (count * sumXX - sumX * sumX);
							intercept = (sumY * sumXX - sumX * sumXY) / (count * sumXX - sumX * sumX);
						}
					}
					else
					{
						// Through the origin the slope is Σxy/Σx²; for x = 1, 2 and y = 2, 4 that
						// is 10/5 = 2.
						slope = sumXY / sumXX;
						intercept = 0.0;
					}
					// Row 0 holds slope then intercept; the four extra rows hold statistics in two
					// columns.
					var grid = new CellGrid3(withStats ? 5 : 1, 2, default(CalcValue), ZOrderMode.Default, PoolMode.None);
					grid[0, 0] = CreateNumber(slope);
					grid[0, 1] = CreateNumber(intercept);
					if (withStats)
					{
						// xSpread and ySpread are n times the centered sums of squares, and
						// covariance is n times the centered cross product. residualSum is Σy² −
						// bΣy − mΣxy.
						var xSpread = count * sumXX - sumX * sumX;
						var ySpread = count * sumYY - sumY * sumY;
						var covariance = count * sumXY - sumX * sumY;
						var residualSum = sumYY - intercept * sumY - slope * sumXY;
						var rSquared = covariance * covariance / (xSpread * ySpread);
						// Below three points the n − 2 divisor is zero or negative, so the
						// standard errors and the F value become #NUM!.
						if (count < 3)
						{
							grid[1, 0] = CreateError(CalcError.Num);
							grid[1, 1] = CreateError(CalcError.Num);
							grid[2, 1] = CreateError(CalcError.Num);
							grid[3, 0] = CreateError(CalcError.Num);
						}
						else
						{
							grid[1, 0] = CreateNumber(Math.Sqrt(residualSum * count / (xSpread * (count - 2d))));
							grid[1, 1] = CreateNumber(Math.Sqrt(residualSum * sumXX / (xSpread * (count - 2d))));
							grid[2, 1] = CreateNumber(Math.Sqrt((ySpread - covariance * covariance / xSpread) / (count * (count - 2d))));
							// A perfect fit would divide by 1 − r² = 0.
							if (rSquared == 1d)
							{
								grid[3, 0] = CreateError(CalcError.Num);
							}
							else
							{
								grid[3, 0] = CreateNumber(rSquared * (count - 2d) / (1d - rSquared));
							}
						}
						grid[2, 0] = CreateNumber(rSquared);
						grid[3, 1] = CreateNumber(count - 2d);
						// ySpread/count is the total sum of squares about the mean, so subtracting
						// the residual leaves the explained part.
						grid[4, 0] = CreateNumber(ySpread / count - residualSum);
						grid[4, 1] = CreateNumber(residualSum);
					}
					var result = new CellRange4(args.Settings, true);
					result.OnSetArea(grid);
					return result;
				}
			}
			if (yColumns == 1 && yRows == xRows || yRows == 1 && yColumns == xColumns)
			{
				int observations, variables;
				double[] yValues;
				double[,] xValues, normal;
				double[] sums;
				double[,] inverse;
				CellGrid3 grid;
				// With a column y, each x row is one observation with one variable per column;
				// with a row y, each x column is an observation with one variable per row.
				if (yColumns == 1)
				{
					observations = xRows;
					variables = xColumns;
					xValues = new double[observations, variables];
					yValues = new double[observations];
					var index = 0;
					knownY.Prepare();
					while (knownY.IsEmpty())
					{
						if (knownY.SubType != CellValueType2.Number)
						{
							context.Error = CalcError.Value;
							return null;
						}
						yValues[index] = knownY.NumberValue;
						index++;
					}
					index = 0;
					knownX.Prepare();
					while (knownX.IsEmpty())
					{
						if (knownX.SubType != CellValueType2.Number)
						{
							context.Error = CalcError.Value;
							return null;
						}
						// x is read row by row: with 2 variables, index 5 goes to observation 2,
						// variable 1.
						xValues[index / variables, index % variables] = knownX.NumberValue;
						index++;
					}
				}
				else
				{
					observations = xColumns;
					variables = xRows;
					xValues = new double[observations, variables];
					yValues = new double[observations];
					var index = 0;
					knownY.Prepare();
					while (knownY.IsEmpty())
					{
						if (knownY.SubType != CellValueType2.Number)
						{
							context.Error = CalcError.Value;
							return null;
						}
						yValues[index] = knownY.NumberValue;
						index++;
					}
					index = 0;
					knownX.Prepare();
					while (knownX.IsEmpty())
					{
						if (knownX.SubType != CellValueType2.Number)
						{
							context.Error = CalcError.Value;
							return null;
						}
						// Here each x row is a variable: with 4 observations, index 5 goes to
						// observation 1, variable 1.
						xValues[index % observations, index / observations] = knownX.NumberValue;
						index++;
					}
				}
				// normal is the augmented matrix [XᵀX | Xᵀy] with a column of ones at index 0, so
				// row 0 is [n, Σx₁…Σxₖ | Σy]. sums keeps a copy of Xᵀy and, in its last slot, Σy²,
				// because elimination overwrites normal.
				normal = new double[variables + 1, variables + 2];
				sums = new double[variables + 2];
				inverse = withStats ? new double[variables + 1, variables + 1] : null;
				for (var observation = 0; observation < observations; observation++)
				{
					sums[variables + 1] += yValues[observation] * yValues[observation];
					normal[0, variables + 1] += yValues[observation];
					sums[0] = normal[0, variables + 1];
					for (var i = 0; i < variables; i++)
					{
						normal[0, i + 1] += xValues[observation, i];
						normal[i + 1, 0] = normal[0, i + 1];
						normal[i + 1, variables + 1] += xValues[observation, i] * yValues[observation];
						sums[i + 1] = normal[i + 1, variables + 1];
						for (var j = i; j < variables; j++)
						{
							// Starting j at i adds each symmetric product once per observation and
							// mirrors it.
							normal[j + 1, i + 1] += xValues[observation, i] * xValues[observation, j];
							normal[i + 1, j + 1] = normal[j + 1, i + 1];
						}
					}
				}
				// The ones column sums to the observation count, which is set once after the loop.
				normal[0, 0] = observations;
				if (withStats)
				{
					// inverse starts as the identity; after receiving the same row operations, it
					// becomes the inverse of the coefficient block.
					for (var i = 0; i < variables + 1; i++)
					{
						inverse[i, i] = 1;
					}
				}
				if (hasConstant)
				{
					for (var pivot = 0; pivot < variables + 1; pivot++)
					{
						double factor;
						// A zero pivot is swapped with the first lower row that is non-zero in
						// this column. If no such row exists the system is singular and the result
						// is #NUM!.
						if (normal[pivot, pivot] == 0)
						{
							var swapped = false;
							for (var row = pivot + 1; !swapped && row < variables + 1; row++)
							{
								if (normal[row, pivot] != 0)
								{
									for (var column = 0; column < variables + 2; column++)
									{
										var temp = normal[pivot, column];
										normal[pivot, column] = normal[row, column];
										normal[row, column] = temp;
									}
									if (withStats)
									{
										for (var column = 0; column < variables + 1; column++)
										{
											var temp = inverse[pivot, column];
											inverse[pivot, column] = inverse[row, column];
											inverse[row, column] = temp;
										}
									}
									swapped = true;
								}
							}
							if (!swapped)
							{
								context.Error = CalcError.Num;
								return null;
							}
						}
						// The pivot row is scaled to 1, then the pivot column is cleared from
						// every other row, leaving the solution in the last column.
						factor = 1 / normal[pivot, pivot];
						for (var column = 0; column < variables + 2; column++)
						{
							normal[pivot, column] *= factor;
						}
						if (withStats)
						{
							for (var column = 0; column < variables + 1; column++)
							{
								inverse[pivot, column] *= factor;
							}
						}
						for (var row = 0; row < variables + 1; row++)
						{
							if (row != pivot)
							{
								factor = -normal[row, pivot];
								for (var column = 0; column < variables + 2; column++)
								{
									normal[row, column] += factor * normal[pivot, column];
								}
								if (withStats)
								{
									for (var column = 0; column < variables + 1; column++)
									{
										inverse[row, column] += factor * inverse[pivot, column];
									}
								}
							}
						}
					}
				}
				else
				{
					// Without a constant, row and column 0 are left out so the intercept takes no
					// part, and its solution slot is held at 0.
					for (var pivot = 1; pivot < variables + 1; pivot++)
					{
						double factor;
						if (normal[pivot, pivot] == 0)
						{
							var swapped = false;
							for (var row = pivot + 1; !swapped && row < variables + 1; row++)
							{
								if (normal[row, pivot] != 0)
								{
									for (var column = 0; column < variables + 2; column++)
									{
										var temp = normal[pivot, column];
										normal[pivot, column] = normal[row, column];
										normal[row, column] = temp;
									}
									if (withStats)
									{
										for (var column = 0; column < variables + 1; column++)
										{
											var temp = inverse[pivot, column];
											inverse[pivot, column] = inverse[row, column];
											inverse[row, column] = temp;
										}
									}
									swapped = true;
								}
							}
							if (!swapped)
							{
								context.Error = CalcError.Num;
								return null;
							}
						}
						factor = 1 / normal[pivot, pivot];
						for (var column = 1; column < variables + 2; column++)
						{
							normal[pivot, column] *= factor;
						}
						if (withStats)
						{
							for (var column = 1; column < variables + 1; column++)
							{
								inverse[pivot, column] *= factor;
							}
						}
						for (var row = 1; row < variables + 1; row++)
						{
							if (row != pivot)
							{
								factor = -normal[row, pivot];
								for (var column = 1; column < variables + 2; column++)
								{
									normal[row, column] += factor * normal[pivot, column];
								}
								if (withStats)
								{
									for (var column = 1; column < variables + 1; column++)
									{
										inverse[row, column] += factor * inverse[pivot, column];
									}
								}
							}
						}
						normal[0, variables + 1] = 0;
					}
				}
				grid = new CellGrid3(withStats ? 5 : 1, variables + 1, default(CalcValue), ZOrderMode.Default, PoolMode.None);
				for (var i = 0; i < variables + 1; i++)
				{
					// Coefficients are written in reverse x order with the intercept last: for two
					// variables, b₂, b₁, then the constant.
					grid[0, i] = CreateNumber(normal[variables - i, variables + 1]);
				}
				if (withStats)
				{
					// Total sum of squares about the mean, Σy² − (Σy)²/n, or Σy² with no constant.
					var totalSum = hasConstant ? sums[variables + 1] - (sums[0] * sums[0] / observations) : sums[variables + 1];
					// The residual sum is Σy² minus each solved coefficient times its Xᵀy entry;
					// with no constant, the slot-0 coefficient is 0.
					var residualSum = sums[variables + 1];
					double regressionSum;
					for (var i = 0; i < variables + 1; i++)
					{
						residualSum -= normal[i, variables + 1] * sums[i];
					}
					regressionSum = totalSum - residualSum;
					// r² is the explained share of the total sum of squares; zero total variation
					// gives #NUM!.
					if (totalSum == 0)
					{
						grid[2, 0] = CreateError(CalcError.Num);
					}
					else
					{
						grid[2, 0] = CreateNumber(regressionSum / totalSum);
					}
					grid[4, 0] = CreateNumber(regressionSum);
					grid[4, 1] = CreateNumber(residualSum);
					if (hasConstant)
					{
						// Fitting a constant leaves n − k − 1 degrees of freedom; when that is
						// zero, no variance can be estimated.
						if (observations - variables - 1 == 0)
						{
							grid[2, 1] = CreateError(CalcError.Num);
							for (var i = 0; i < variables + 1; i++)
							{
								grid[1, i] = CreateError(CalcError.Num);
							}
						}
						else
						{
							var variance = residualSum / (observations - variables - 1);
							for (var i = 0; i < variables + 1; i++)
							{
								// Each standard error is √(σ²·(XᵀX)⁻¹ᵢᵢ), placed in the same
								// reversed order as the coefficients.
								grid[1, variables - i] = CreateNumber(Math.Sqrt(variance * inverse[i, i]));
							}
							grid[2, 1] = CreateNumber(Math.Sqrt(variance));
						}
						if (residualSum == 0)
						{
							grid[3, 0] = CreateError(CalcError.Num);
						}
						else
						{
							// F = df·SSreg/(k·SSresid); a zero residual would divide by zero.
							grid[3, 0] = CreateNumber((observations - variables - 1) * regressionSum / (residualSum * variables));
						}
						grid[3, 1] = CreateNumber(observations - variables - 1);
					}
					else
					{
						if (observations - variables == 0)
						{
							for (var i = 0; i < variables + 1; i++)
							{
								grid[1, i] = CreateError(CalcError.Num);
							}
							grid[2, 1] = CreateError(CalcError.Num);
						}
						else
						{
							var variance = residualSum / (observations - variables);
							// No intercept was fitted, so its standard-error slot holds #N/A and
							// only the diagonals from index 1 are used.
							grid[1, variables] = CreateError(CalcError.NA);
							for (var i = 1; i < variables + 1; i++)
							{
								grid[1, variables - i] = CreateNumber(Math.Sqrt(variance * inverse[i, i]));
							}
							grid[2, 1] = CreateNumber(Math.Sqrt(variance));
						}
						if (residualSum == 0)
						{
							grid[3, 0] = CreateError(CalcError.Num);
						}
						else
						{
							grid[3, 0] = CreateNumber((observations - variables) * regressionSum / (residualSum * variables));
						}
						grid[3, 1] = CreateNumber(observations - variables);
					}
					// Statistics rows 2 to 4 use only two columns; the rest of each wide row is
					// padded with #N/A.
					for (var row = 2; row < 5; row++)
					{
						for (var column = 2; column < variables + 1; column++)
						{
							grid[row, column] = CreateError(CalcError.NA);
						}
					}
				}
				var result = new CellRange4(args.Settings, true);
				result.OnSetArea(grid);
				return result;
			}
			// Shapes that match neither branch end here.
			context.Error = CalcError.Num;
			return null;
		}

		/// <summary>
		/// Grid cells are built from a default CalcValue with only the number, or in CreateError
		/// the error, set.
		/// </summary>
		private static CalcValue CreateNumber(double number)
		{
			var value = default(CalcValue);
			value.Number = number;
			return value;
		}

		private static CalcValue CreateError(CalcError error)
		{
			var value = default(CalcValue);
			value.Error = error;
			return value;
		}
	}
}
