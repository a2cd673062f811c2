/*
 * Gives each thread its own Random, created on first use, because the field is per-thread. Each
 * seed XORs an atomically incremented shared counter with the four 32-bit words of a fresh Guid.
 * This way threads creating generators at the same moment still get different seeds.
 */
using System;
using System.Threading;

namespace GrapeCity.Documents.Excel
{
  internal static class RandomSource
  {
    [ThreadStatic]
    private static Random random;
    private static int seedCounter = BitConverter.ToInt32(Guid.NewGuid().ToByteArray(), 9);

    public static Random GetRandom()
    {
      if (RandomSource.random == null)
        RandomSource.random = new Random(RandomSource.CreateSeed());
      return RandomSource.random;
    }

    private static int CreateSeed()
    {
      Guid guid = Guid.NewGuid();
      byte[] byteArray = guid.ToByteArray();
      int seed = Interlocked.Increment(ref RandomSource.seedCounter);
      for (int index = 0; index < byteArray.Length; index += 4)
      {
        int part = BitConverter.ToInt32(byteArray, index);
        seed ^= part;
      }
      return seed;
    }
  }
}
