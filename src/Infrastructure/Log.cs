/*
 * Formats timestamped lines, sends them to Trace, and after Initialize also appends them to a file
 * under local application data. Before Initialize the file path is null, so lines reach only
 * Trace. File appends are serialized by a lock, and I/O or access failures are dropped. Calls to
 * Debug, including evaluation of their arguments, are removed from builds without DEBUG.
 */
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace ModelInspector.Infrastructure;

/// <summary>
/// Thread-safe diagnostics log with a file sink in LocalApplicationData.
/// </summary>
public static class Log
{
    private static readonly object Gate = new();
    private static string? _logFile;

    public static void Initialize(string productVersion)
    {
        string directory = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "RaldaLiaSystems",
            "ModelInspector",
            "logs");

        // CreateDirectory also succeeds when the folder already exists.
        Directory.CreateDirectory(directory);
        // The date is taken once here, so a session that runs past midnight keeps writing to the
        // first day's file.
        _logFile = Path.Combine(directory, $"ModelInspector_{DateTime.Now:yyyyMMdd}.log");

        using Process process = Process.GetCurrentProcess();
        Info($"=== Syvonor - Model Inspector {productVersion} " +
             $"started (PID {process.Id}) ===");
    }

    public static void Info(string message) => Write("INFO ", message, null);

    public static void Warn(string message, Exception? ex = null) => Write("WARN ", message, ex);

    public static void Error(string message, Exception? ex = null) => Write("ERROR", message, ex);

    [Conditional("DEBUG")]
    public static void Debug(string message) => Write("DEBUG", message, null);

    private static void Write(string level, string message, Exception? ex)
    {
        // Levels are padded to five characters and the thread id is right-aligned to width 3, so
        // thread 7 prints as "[T  7]" and the columns line up. The full exception text follows on
        // a new line.
        string line = string.Format(CultureInfo.InvariantCulture,
            "{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] [T{2,3}] {3}{4}",
            DateTime.Now,
            level,
            Environment.CurrentManagedThreadId,
            message,
            ex != null ? Environment.NewLine + ex : string.Empty);

        Trace.WriteLine(line);

        if (_logFile == null) return;

        // Only the file append is locked. Trace output above happens outside the lock.
        lock (Gate)
        {
            try
            {
                File.AppendAllText(_logFile, line + Environment.NewLine);
            }
            catch (IOException)
            {
                // Logging must never break the add-in.
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }
}
