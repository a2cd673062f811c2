using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;

namespace GrapeCity.Documents.Pdf.Operators
{
  /// <summary>
  /// Specifies the stored position of an operator or annotation in a PDF document.
  /// </summary>
  public struct PdfOperatorPosition : IEquatable<PdfOperatorPosition>
  {
    private const string SString_Empty = "empty";

    /// <summary>
    /// Empty position value. 
    /// </summary>
    public static readonly PdfOperatorPosition Empty = default;

    /// <summary>
    /// Gets an array storing nested levels of the position.
    /// <para>Each item of the array contains 0-based index of an operator within the container performing it.</para> 
    /// <para>The item of zero index gives index of an operator on a page level. Other items of the array give indices of operators that call other operators: e.g. the DoXObject operator or a Type3 font glyph show operator.</para> 
    /// <para>Thus the length of the <see cref="Index"/> array gives 1 (on the page level), or 2 (for an operator that is an item of an xObject) or 3 (for an operator that is an item of a glyph).</para>
    /// <para>For example, if operator <c>u</c> is the 8th item in a container of operators or annotations, its position 
    /// would be represented by <c>Index = {7}</c>. If there were
    /// annotations before the operator <c>u</c>, the position would be <c>Index = {9}</c> (assuming <c>u</c> is the 2nd annotation in the page).
    /// If <c>u</c> is the 4th item within the 8th item, it will be represented by <c>Index = {7, 3}</c>.
    /// </para>
    /// </summary>
    public int[] Index;

    /// <summary>
    /// Determines whether this position and the specified one belong to the same content stream.
    /// </summary>
    /// <param name="other">The position to compare with.</param>
    /// <returns><see langword="true"/> if both positions have the same length and the same indices on all levels but the last.</returns>
    public bool IsSameContentStreamWith(PdfOperatorPosition other)
    {
      // Lengths must match first; only then can the loop below safely index both arrays, and it
      // stops short of the last level so two positions in one stream may differ only there. Two
      // empty positions give a length of zero and count as the same stream.
      if (Length != other.Length)
        return false;
      int len = Length - 1;
      for (int i = 0; i < len; i++)
        if (Index[i] != other.Index[i])
          return false;
      return true;
    }

    /// <summary>
    /// Returns a clone of this <see cref="PdfOperatorPosition"/>, 
    /// always with its own <see cref="Index"/> array.
    /// </summary>
    /// <returns>A clone of this <see cref="PdfOperatorPosition"/>.</returns>
    public PdfOperatorPosition Clone()
    {
      // Index.Clone() copies the array, so Inc, Push or Pop on the clone leave this position
      // alone. An empty position with a null Index throws here.
      return new PdfOperatorPosition
      {
        Index = (int[])Index.Clone()
      };
    }

    /// <summary>
    /// Increments a specific value of the <see cref="Index"/> array.
    /// </summary>
    /// <param name="value">A value to be added to the item of the <see cref="Index"/> array.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Inc(int value)
    {
      // With a null or empty Index this becomes level -1 and throws; call Push or Create first.
      Inc(value, Index.Length - 1);
    }

    /// <summary>
    /// Increments the value of the <see cref="Index"/> array at the specified level.
    /// </summary>
    /// <param name="value">A value to be added to the item of the <see cref="Index"/> array.</param>
    /// <param name="level">The index of the item to change.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Inc(int value, int level)
    {
      Index[level] += value;
    }

    /// <summary>
    /// Increments the last value of the <see cref="Index"/> array by one.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Inc()
    {
      Index[Index.Length - 1]++;
    }

    /// <inheritdoc/>
    public override string ToString()
    {
      // Empty prints as "empty", which TryParse reads back as Empty, so ToString and TryParse
      // round-trip.
      if (IsEmpty)
        return SString_Empty;
      if (Index.Length == 1)
        return Index[0].ToString(CultureInfo.InvariantCulture);
      // Levels are joined with '.', for example {7, 3} gives "7.3", using invariant digits so
      // TryParse reads it back the same way in any culture.
      StringBuilder sb = new StringBuilder(Index[0].ToString(CultureInfo.InvariantCulture));
      for (int i = 1; i < Index.Length; i++)
      {
        sb.Append('.');
        sb.Append(Index[i].ToString(CultureInfo.InvariantCulture));
      }
      return sb.ToString();
    }

