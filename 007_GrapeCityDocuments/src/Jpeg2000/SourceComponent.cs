/*
 * A mutable description of one component group's transform: which components it covers, its
 * transform kind, an optional square matrix, optional per-component weights, a reversibility flag
 * and the storage precision used for its blocks.
 */
using System;

namespace GrapeCity.Documents.Jpeg2000
{
	internal class SourceComponent
	{
		private Anchor transform;

		private int[] indices = Array.Empty<int>();

		private double[,] matrix = new double[0, 0];

		/// <summary>
		/// Null by default; SplitSources writes a weight block only when the weights are non-null
		/// and match Indices in length.
		/// </summary>
		private double[] weights;

		/// <summary>
		/// Copied into ComponentInfo.i by SplitSources and not read elsewhere in the converter.
		/// </summary>
		private bool reversible = true;

		private Alignment precision = Alignment.Align3;

		public Anchor Transform
		{
			get
			{
				return transform;
			}
			set
			{
				transform = value;
			}
		}

		public int[] Indices
		{
			get
			{
				return indices;
			}
			set
			{
				indices = value;
			}
		}

		public double[,] Matrix
		{
			get
			{
				return matrix;
			}
			set
			{
				matrix = value;
			}
		}

		public double[] Weights
		{
			get
			{
				return weights;
			}
			set
			{
				weights = value;
			}
		}

		public bool Reversible
		{
			get
			{
				return reversible;
			}
			set
			{
				reversible = value;
			}
		}

		public Alignment Precision
		{
			get
			{
				return precision;
			}
			set
			{
				precision = value;
			}
		}
	}
}
