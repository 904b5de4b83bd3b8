using System.Diagnostics;

namespace drarenix.Tools;

/// <summary>
/// The app's log: one text file in the folder the host points <see cref="LogFolder"/> at (by
/// convention <c>&lt;settings folder&gt;\logs</c>, which the About dialog's storage section expects).
/// Errors are also raised through <see cref="ErrorLogged"/> so the host can show them.
/// Logging never throws: a file that can't be written only loses the line.
/// </summary>
public static class Logger {
    private static readonly object Sync = new();

    /// <summary>
    /// Folder of the log file; while it is null, lines go to the debug output only.
    /// </summary>
    public static string? LogFolder { get; set; }

    public static string? LogFilePath =>
        string.IsNullOrWhiteSpace(LogFolder) ? null : Path.Combine(LogFolder, "log.txt");

    /// <summary>
    /// Lines below this level are not written; None writes nothing. Errors still reach ErrorLogged.
    /// </summary>
    public static LogLevel MinimumLevel { get; set; } = LogLevel.Normal;

    /// <summary>
    /// Raised with a short message for every error (LogLevel.Error and Logexception), on the
    /// thread that logged it.
    /// </summary>
    public static event Action<string>? ErrorLogged;

    public static void Log(string message, LogLevel level = LogLevel.Normal) {
        Write(message, level);
        if (level == LogLevel.Error)
            ErrorLogged?.Invoke(message);
    }

    public static void Logexception(Exception ex, string info) {
        var prefix = string.IsNullOrEmpty(info) ? "" : info + ": ";
        Write(prefix + ex, LogLevel.Error);
        ErrorLogged?.Invoke(prefix + ex.Message);
    }

    public static void Logexception(string info, Exception ex) => Logexception(ex, info);

    /// <summary>The log's text, read while lines may still be appended to it; null without a log file.</summary>
    public static string? ReadLogFile() {
        var path = LogFilePath;
        if (path == null || !File.Exists(path))
            return null;
        using var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
        return reader.ReadToEnd();
    }

    private static void Write(string message, LogLevel level) {
        if (level < MinimumLevel || level == LogLevel.None)
            return;
        var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}";
        Debug.WriteLine(line);
        var path = LogFilePath;
        if (path == null)
            return;
        try {
            lock (Sync) {
                Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                File.AppendAllText(path, line + Environment.NewLine);
            }
        } catch (Exception ex) {
            Debug.WriteLine("Logger: could not write " + path + ": " + ex.Message);
        }
    }
}