    /// <inheritdoc/>
    public bool Equals(PdfOperatorPosition other)
    {
      // Equality is defined through Compare, so a null Index and a zero-length Index are equal,
      // both having Length 0.
      return Compare(this, other) == 0;
    }

    /// <inheritdoc/>
    public override bool Equals(object obj)
    {
      if (obj is PdfOperatorPosition pdfOperatorPosition)
        return Equals(pdfOperatorPosition);
      return false;
    }

    /// <inheritdoc/>
    public override int GetHashCode()
    {
      // Null and zero-length arrays both hash to 0, in line with Equals treating them as equal.
      if (Index == null || Index.Length == 0)
        return 0;
      if (Index.Length == 1)
        return Index[0];
      // For two levels each index keeps 16 bits, so {1, 2} hashes to 65538. Larger values overlap,
      // which only causes collisions, never wrong equality.
      if (Index.Length == 2)
        return (Index[0] << 16) | (Index[1] & 0xffff);

      // Deeper positions XOR all levels, so {1, 2, 3} and {3, 2, 1} share a hash; Equals still
      // tells them apart.
      int sum = Index[0];
      for (int i = 1; i < Index.Length; i++)
        sum ^= Index[i];
      return sum;
    }

    /// <summary>
    /// Adds a new value to the end of the <see cref="Index"/> array.
    /// </summary>
    public void Push()
    {
      // On an empty position Push starts a single level at 0 rather than adding to a missing
      // array.
      if (IsEmpty)
      {
        Index = new int[1];
        return;
      }
      // A new array is allocated instead of resizing in place, so a copy that shares the old array
      // keeps its old depth.
      int[] index = new int[Index.Length + 1];
      Array.Copy(Index, 0, index, 0, Index.Length);
      Index = index;
    }

    /// <summary>
    /// Removes the last value from the <see cref="Index"/> array.
    /// </summary>
    public void Pop()
    {
      // Popping the only level leaves Index null, which reads as Empty. Pop on an empty position
      // throws.
      if (Index.Length == 1)
        Index = null;
      else
      {
        // Again a fresh array, so a copy sharing the old array is not shortened.
        int[] index = new int[Index.Length - 1];
        Array.Copy(Index, 0, index, 0, index.Length);
        Index = index;
      }
    }

    /// <summary>
    /// Specifies whether the <see cref="Index"/> array of this <see cref="PdfOperatorPosition"/> is empty.
    /// </summary>
    public bool IsEmpty => Index == null || Index.Length == 0;

    /// <summary>
    /// Specifies the length of the <see cref="Index"/> array.
    /// </summary>
    public int Length => Index?.Length ?? 0;


    /// <summary>
    /// Compares the specified <see cref="PdfOperatorPosition"/> structures.
    /// </summary>
    /// <param name="v1">The first <see cref="PdfOperatorPosition"/> to compare.</param>
    /// <param name="v2">The second <see cref="PdfOperatorPosition"/> to compare.</param>
    /// <returns>
    /// 1 if v1 > v2; 0 if v1 == v2; -1 if v1 < v2.
    /// </returns>
    public static int Compare(PdfOperatorPosition v1, PdfOperatorPosition v2)
    {
      int l1 = v1.Length, l2 = v2.Length;
      var l = Math.Min(l1, l2);
      for (int i = 0; i < l; i++)
      {
        // Each level is compared with Math.Sign of a difference; levels far apart, such as
        // int.MaxValue and -1, overflow and can give the wrong sign.
        int a = Math.Sign(v1.Index[i] - v2.Index[i]);
        if (a != 0)
          return a;
      }
      // When one position is a prefix of the other, the shorter sorts first, so {7} < {7, 3} <
      // {8}.
      return Math.Sign(l1 - l2);
    }

    /// <summary>
    /// Parses a string containing a value to convert it to a <see cref="PdfOperatorPosition"/>.
    /// </summary>
    /// <param name="s">The value to parse.</param>
    /// <param name="value">A parsed <see cref="PdfOperatorPosition"/> value or <see cref="Empty"/> if parsing fails.</param>
    /// <returns><see langword="true"/> if the value is parsed successfully; otherwise, <see langword="false"/>.
    /// <para>Returns <c>true</c> if the string is empty or equals "empty".</para></returns>
    public static bool TryParse(string s, out PdfOperatorPosition value)
    {
      value = Empty;

      // Null, "" and "empty" all count as success and give Empty.
      if (string.IsNullOrEmpty(s) || s == SString_Empty)
        return true;

      // Any part that fails to parse, including empty parts from "7..3" or a trailing '.', makes
      // the whole parse fail with value left as Empty.
      var sa = s.Split('.');
      int[] ia = new int[sa.Length];
      for (int i = 0; i < ia.Length; i++)
      {
        if (!int.TryParse(sa[i],
          NumberStyles.Integer,
          CultureInfo.InvariantCulture,
          out ia[i]))
          return false;
      }
      // Index is set only after every part parses, so a failed parse never returns a partial
      // array.
      value.Index = ia;
      return true;
    }

