/*
 * Runs the psinfo tool against a target through PSToolsWrapper and exposes the result for a dialog
 * as raw text, parsed key/value entries, a loading flag and an error message. The load command
 * resets all of this state, awaits the tool, then fills RawOutput and Entries from the same
 * output. The partial change hooks raise notifications for the computed Has* flags so bindings
 * refresh.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace PCList.Plugin.PSTools.ViewModels;

public partial class PsInfoViewModel : ObservableObject
{
    private readonly string _target;
    private readonly string _psToolsPath;

    public string DialogTitle { get; }

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private string? _errorMessage;

    /// <summary>
    /// HasErrorMessage is computed, so bindings would not see it change without this extra
    /// notification.
    /// </summary>
    partial void OnErrorMessageChanged(string? value) => OnPropertyChanged(nameof(HasErrorMessage));

    [ObservableProperty]
    private string _rawOutput = string.Empty;

    partial void OnRawOutputChanged(string value) => OnPropertyChanged(nameof(HasRawOutput));

    public ObservableCollection<PsInfoEntry> Entries { get; } = [];

    // ── Computed visibility ───────────────────────────────────────────────────

    public bool HasErrorMessage => ErrorMessage is not null;
    public bool HasRawOutput    => !string.IsNullOrEmpty(RawOutput);

    // ── Construction ──────────────────────────────────────────────────────────

    public PsInfoViewModel(string target, string deviceName, string psToolsPath)
    {
        _target       = target;
        _psToolsPath  = psToolsPath;
        DialogTitle   = $"System Info — {deviceName}";
    }

    // ── Commands ──────────────────────────────────────────────────────────────

    [RelayCommand]
    private async Task LoadAsync(CancellationToken ct)
    {
        // Resetting before the await stops a reload from showing the previous run's entries or
        // error while it waits.
        IsLoading    = true;
        ErrorMessage = null;
        RawOutput    = string.Empty;
        Entries.Clear();

        try
        {
            var output = await PSToolsWrapper.RunPsInfo(_target, _psToolsPath, ct);
            RawOutput  = output;
            foreach (var entry in ParseOutput(output))
                Entries.Add(entry);

            // Empty output leaves ErrorMessage null, while non-empty output with no "Key: Value"
            // lines gets this message.
            if (Entries.Count == 0 && !string.IsNullOrWhiteSpace(output))
                ErrorMessage = "psinfo returned output but no entries could be parsed. Check Raw Output for details.";
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
        finally
        {
            // This runs after success, failure and cancellation alike; a cancellation exception is
            // caught above and its message becomes ErrorMessage.
            IsLoading = false;
        }
    }

    /// <summary>
    /// Parses PsInfo output into key-value entries.
    /// The "System information for" header line is skipped; "Key: Value" lines are captured.
    /// </summary>
    private static List<PsInfoEntry> ParseOutput(string output)
    {
        var entries = new List<PsInfoEntry>();
        if (string.IsNullOrWhiteSpace(output)) return entries;

        // TrimEntries also strips the '\r' left by splitting CRLF output on '\n'.
        foreach (var rawLine in output.Split('\n', StringSplitOptions.TrimEntries))
        {
            if (string.IsNullOrWhiteSpace(rawLine)) continue;
            if (rawLine.StartsWith("System information for", StringComparison.OrdinalIgnoreCase)) continue;   // header line

            var colonIdx = rawLine.IndexOf(':');
            // Skips lines with no colon or a leading colon; splitting at the first colon turns "a:
            // b:c" into key "a" and value "b:c".
            if (colonIdx <= 0) continue;

            var key   = rawLine[..colonIdx].Trim();
            var value = rawLine[(colonIdx + 1)..].Trim();
            // A key of only spaces before the colon trims to empty and is dropped here.
            if (string.IsNullOrEmpty(key)) continue;

            entries.Add(new PsInfoEntry { Key = key, Value = value });
        }

        return entries;
    }
}
