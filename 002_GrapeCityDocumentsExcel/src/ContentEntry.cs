/*
 * Pairs a string key with a byte payload and a compression flag, and gives entries value equality
 * over all three. Equals and GetHashCode read the same fields, so equal entries hash alike and can
 * serve as dictionary or set keys.
 */
using System;

namespace GrapeCity.Documents.Excel
{
  internal class ContentEntry
  {
    private string key;
    private byte[] payload;
    private bool isCompressed;

    public string Key
    {
        get => this.key;
      set => this.key = value;
    }

    public byte[] Payload
    {
        get => this.payload;
      set => this.payload = value;
    }

    public bool IsCompressed
    {
        get => this.isCompressed;
      set => this.isCompressed = value;
    }

    public ContentEntry()
    {
    }

    public ContentEntry(string key, byte[] payload)
      : this(key, payload, false)
    {
    }

    public ContentEntry(string key, byte[] payload, bool isCompressed)
    {
      this.Key = key;
      this.Payload = payload;
      this.IsCompressed = isCompressed;
    }

    public override bool Equals(object obj)
    {
      if (!(obj is ContentEntry))
        return false;
      ContentEntry other = (ContentEntry) obj;
      bool flag1 = string.Equals(this.Key, other.Key);
      bool flag2 = this.IsCompressed == other.IsCompressed;
      // Two null payloads match, and a null payload never matches a non-null one. Otherwise the
      // bytes are compared one by one, so distinct arrays with the same content are equal.
      if (this.Payload == null && other.Payload == null)
        return flag1 & flag2;
      return this.Payload != null && other.Payload != null && flag1 & flag2 && this.Payload.AsSpan().SequenceEqual((ReadOnlySpan<byte>) other.Payload.AsSpan());
    }

    public override int GetHashCode()
    {
      int num = -176256379;
      num = num * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(this.Key);
      num = num * -1521134295 + this.IsCompressed.GetHashCode();
      if (this.Payload != null)
      {
        num = (num * -1521134295 + ContentEntry.ComputeBytesHash(this.Payload));
      }
      return num;
    }

    /// <summary>
    /// FNV-1a style hash over the bytes, with the array length mixed in at the end. An empty array
    /// skips the loop and hashes only the offset basis and the length 0.
    /// </summary>
    private static int ComputeBytesHash(byte[] bytes)
    {
      int num = -2128831035;
      for (int index = 0; index < bytes.Length; ++index)
        num = (num ^ (int) bytes[index]) * 16777619;
      return num * 16777619 ^ bytes.Length;
    }
  }
}