    /// <summary>
    /// Creates a new <see cref="PdfOperatorPosition"/>, having an <see cref="Index"/> array of the specified length.
    /// </summary>
    /// <param name="length">A length of the index array.</param>
    /// <returns>A new <see cref="PdfOperatorPosition"/>.</returns>
    public static PdfOperatorPosition Create(int length = 1)
    {
      // Every level starts at 0. Passing length 0 gives a position that reports IsEmpty even
      // though Index is not null.
      var pos = new PdfOperatorPosition
      {
        Index = new int[length]
      };
      return pos;
    }

    /// <summary>
    /// Determines whether two specified object have the same value.
    /// </summary>
    /// <param name="v1">The first <see cref="PdfOperatorPosition"/> to compare.</param>
    /// <param name="v2">The second <see cref="PdfOperatorPosition"/> to compare.</param>
    /// <returns></returns>
    public static bool operator ==(PdfOperatorPosition v1, PdfOperatorPosition v2)
    {
      return v1.Equals(v2);
    }

    /// <summary>
    /// Determines whether two specified object have different values.
    /// </summary>
    /// <param name="v1">The first <see cref="PdfOperatorPosition"/> to compare.</param>
    /// <param name="v2">The second <see cref="PdfOperatorPosition"/> to compare.</param>
    /// <returns></returns>
    public static bool operator !=(PdfOperatorPosition v1, PdfOperatorPosition v2)
    {
      return !v1.Equals(v2);
    }

    /// <summary>
    /// Determines whether the first specified <see cref="PdfOperatorPosition"/> 
    /// is greater than or equal to the second specified <see cref="PdfOperatorPosition"/>.
    /// </summary>
    /// <param name="v1">The first <see cref="PdfOperatorPosition"/> to compare.</param>
    /// <param name="v2">The second <see cref="PdfOperatorPosition"/> to compare.</param>
    /// <returns></returns>
    public static bool operator >=(PdfOperatorPosition v1, PdfOperatorPosition v2)
    {
      return Compare(v1, v2) >= 0;
    }

    /// <summary>
    /// Determines whether the first specified <see cref="PdfOperatorPosition"/> 
    /// is greater than the second specified <see cref="PdfOperatorPosition"/>.
    /// </summary>
    /// <param name="v1">The first <see cref="PdfOperatorPosition"/> to compare.</param>
    /// <param name="v2">The second <see cref="PdfOperatorPosition"/> to compare.</param>
    /// <returns></returns>
    public static bool operator >(PdfOperatorPosition v1, PdfOperatorPosition v2)
    {
      return Compare(v1, v2) > 0;
    }

    /// <summary>
    /// Determines whether the first specified <see cref="PdfOperatorPosition"/> 
    /// is less than or equal to the second specified <see cref="PdfOperatorPosition"/>.
    /// </summary>
    /// <param name="v1">The first <see cref="PdfOperatorPosition"/> to compare.</param>
    /// <param name="v2">The second <see cref="PdfOperatorPosition"/> to compare.</param>
    /// <returns></returns>
    public static bool operator <=(PdfOperatorPosition v1, PdfOperatorPosition v2)
    {
      return Compare(v1, v2) <= 0;
    }

    /// <summary>
    /// Determines whether the first specified <see cref="PdfOperatorPosition"/> 
    /// is less than the second specified <see cref="PdfOperatorPosition"/>.
    /// </summary>
    /// <param name="v1">The first <see cref="PdfOperatorPosition"/> to compare.</param>
    /// <param name="v2">The second <see cref="PdfOperatorPosition"/> to compare.</param>
    /// <returns></returns>
    public static bool operator <(PdfOperatorPosition v1, PdfOperatorPosition v2)
    {
      return Compare(v1, v2) < 0;
    }
  }
}
