/*
 * Converts component transform descriptions between three forms: SourceComponent objects, a flat
 * list of numbered coefficient blocks with per-component records and an index map, and
 * ComponentResult entries. SplitSources turns sources into blocks. It numbers every block from one
 * counter, stores Anchor0 matrices inverted through Invert, stores Anchor1 matrices as given, and
 * adds a weight block when the weights fit. BuildComponents walks the map, finds each record and
 * its blocks by index and kind, and rebuilds square matrices and weight vectors; it does not
 * re-invert Anchor0 matrices. FromSources copies sources directly into results with no block step.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Jpeg2000
{
	internal static class CodestreamConverter
	{
		public static List<ComponentResult> BuildComponents(IList<CoefficientBlock> blocks, IList<ComponentInfo> infos, ComponentMap map)
		{
			List<ComponentResult> list = new List<ComponentResult>();
			// Any null input gives an empty list rather than an exception.
			if (map == null || blocks == null || infos == null)
			{
				return list;
			}
			int[] indices = map.Indices;
			for (int i = 0; i < indices.Length; i++)
			{
				int num = indices[i];
				// Records are matched by their h value, not by position; a map entry with no
				// matching record is skipped.
				ComponentInfo info = infos.FirstOrDefault((ComponentInfo es) => es.h == num);
				if (info == null)
				{
					continue;
				}
				int num2 = info.m.Length;
				// Transforms other than Anchor0 and Anchor1 keep this 0x0 matrix.
				double[,] array = new double[0, 0];
				if (info.j == Anchor.Anchor0 || info.j == Anchor.Anchor1)
				{
					// Same kind pairing as SplitSources: Anchor1 matrices are stored as kind a and
					// inverted Anchor0 matrices as kind b.
					BlockKind kind = (info.j == Anchor.Anchor1 ? BlockKind.a : BlockKind.b);
					CoefficientBlock block = blocks.FirstOrDefault((CoefficientBlock es) => es.Index == info.k && es.Kind == kind);
					// A missing or short matrix block drops the whole component, not just its
					// matrix; three indices need at least 9 values.
					if (block == null || block.Values.Length < num2 * num2)
					{
						continue;
					}
					array = new double[num2, num2];
					for (int j = 0; j < num2; j++)
					{
						for (int k = 0; k < num2; k++)
						{
							array[j, k] = block.Values[j * num2 + k];
						}
					}
				}
				double[] array2 = null;
				// 255 marks "no weight block", the sentinel SplitSources writes.
				if (info.l != 255)
				{
					CoefficientBlock block2 = blocks.FirstOrDefault((CoefficientBlock es) => es.Index == info.l && es.Kind == BlockKind.c);
					if (block2 != null && block2.Values.Length >= num2)
					{
						// Extra values beyond the component count are ignored.
						array2 = block2.Values.Take(num2).ToArray();
					}
				}
				list.Add(new ComponentResult
				{
					e = info.j,
					f = info.m,
					g = array,
					h = array2
				});
			}
			return list;
		}

		public static List<ComponentResult> FromSources(IList<SourceComponent> sources)
		{
			List<ComponentResult> list = new List<ComponentResult>();
			foreach (SourceComponent item in sources)
			{
				list.Add(new ComponentResult
				{
					e = item.Transform,
					f = item.Indices,
					g = item.Matrix,
					h = item.Weights
				});
			}
			return list;
		}

		public static (List<CoefficientBlock>, List<ComponentInfo>, ComponentMap) SplitSources(IList<SourceComponent> sources)
		{
			List<CoefficientBlock> list = new List<CoefficientBlock>();
			List<ComponentInfo> list2 = new List<ComponentInfo>();
			List<int> list3 = new List<int>();
			int num = 0;
			int num2 = 0;
			foreach (SourceComponent item in sources)
			{
				int num3 = item.Indices.Length;
				// 255 stays when the transform has no matrix block, and BuildComponents treats it
				// as absent.
				int num4 = 255;
				if (item.Transform == Anchor.Anchor0)
				{
					double[,] array = Invert(item.Matrix);
					double[] array2 = new double[num3 * num3];
					for (int i = 0; i < num3; i++)
					{
						for (int j = 0; j < num3; j++)
						{
							array2[i * num3 + j] = array[i, j];
						}
					}
					// One counter numbers blocks of every kind. An Anchor0 source with weights
					// takes indices 0 (matrix) and 1 (weights), so the next source starts at 2.
					num4 = num++;
					list.Add(new CoefficientBlock
					{
						Index = num4,
						Kind = BlockKind.b,
						Precision = item.Precision,
						Values = array2
					});
				}
				else if (item.Transform == Anchor.Anchor1)
				{
					double[] array2 = new double[num3 * num3];
					for (int k = 0; k < num3; k++)
					{
						for (int l = 0; l < num3; l++)
						{
							array2[k * num3 + l] = item.Matrix[k, l];
						}
					}
					num4 = num++;
					list.Add(new CoefficientBlock
					{
						Index = num4,
						Kind = BlockKind.a,
						Precision = item.Precision,
						Values = array2
					});
				}
				int num5 = 255;
				// Weights whose length differs from the index count are silently left out, and the
				// record keeps 255.
				if (item.Weights != null && item.Weights.Length == num3)
				{
					num5 = num++;
					list.Add(new CoefficientBlock
					{
						Index = num5,
						Kind = BlockKind.c,
						Precision = item.Precision,
						Values = (double[])item.Weights.Clone()
					});
				}
				// Records get consecutive h values, and the map lists them in the same order.
				list2.Add(new ComponentInfo
				{
					h = num2,
					i = item.Reversible,
					j = item.Transform,
					k = num4,
					l = num5,
					m = item.Indices
				});
				list3.Add(num2);
				num2++;
			}
			return (list, list2, new ComponentMap
			{
				Indices = list3.ToArray()
			});
		}

		public static double[,] Invert(double[,] matrix)
		{
			// Gauss-Jordan elimination with partial pivoting on the augmented matrix [A | I]; once
			// the left half becomes I, the right half is A's inverse.
			int length = matrix.GetLength(0);
			if (matrix.GetLength(1) != length)
			{
				throw new ArgumentException("Matrix must be square to invert.");
			}
			double[,] array = new double[length, 2 * length];
			for (int i = 0; i < length; i++)
			{
				for (int j = 0; j < length; j++)
				{
					array[i, j] = matrix[i, j];
				}
				array[i, length + i] = 1.0;
			}
			for (int k = 0; k < length; k++)
			{
				// The pivot is the row with the largest absolute value in column k. For
				// [[0,1],[2,0]] the rows swap first, so the zero is never divided by.
				int num = k;
				double num2 = Math.Abs(array[k, k]);
				for (int l = k + 1; l < length; l++)
				{
					double num3 = Math.Abs(array[l, k]);
					if (num3 > num2)
					{
						num2 = num3;
						num = l;
					}
				}
				// An exact zero pivot means the columns are dependent; near-zero pivots are still
				// used.
				if (num2 == 0.0)
				{
					throw new InvalidOperationException("MCT matrix is singular and cannot be inverted.");
				}
				if (num != k)
				{
					for (int m = 0; m < 2 * length; m++)
					{
						double temp = array[k, m];
						array[k, m] = array[num, m];
						array[num, m] = temp;
					}
				}
				double num6 = array[k, k];
				for (int n = 0; n < 2 * length; n++)
				{
					ref double reference = ref array[k, n];
					// Scales the pivot row so the diagonal becomes 1.
					reference /= num6;
				}
				for (int num7 = 0; num7 < length; num7++)
				{
					if (num7 == k)
					{
						continue;
					}
					double num8 = array[num7, k];
					// Rows that already have 0 in the pivot column need no update.
					if (num8 != 0.0)
					{
						for (int num9 = 0; num9 < 2 * length; num9++)
						{
							ref double reference2 = ref array[num7, num9];
							reference2 -= num8 * array[k, num9];
						}
					}
				}
			}
			double[,] array2 = new double[length, length];
			for (int num10 = 0; num10 < length; num10++)
			{
				for (int num11 = 0; num11 < length; num11++)
				{
					array2[num10, num11] = array[num10, length + num11];
				}
			}
			return array2;
		}
	}
}
