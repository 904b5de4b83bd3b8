/*
 * Runs psping against one device and splits what it prints into reply lines and key/value
 * statistics for the window. RunAsync clears the previous run, awaits PSToolsWrapper.RunPsPing
 * with the current Count and Port, keeps the raw text and fills both collections from ParseOutput.
 * Any failure, including cancellation, ends up in ErrorMessage instead of propagating.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace PCList.Plugin.PSTools.ViewModels;

public partial class PsPingViewModel : ObservableObject
{
    private readonly string _target;
    private readonly string _psToolsPath;

    public ObservableCollection<PsPingReplyEntry> Replies { get; } = new();
    public ObservableCollection<PsPingStatEntry> Stats { get; } = new();

    public string DialogTitle { get; }
    public string Target => _target;

    private string _port = string.Empty;
    /// <summary>TCP port to ping in `-t` mode (e.g. "5353"). Empty → ICMP-style latency mode.</summary>
    public string Port
    {
        get => _port;
        // Empty or whitespace-only means psping gets the bare target; otherwise it gets
        // "target:port" with the port trimmed.
        set => SetProperty(ref _port, value);
    }

    private int _count = 4;
    /// <summary>
    /// Number of pings (ICMP mode) or handshakes (TCP-port mode). Clamped to a minimum of 1.
    /// </summary>
    public int Count
    {
        get => _count;
        // Zero or negative input is stored as 1, so -3 becomes 1.
        set => SetProperty(ref _count, value <= 0 ? 1 : value);
    }

    private bool _isLoading;
    public bool IsLoading { get => _isLoading; set => SetProperty(ref _isLoading, value); }

    private string? _errorMessage;
    public string? ErrorMessage
    {
        get => _errorMessage;
        // HasErrorMessage is raised only when the stored value actually changed.
        set { if (SetProperty(ref _errorMessage, value)) OnPropertyChanged(nameof(HasErrorMessage)); }
    }
    public bool HasErrorMessage => ErrorMessage is not null;

    private string _rawOutput = string.Empty;
    public string RawOutput
    {
        get => _rawOutput;
        set { if (SetProperty(ref _rawOutput, value)) OnPropertyChanged(nameof(HasRawOutput)); }
    }
    public bool HasRawOutput => !string.IsNullOrEmpty(RawOutput);
    /// <summary>
    /// Stats does not notify this derived property, so RunAsync raises HasStats itself after
    /// clearing and after filling.
    /// </summary>
    public bool HasStats => Stats.Count > 0;

    public PsPingViewModel(string target, string deviceName, string psToolsPath)
    {
        _target = target;
        _psToolsPath = psToolsPath;
        DialogTitle = $"PsPing — {deviceName}";
    }

    [RelayCommand]
    private async Task RunAsync(CancellationToken ct)
    {
        IsLoading = true;
        ErrorMessage = null;
        RawOutput = string.Empty;
        Replies.Clear();
        Stats.Clear();
        // Raised right after clearing, so a bound stats panel reflects the empty collection while
        // the new run is in progress.
        OnPropertyChanged(nameof(HasStats));

        try
        {
            // Count and Port are read at call time, so each run uses whatever the window holds
            // then.
            var output = await PSToolsWrapper.RunPsPing(_target, _psToolsPath, Count, Port, ct);
            RawOutput = output;

            var (replies, stats) = ParseOutput(output);
            foreach (var reply in replies) Replies.Add(reply);
            foreach (var stat in stats) Stats.Add(stat);
            OnPropertyChanged(nameof(HasStats));

            // Non-empty output with nothing parsed gets a message; empty output just leaves the
            // lists empty.
            if (Replies.Count == 0 && Stats.Count == 0 && !string.IsNullOrWhiteSpace(output))
                ErrorMessage = "psping returned output but no results could be parsed. Check Raw Output for details.";
        }
        catch (Exception ex)
        {
            // Cancellation of the command's token arrives here as an exception, so its message
            // shows like any other failure.
            ErrorMessage = ex.Message;
        }
        finally
        {
            IsLoading = false;
        }
    }

    private static (List<PsPingReplyEntry> Replies, List<PsPingStatEntry> Stats) ParseOutput(string output)
    {
        var replies = new List<PsPingReplyEntry>();
        var stats = new List<PsPingStatEntry>();

        if (string.IsNullOrWhiteSpace(output))
            return (replies, stats);

        foreach (var rawLine in output.Split('\n'))
        {
            var line = rawLine.TrimEnd('\r').Trim();
            if (string.IsNullOrWhiteSpace(line)) continue;

            // Checks run in order: reply lines first, then timeouts, then statistics; any other
            // line is dropped.
            if (line.StartsWith("Reply from", StringComparison.OrdinalIgnoreCase)
                || line.StartsWith("Connecting to", StringComparison.OrdinalIgnoreCase))
            {
                replies.Add(new PsPingReplyEntry { Text = line });
            }
            else if (line.Contains("timed out", StringComparison.OrdinalIgnoreCase)
                     || line.Contains("timeout", StringComparison.OrdinalIgnoreCase)
                     && (line.StartsWith("Request", StringComparison.OrdinalIgnoreCase)
                         || line.StartsWith("TCP", StringComparison.OrdinalIgnoreCase)))
            {
                // Because && binds tighter than ||, "timed out" anywhere marks a timeout, while
                // "timeout" counts only on lines starting with "Request" or "TCP".
                replies.Add(new PsPingReplyEntry { Text = line, IsTimeout = true });
            }
            else if (line.Contains('=') && line.Contains(','))
            {
                // Stats line: "Received = 4, Lost = 0 (0% loss),..."
                foreach (var part in line.Split(','))
                {
                    var trimmed = part.Trim().TrimEnd(',');
                    // Each comma-separated part is split at its first '='; "Lost = 0 (0% loss)"
                    // gives key "Lost" and value "0 (0% loss)".
                    var eq = trimmed.IndexOf('=');
                    if (eq <= 0) continue;
                    var key = trimmed[..eq].Trim();
                    var value = trimmed[(eq + 1)..].Trim();
                    // A part such as "Sent =" has an empty value and is skipped.
                    if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(value)) continue;
                    stats.Add(new PsPingStatEntry { Key = key, Value = value });
                }
            }
        }

        return (replies, stats);
    }
}
