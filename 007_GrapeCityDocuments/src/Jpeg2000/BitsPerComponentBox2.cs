using System;
using System.Linq;
using System.Text;

namespace GrapeCity.Documents.Jpeg2000
{
	/// <summary>
	/// Bits Per Component Box - gives bit depth for each component.
	/// Required when components have different bit depths.
	/// </summary>
	internal class BitsPerComponentBox2
	{
		/// <summary>
		/// The setter keeps the caller's array without copying, so later changes to that array show
		/// up here.
		/// </summary>
		private byte[] rawComponents;

		/// <summary>
		/// Bits per component entries (raw byte values).
		/// Each byte: bit 7 = signed/unsigned, bits 0-6 = bit depth - 1
		/// </summary>
		public byte[] RawComponents
		{
			get
			{
				return rawComponents;
			}
			set
			{
				rawComponents = value;
			}
		}

		/// <summary>
		/// Number of components
		/// </summary>
		public int ComponentCount => RawComponents?.Length ?? 0;

		/// <summary>
		/// Check if a component is signed.
		/// </summary>
		public bool IsSigned(int componentIndex)
		{
			// A null array or an out-of-range index reads as unsigned rather than throwing.
			if (RawComponents == null || componentIndex < 0 || componentIndex >= RawComponents.Length)
			{
				return false;
			}
			return (RawComponents[componentIndex] & 0x80) != 0;
		}

		/// <summary>
		/// Get the bit depth for a component (1-38).
		/// </summary>
		public int GetBitDepth(int componentIndex)
		{
			if (RawComponents == null || componentIndex < 0 || componentIndex >= RawComponents.Length)
			{
				// Zero is never a valid depth, since the minimum is 1, so it marks a missing
				// component.
				return 0;
			}
			// For example, raw 0x87 gives 0x07 + 1 = 8 bits, and bit 7 makes it signed.
			return (RawComponents[componentIndex] & 0x7F) + 1;
		}

		/// <summary>
		/// Set the bit depth and sign for a component.
		/// </summary>
		public void SetComponent(int componentIndex, int bitDepth, bool isSigned)
		{
			if (RawComponents == null || componentIndex < 0 || componentIndex >= RawComponents.Length)
			{
				throw new ArgumentOutOfRangeException("componentIndex");
			}
			// Seven bits store the depth minus one, so depths 1 to 38 are stored as raw values 0
			// to 37.
			if (bitDepth < 1 || bitDepth > 38)
			{
				throw new ArgumentOutOfRangeException("bitDepth", "Bit depth must be between 1 and 38");
			}
			byte value = (byte)((bitDepth - 1) & 0x7F);
			if (isSigned)
			{
				// The sign flag is set after masking, so it never overlaps the depth bits.
				value = (byte)(value | 0x80u);
			}
			RawComponents[componentIndex] = value;
		}

		/// <summary>
		/// Check if all components have the same bit depth.
		/// </summary>
		public bool IsUniform()
		{
			// An empty box or a single component counts as uniform.
			if (RawComponents == null || RawComponents.Length <= 1)
			{
				return true;
			}
			byte first = RawComponents[0];
			for (int i = 1; i < RawComponents.Length; i++)
			{
				// Whole raw bytes are compared, so equal depths with different signs count as
				// non-uniform.
				if (RawComponents[i] != first)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Check if components have different bit depths.
		/// </summary>
		public bool IsNonUniform()
		{
			return !IsUniform();
		}

		/// <summary>
		/// Create a BPCC box from arrays of bit depths and signs.
		/// </summary>
		public static BitsPerComponentBox2 Create(int[] bitDepths, bool[] isSigned)
		{
			if (bitDepths == null)
			{
				throw new ArgumentNullException("bitDepths");
			}
			// A null sign array means every component is unsigned; otherwise both arrays must have
			// the same length.
			if (isSigned != null && isSigned.Length != bitDepths.Length)
			{
				throw new ArgumentException("IsSigned array must match bitDepths array length");
			}
			BitsPerComponentBox2 cmpi = new BitsPerComponentBox2();
			cmpi.RawComponents = new byte[bitDepths.Length];
			for (int i = 0; i < bitDepths.Length; i++)
			{
				// SetComponent validates each depth, so one bad value throws and no box is
				// returned.
				cmpi.SetComponent(i, bitDepths[i], (isSigned != null) ? isSigned[i] : false);
			}
			return cmpi;
		}

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		public override string ToString()
		{
			if (RawComponents == null || RawComponents.Length == 0)
			{
				return "Bits Per Component Box: No components";
			}
			StringBuilder sb = new StringBuilder($"Bits Per Component Box: {ComponentCount} components - ");
			// Only the first ten components are listed, and "..." marks the rest.
			for (int i = 0; i < RawComponents.Length && i < 10; i++)
			{
				if (i > 0)
				{
					sb.Append(", ");
				}
				sb.Append($"C{i}:{GetBitDepth(i)}{((IsSigned(i)) ? "S" : "U")}");
			}
			if (RawComponents.Length > 10)
			{
				sb.Append("...");
			}
			return sb.ToString();
		}
	}
}
