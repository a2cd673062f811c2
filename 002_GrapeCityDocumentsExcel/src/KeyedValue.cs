/*
 * Holds an id, a rank that starts at 1 and a name, and compares instances by value. Equals routes
 * through IsEqualTo, so a null or non-KeyedValue argument gives false. GetHashCode mixes the same
 * three fields, and Clone copies all three into a new instance.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
  internal class KeyedValue : ICloneable
  {
    private int id;
    private int rank = 1;
    private string name;

    public int Id
    {
        get => this.id;
      set => this.id = value;
    }

    public int Rank
    {
        get => this.rank;
      set => this.rank = value;
    }

    public string Name
    {
        get => this.name;
      set => this.name = value;
    }

    public object Clone() => (object) new KeyedValue()
    {
      Id = this.Id,
      Rank = this.Rank,
      Name = this.Name
    };

    public override bool Equals(object obj) => this.IsEqualTo(obj as KeyedValue);

    public bool IsEqualTo(KeyedValue other) => other != null && this.Id == other.Id && this.Rank == other.Rank && this.Name == other.Name;

    public override int GetHashCode() => ((unchecked (-1950524326 * -1521134295) + this.Id.GetHashCode()) * -1521134295 + this.Rank.GetHashCode()) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.Name);
  }
}
