using System;
using System.IO;
using System.Text;

namespace GrapeCity.Documents.Fonts
{
  /// <summary>
  /// A binary reader for data written with optional values: a Boolean that tells whether the
  /// value is there, then the value (a string, an Int32, an enumeration as Int32).
  /// </summary>
  internal sealed class GcBinaryReader : BinaryReader
  {
    public GcBinaryReader(Stream input, Encoding encoding, bool leaveOpen) : base(input, encoding, leaveOpen)
    {
    }

    public string ReadNullableString() => ReadBoolean() ? ReadString() : null;

    public int? ReadNullableInt() => ReadBoolean() ? ReadInt32() : (int?) null;

    public T? ReadNullableEnum<T>() where T : struct, Enum
    {
      if (!ReadBoolean())
        return null;
      return (T) Enum.ToObject(typeof(T), ReadInt32());
    }
  }
}
