/*
 * Checks the static Logger in a folder of its own for each test. xUnit creates a new instance per
 * test, so the constructor sets LogFolder to a new temp path. Dispose restores LogFolder and
 * MinimumLevel and deletes the parent folder.
 */
using drarenix.Tools;
using Xunit;

namespace PCList.Tests.Tools;

public sealed class LoggerTests : IDisposable
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "logger-" + Guid.NewGuid().ToString("N"), "logs");

    public LoggerTests() => Logger.LogFolder = _folder;

    public void Dispose()
    {
        Logger.LogFolder = null;
        Logger.MinimumLevel = LogLevel.Normal;
        Directory.Delete(Path.GetDirectoryName(_folder)!, true);
    }

    [Fact]
    public void An_error_reaches_the_log_file_and_ErrorLogged()
    {
        var raised = new List<string>();
        // Kept in a variable so the same delegate instance can be unsubscribed.
        Action<string> handler = raised.Add;
        Logger.ErrorLogged += handler;
        try
        {
            Logger.Logexception("Cannot store Setting X", new InvalidOperationException("disk full"));
        }
        finally
        {
            Logger.ErrorLogged -= handler;
        }

        // The event gets only the exception message, while the file line also names the exception
        // type.
        Assert.Equal(["Cannot store Setting X: disk full"], raised);
        Assert.Equal(Path.Combine(_folder, "log.txt"), Logger.LogFilePath);
        var log = File.ReadAllText(Logger.LogFilePath!);
        Assert.Contains("[Error] Cannot store Setting X: System.InvalidOperationException: disk full", log);
    }

    [Fact]
    public void Lines_below_the_minimum_level_are_left_out_but_errors_are_still_raised()
    {
        // With LogLevel.None nothing reaches the file, but the error still raises ErrorLogged.
        Logger.MinimumLevel = LogLevel.None;
        var raised = 0;
        Action<string> handler = _ => raised++;
        Logger.ErrorLogged += handler;
        Logger.Log("kept out", LogLevel.Warn);
        Logger.Log("raised only", LogLevel.Error);
        Logger.ErrorLogged -= handler;
        Logger.MinimumLevel = LogLevel.Warning;
        Logger.Log("debug line", LogLevel.DEBUG);
        Logger.Log("warning line", LogLevel.Warn);

        Assert.Equal(1, raised);
        // Each line is cut after its first "] ", so only the message is compared. Only the Warn
        // line may remain in the file.
        Assert.Equal(["warning line"], File.ReadAllLines(Logger.LogFilePath!).Select(l => l[(l.IndexOf("] ") + 2)..]));
    }
}
