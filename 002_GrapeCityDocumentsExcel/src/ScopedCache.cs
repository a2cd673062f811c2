/*
 * Keeps an object cache and a set of integer keys that fill only while tracking is on and at least
 * one scope is open. BeginScope returns a guard that raises the depth, and disposing it lowers the
 * depth again. When the depth returns to zero, or tracking is switched off, both collections are
 * cleared. Outside an active scope, lookups return null or false and store nothing.
 */
using System.Collections.Generic;

#nullable disable
namespace GrapeCity.Documents.Excel
{
  internal class ScopedCache : IRecalcScope
  {
    private Dictionary<object, object> cache = new Dictionary<object, object>();
    private HashSet<int> lockedKeys = new HashSet<int>();
    private bool isTracking = true;
    private int depth;

    public bool IsTracking
    {
      get => isTracking;
      set
      {
        if (isTracking == value)
          return;
        isTracking = value;
        // Only the change from on to off clears; switching back on keeps the collections empty.
        if (isTracking)
          return;
        Begin();
      }
    }

    private bool IsActive => isTracking && depth > 0;

    public void Begin()
    {
      cache.Clear();
      lockedKeys.Clear();
    }

    public void Enter() => ++depth;

    public void Leave()
    {
      // Depth never drops below zero, so an extra Leave just clears again.
      if (depth > 0)
        --depth;
      if (depth != 0)
        return;
      Begin();
    }

    public bool IsLocked(int key)
    {
      if (!IsActive)
        return false;
      lockedKeys.Add(key);
      return true;
    }

    public bool IsHidden(int key) => lockedKeys.Contains(key);

    public bool AreEqual(object key, object value)
    {
      if (!IsActive)
        return false;
      // Dictionary.Add throws ArgumentException if this key is already cached in the current
      // scope.
      cache.Add(key, value);
      return true;
    }

    public T GetOrAdd<T>(object key) where T : class => GetOrAdd<T>(key, null);

    public T GetOrAdd<T>(object key, System.Func<T> factory) where T : class
    {
      if (!IsActive)
        return default (T);
      if (cache.TryGetValue(key, out var obj1))
        return obj1 as T;
      if (factory != null)
      {
        object obj2 = factory();
        // A null result is not stored, so the factory runs again on the next call.
        if (obj2 != null)
        {
          cache[key] = obj2;
          return obj2 as T;
        }
      }
      return default (T);
    }

    public System.IDisposable BeginScope() => new ScopedCache.ScopeGuard(this);

    private sealed class ScopeGuard : System.IDisposable
    {
      private readonly ScopedCache owner;
      private bool disposed;

      public ScopeGuard(ScopedCache scope)
      {
        owner = scope;
        owner.Enter();
      }

      public void Dispose()
      {
        Dispose(true);
        System.GC.SuppressFinalize(this);
      }

      private void Dispose(bool disposing)
      {
        // Without this flag, a repeated Dispose would call Leave again and lower another scope's
        // depth.
        if (disposed)
          return;
        owner.Leave();
        disposed = true;
      }

      ~ScopeGuard() => Dispose(false);
    }
  }
}
