/*
 * Holds six optional integers, with field-by-field equality, cloning and a matching hash. Clone
 * copies all six values into a new set, and because int? is a value type the copy shares nothing
 * with the source. Equals checks the fields in order and stops at the first mismatch.
 */
using System;

namespace GrapeCity.Documents.Excel
{
  internal class NullableIntSet : ICloneable
  {
    private int? firstValue;
    private int? secondValue;
    private int? thirdValue;
    private int? fourthValue;
    private int? fifthValue;
    private int? sixthValue;

    public int? FirstValue
    {
        get => this.firstValue;
      set => this.firstValue = value;
    }

    public int? SecondValue
    {
        get => this.secondValue;
      set => this.secondValue = value;
    }

    public int? ThirdValue
    {
        get => this.thirdValue;
      set => this.thirdValue = value;
    }

    public int? FourthValue
    {
        get => this.fourthValue;
      set => this.fourthValue = value;
    }

    public int? FifthValue
    {
        get => this.fifthValue;
      set => this.fifthValue = value;
    }

    public int? SixthValue
    {
        get => this.sixthValue;
      set => this.sixthValue = value;
    }

    public object Clone() => (object) new NullableIntSet()
    {
      FirstValue = this.FirstValue,
      SecondValue = this.SecondValue,
      ThirdValue = this.ThirdValue,
      FourthValue = this.FourthValue,
      FifthValue = this.FifthValue,
      SixthValue = this.SixthValue
    };

    public override bool Equals(object obj)
    {
      NullableIntSet other = obj as NullableIntSet;
      int? nullable1;
      int? nullable2;
      if (other != null)
      {
        nullable1 = this.FirstValue;
        nullable2 = other.FirstValue;
        // Each test matches two int? values: both must be null, or both must hold the same number.
        // Null against 0 fails because HasValue differs, even though GetValueOrDefault gives 0 for
        // both. The two locals swap roles from step to step, which only reuses them and does not
        // change the result.
        if (nullable1.GetValueOrDefault() == nullable2.GetValueOrDefault() & nullable1.HasValue == nullable2.HasValue)
        {
          nullable2 = this.SecondValue;
          nullable1 = other.SecondValue;
          if (nullable2.GetValueOrDefault() == nullable1.GetValueOrDefault() & nullable2.HasValue == nullable1.HasValue)
          {
            nullable1 = this.ThirdValue;
            nullable2 = other.ThirdValue;
            if (nullable1.GetValueOrDefault() == nullable2.GetValueOrDefault() & nullable1.HasValue == nullable2.HasValue)
            {
              nullable2 = this.FourthValue;
              nullable1 = other.FourthValue;
              if (nullable2.GetValueOrDefault() == nullable1.GetValueOrDefault() & nullable2.HasValue == nullable1.HasValue)
              {
                nullable1 = this.FifthValue;
                nullable2 = other.FifthValue;
                if (nullable1.GetValueOrDefault() == nullable2.GetValueOrDefault() & nullable1.HasValue == nullable2.HasValue)
                {
                  nullable2 = this.SixthValue;
                  nullable1 = other.SixthValue;
                  return nullable2.GetValueOrDefault() == nullable1.GetValueOrDefault() & nullable2.HasValue == nullable1.HasValue;
                }
              }
            }
          }
        }
      }
      return false;
    }

    /// <summary>
    /// A null field hashes as 0, the same as a held 0, so sets that differ only by null versus 0
    /// collide in the hash while still being unequal. Multiplying before each add makes field order
    /// count, so swapping FirstValue and SecondValue usually changes the hash.
    /// </summary>
    public override int GetHashCode() => (((((unchecked (-2130077963 * -1521134295) + this.FirstValue.GetHashCode()) * -1521134295 + this.SecondValue.GetHashCode()) * -1521134295 + this.ThirdValue.GetHashCode()) * -1521134295 + this.FourthValue.GetHashCode()) * -1521134295 + this.FifthValue.GetHashCode()) * -1521134295 + this.SixthValue.GetHashCode();
  }
}
