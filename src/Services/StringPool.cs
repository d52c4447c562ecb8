using System.Collections.Generic;

namespace ModelInspector.Services;

/// <summary>
/// Collapses repeated strings during a scan. A large model has a handful of family/type/level/
/// category/workset names but tens of thousands of elements; interning turns each into one shared
/// instance for the lifetime of the scan.
///
/// Used only by the scanner, on one thread, for the duration of one scan — never concurrently.
/// </summary>
public static class StringPool
{
    /// <summary>
    /// Per-thread, so a scan on one thread never sees another thread's pool.
    /// </summary>
    [ThreadStatic]
    private static Dictionary<string, string>? _pool;

    public static string Intern(string? value)
    {
        // Null and empty both map to the single empty string and are never stored.
        if (string.IsNullOrEmpty(value)) return string.Empty;
        _pool ??= new Dictionary<string, string>(StringComparer.Ordinal);
        if (_pool.TryGetValue(value, out var existing)) return existing;
        // The first instance seen becomes the shared one returned for every later equal string.
        _pool[value] = value;
        return value;
    }

    /// <summary>Drops the pool between scans so it cannot grow without bound across a session.</summary>
    public static void Reset() => _pool = null;
}
