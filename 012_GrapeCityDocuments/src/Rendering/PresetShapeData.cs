/*
 * Loads an embedded binary resource of preset shape definitions into unmanaged memory once, in the
 * static constructor, and builds ShapePath objects from it. The data starts with a one-byte shape
 * count, followed by one big-endian 16-bit offset per shape. BuildGeometry uses the geometry type
 * as an index into those offsets. It then reads, in order, a segment count, an adjustment count,
 * the vertex expressions, an optional guide block, a figure count and the figures, advancing one
 * shared pointer.
 */
using GrapeCity.Documents.Word;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace GrapeCity.Documents.Rendering
{
  internal static class PresetShapeData
  {
    //WordのGeometryTypeに持たれるShapeのパスのデータ
    internal static readonly string ResourceName = "GrapeCity.Documents.Word.Layout.ShapeDefinitions.BinaryData.PresetShapes.dat";
    /// <summary>
    /// Points to the unmanaged copy of the whole resource, and every offset in Entries is measured
    /// from it.
    /// </summary>
    private static unsafe readonly byte* data;
    //最初に要素数(1byte)があって、次に16bitのオフセットが続く
    private static readonly int NOfShape;
    private static readonly int[] Entries;

    static unsafe PresetShapeData()
    {
      var assembly = typeof(PresetShapeData).GetTypeInfo().Assembly;
      using (var stream = assembly.GetManifestResourceStream(ResourceName))
      {
        int length = (int)stream.Length;
        data = (byte*)System.Runtime.InteropServices.Marshal.AllocHGlobal(length);
        using (var m = new UnmanagedMemoryStream(data, length, length, FileAccess.ReadWrite))
        {
          stream.CopyTo(m);
        }
      }

      // The count is a single byte, so the table holds at most 255 shapes.
      NOfShape = *data;
      var ptr = data + 1; // NOfShape
      Entries = new int[NOfShape];
      for (var i = 0; i < NOfShape; ++i)
      {
        Entries[i] = ReadUInt16(ptr);//Entries
        ptr += 2;
      }
    }

    internal static unsafe ShapePath BuildGeometry(GeometryType geometryType, List<int> adj, float width, float height)
    {
      // The enum value is used directly as the table index, and the stored offset is counted from
      // the start of the data, including the count byte.
      var ptr = data + Entries[(int)geometryType];
      int nofSegment = *ptr;
      int nofAdj = *(ptr + 1);
      ptr += 2;

      // Slots 0 and 1 always hold the shape's width and height. The expressions read next are
      // added after them, and the expression readers receive the list being built.
      var vertices = new List<ShapeExpression>(nofSegment + 2)
      {
        new ShapeExpression(width),
        new ShapeExpression(height)
      };

      //Verticesの定義を順番に読み込んでいく
      for (int i = 0; i < nofSegment; i++)
      {
        vertices.Add(new ShapeExpression(ref ptr, vertices));
      }

      //指定された数値で初期値を上書き
      if (adj != null && adj.Count >= nofAdj)
      {
        for (int i = 0; i < nofAdj; i++)
        {
          vertices[i + 2].Value = adj[i];
        }
      }

      QuadOperands adjusts = null;
      // A nonzero flag byte means a guide block follows. Either way the flag byte itself is
      // skipped.
      if (*ptr != 0)
      {
        ptr++;
        adjusts = new QuadOperands(ref ptr, vertices);
      }
      else
      {
        ptr++;
      }

      //以下Shapeの数値情報の読み込み
      int nOfCompShape = *ptr;
      ptr++;
      var shapes = new List<PathFigure>(nOfCompShape);
      for (int i = 0; i < nOfCompShape; i++)
      {
        shapes.Add(new PathFigure(ref ptr, vertices));
      }
      return new ShapePath(geometryType, shapes, adjusts);
    }

    /// <summary>
    /// Big-endian: the bytes 0x01, 0x02 give 258.
    /// </summary>
    internal static unsafe int ReadUInt16(byte* ptr) => *ptr << 8 | *(ptr + 1);

    internal static unsafe int ReadInt32(byte* ptr)
    {
      // Assembles four bytes big-endian into an unsigned value, then reinterprets it as a signed
      // int, so a first byte of 0x80 or higher yields a negative number.
      uint result = (uint)(*ptr << 8 | *(ptr + 1)) << 8 | *(ptr + 2);
      result = result << 8 | *(ptr + 3);
      return (int)result;
    }
  }
}
