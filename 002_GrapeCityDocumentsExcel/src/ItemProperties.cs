/*
 * Holds one record of index, version, active flag, priority, optional weight and scale, a label
 * and a NullableIntSet key, with value equality and cloning. Equals and GetHashCode cover every
 * field except Version, so two items that differ only in Version are equal and hash alike. Clone
 * does copy Version. Key starts as an empty set rather than null.
 */
using System;
using System.Collections.Generic;


namespace GrapeCity.Documents.Excel
{
  internal class ItemProperties : ICloneable
  {
    private int index;
    private int version = 1;
    private bool isActive;
    private int priority;
    private double? weight;
    private double? scale;
    private string label;
    private NullableIntSet key = new NullableIntSet();

    public int Index
    {
      get => this.index;
      set => this.index = value;
    }

    public int Version
    {
      get => this.version;
      set => this.version = value;
    }

    public bool IsActive
    {
      get => this.isActive;
      set => this.isActive = value;
    }

    public int Priority
    {
      get => this.priority;
      set => this.priority = value;
    }

    public double? Weight
    {
      get => this.weight;
      set => this.weight = value;
    }

    public double? Scale
    {
      get => this.scale;
      set => this.scale = value;
    }

    public string Label
    {
      get => this.label;
      set => this.label = value;
    }

    public NullableIntSet Key
    {
      get => this.key;
      set => this.key = value;
    }

    public override bool Equals(object obj)
    {
      ItemProperties other = obj as ItemProperties;
      double? nullable1;
      if (other != null && this.Index == other.Index && this.IsActive == other.IsActive && this.Priority == other.Priority)
      {
        nullable1 = this.Weight;
        double? nullable2 = other.Weight;
        // Two nullable values match only when both are null or both hold the same number. A null
        // Weight against 0.0 fails because HasValue differs, even though both defaults are 0.
        if (nullable1.GetValueOrDefault() == nullable2.GetValueOrDefault() & nullable1.HasValue == nullable2.HasValue)
        {
          nullable2 = this.Scale;
          nullable1 = other.Scale;
          if (nullable2.GetValueOrDefault() == nullable1.GetValueOrDefault() & nullable2.HasValue == nullable1.HasValue && this.Label == other.Label)
            return EqualityComparer<NullableIntSet>.Default.Equals(this.Key, other.Key);
        }
      }
      return false;
    }

    /// <summary>
    /// A null Weight or Scale hashes as 0, the same as a held 0.0. That gives a shared hash but not
    /// equality.
    /// </summary>
    public override int GetHashCode() => ((((((unchecked (860292484 * -1521134295) + this.Index.GetHashCode()) * -1521134295 + this.IsActive.GetHashCode()) * -1521134295 + this.Priority.GetHashCode()) * -1521134295 + this.Weight.GetHashCode()) * -1521134295 + this.Scale.GetHashCode()) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.Label)) * -1521134295 + EqualityComparer<NullableIntSet>.Default.GetHashCode(this.Key);

    public object Clone() => (object) new ItemProperties()
    {
      // Key is cloned rather than shared, so changing the copy's set leaves the original
      // unchanged. A null Key stays null.
      Index = this.Index,
      Version = this.Version,
      IsActive = this.IsActive,
      Priority = this.Priority,
      Weight = this.Weight,
      Scale = this.Scale,
      Label = this.Label,
      Key = (NullableIntSet) this.Key?.Clone()
    };
  }
}
