/*
 * Queries the services of a remote target with psservice, parses the text output into entries, and
 * shows them in a filterable list with start, stop and restart commands. LoadAsync stores the raw
 * text, parses it into _allServices, and ApplyFilter copies the matching entries into the bound
 * Services collection. Changing FilterText re-filters the list in memory without querying again.
 * Selecting a service recomputes which actions are enabled and notifies the commands. An action
 * asks ConfirmActionAsync if it is set, runs the psservice action, clears the selection and
 * reloads, and only then checks the action's output for failure words, because reloading resets
 * ErrorMessage.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace PCList.Plugin.PSTools.ViewModels;

/// <summary>Single service entry from psservice output.</summary>
public class ServiceEntry
{
    public string ServiceName { get; init; } = string.Empty;
    public string DisplayName { get; init; } = string.Empty;
    /// <summary>Second token of STATE (e.g. "RUNNING", "STOPPED", "STOP_PENDING").</summary>
    public string State { get; init; } = string.Empty;
    /// <summary>Second token of START_TYPE.</summary>
    public string StartType { get; init; } = string.Empty;
    /// <summary>Parenthesised line following STATE — e.g. "(STOPPABLE, NOT_PAUSABLE, ACCEPTS_SHUTDOWN)". Typically informational only.</summary>
    public string StateFlags { get; init; } = string.Empty;

    /// <summary>
    /// Both checks ignore case, and any other state such as STOP_PENDING makes both false, so no
    /// action is enabled for that service.
    /// </summary>
    public bool IsRunning => State.Equals("RUNNING", StringComparison.OrdinalIgnoreCase);
    public bool IsStopped => State.Equals("STOPPED", StringComparison.OrdinalIgnoreCase);
}

public partial class ServiceListViewModel : ObservableObject
{
    private readonly string _target;
    private readonly string _psToolsPath;
    /// <summary>
    /// Holds the full list from the last successful load, while Services holds only the filtered
    /// subset; each load replaces this list as a whole.
    /// </summary>
    private List<ServiceEntry> _allServices = new();

    public ObservableCollection<ServiceEntry> Services { get; } = new();

    private string _dialogTitle = "Services";
    public string DialogTitle { get => _dialogTitle; set => SetProperty(ref _dialogTitle, value); }

    private bool _isLoading;
    public bool IsLoading { get => _isLoading; set => SetProperty(ref _isLoading, value); }

    private string? _errorMessage;
    public string? ErrorMessage
    {
        get => _errorMessage;
        // HasErrorMessage is derived from this value, so it is notified only when the value
        // actually changes.
        set { if (SetProperty(ref _errorMessage, value)) OnPropertyChanged(nameof(HasErrorMessage)); }
    }
    /// <summary>
    /// Only null hides the message; an empty string still counts as an error.
    /// </summary>
    public bool HasErrorMessage => ErrorMessage is not null;

    // Filter
    private string _filterText = string.Empty;
    public string FilterText
    {
        get => _filterText;
        set { if (SetProperty(ref _filterText, value)) ApplyFilter(); }
    }

    // Selection
    private ServiceEntry? _selectedService;
    public ServiceEntry? SelectedService
    {
        get => _selectedService;
        set
        {
            if (SetProperty(ref _selectedService, value))
            {
                OnPropertyChanged(nameof(IsStartEnabled));
                OnPropertyChanged(nameof(IsStopEnabled));
                OnPropertyChanged(nameof(IsRestartEnabled));
                // The CanExecute methods read the same Is*Enabled values, so without these
                // notifications the buttons would keep a stale enabled state after the selection
                // changes.
                StartCommand.NotifyCanExecuteChanged();
                StopCommand.NotifyCanExecuteChanged();
                RestartCommand.NotifyCanExecuteChanged();
            }
        }
    }

    public bool IsStartEnabled => SelectedService?.IsStopped ?? false;
    public bool IsStopEnabled => SelectedService?.IsRunning ?? false;
    /// <summary>
    /// Restart uses the same rule as Stop: it is enabled only for a running service.
    /// </summary>
    public bool IsRestartEnabled => SelectedService?.IsRunning ?? false;

    // Raw output
    private string _rawOutput = string.Empty;
    public string RawOutput
    {
        get => _rawOutput;
        set { if (SetProperty(ref _rawOutput, value)) OnPropertyChanged(nameof(HasRawOutput)); }
    }
    public bool HasRawOutput => !string.IsNullOrEmpty(RawOutput);

    /// <summary>
    /// Set by the WinUI layer; invoked with the selected service and action label (e.g. "Start"/"Stop"/"Restart").
    /// Return true to confirm, false to skip executing the action.
    /// </summary>
    public Func<ServiceEntry, string, Task<bool>>? ConfirmActionAsync { get; set; }

    public ServiceListViewModel(string target, string deviceName, string psToolsPath)
    {
        _target = target;
        _psToolsPath = psToolsPath;
        DialogTitle = $"Services on {deviceName}";
    }

    private void ApplyFilter()
    {
        // Clears and refills the existing collection, so bound views keep the same instance. A
        // blank or whitespace filter shows everything; for example, "upd" matches wuauserv through
        // its display name "Windows Update".
        Services.Clear();
        var filtered = string.IsNullOrWhiteSpace(FilterText)
            ? _allServices
            : _allServices.Where(s =>
                s.ServiceName.Contains(FilterText, StringComparison.OrdinalIgnoreCase)
                || s.DisplayName.Contains(FilterText, StringComparison.OrdinalIgnoreCase));

        foreach (var s in filtered)
            Services.Add(s);
    }

    [RelayCommand]
    private async Task LoadAsync(CancellationToken ct)
    {
        IsLoading = true;
        // Stale error and output are cleared before querying. RunServiceActionAsync depends on
        // this, which is why it sets its own error only after this method returns.
        ErrorMessage = null;
        RawOutput = string.Empty;
        try
        {
            var output = await PSToolsWrapper.RunPsServiceQuery(_target, _psToolsPath, ct);
            RawOutput = output;
            _allServices = ParsePsServiceOutput(output);

            // The message appears only when the output is non-blank but nothing parses; blank
            // output just yields an empty list.
            if (_allServices.Count == 0 && !string.IsNullOrWhiteSpace(output))
                ErrorMessage = "psservice returned output but no services could be parsed. Check Raw Output for details.";

            ApplyFilter();
        }
        catch (Exception ex)
        {
            // If the query throws, _allServices is never reassigned, so the list from the previous
            // load stays in place.
            ErrorMessage = ex.Message;
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Common flow for start/stop/restart: confirm via the view, run the psservice action, then clear selection and reload.
    /// </summary>
    private async Task RunServiceActionAsync(string actionLabel, CancellationToken ct)
    {
        if (SelectedService is null) return;
        // Confirmation is optional: with no delegate the action runs at once, and a false answer
        // aborts without any message.
        if (ConfirmActionAsync is not null && !await ConfirmActionAsync(SelectedService, actionLabel)) return;

        // The entry is captured here because SelectedService is set to null below.
        var service = SelectedService;
        try
        {
            string output = actionLabel switch
            {
                "Start" => await PSToolsWrapper.RunPsServiceStart(_target, _psToolsPath, service.ServiceName, ct),
                "Stop" => await PSToolsWrapper.RunPsServiceStop(_target, _psToolsPath, service.ServiceName, ct),
                "Restart" => await PSToolsWrapper.RunPsServiceRestart(_target, _psToolsPath, service.ServiceName, ct),
                _ => string.Empty,
            };
            RawOutput = output;
            // Clearing the selection disables all three commands until the user picks an entry
            // from the reloaded list.
            SelectedService = null;
            // The reload overwrites RawOutput with the query result, so the action's own text
            // survives only in the local variable used below.
            await LoadAsync(ct);
            // This check runs after the reload because LoadAsync sets ErrorMessage to null at its
            // start.
            if (LooksLikeFailure(output))
                ErrorMessage = $"{actionLabel} failed: {output.Trim()}";
        }
        catch (Exception ex)
        {
            ErrorMessage = $"{actionLabel} failed: {ex.Message}";
        }
    }

    /// <summary>
    /// The failure check is a case-insensitive text match that also counts blank output as a
    /// failure; "verweigert" is the German word for "denied".
    /// </summary>
    private static bool LooksLikeFailure(string output)
        => string.IsNullOrWhiteSpace(output)
           || output.Contains("error", StringComparison.OrdinalIgnoreCase)
           || output.Contains("denied", StringComparison.OrdinalIgnoreCase)
           || output.Contains("verweigert", StringComparison.OrdinalIgnoreCase)
           || output.Contains("failed", StringComparison.OrdinalIgnoreCase)
           || output.Contains("unable to", StringComparison.OrdinalIgnoreCase);

    [RelayCommand(CanExecute = nameof(CanStart))]
    private Task StartAsync(CancellationToken ct)
        => RunServiceActionAsync("Start", ct);

    private bool CanStart() => IsStartEnabled;

    [RelayCommand(CanExecute = nameof(CanStop))]
    private Task StopAsync(CancellationToken ct)
        => RunServiceActionAsync("Stop", ct);

    private bool CanStop() => IsStopEnabled;

    [RelayCommand(CanExecute = nameof(CanRestart))]
    private Task RestartAsync(CancellationToken ct)
        => RunServiceActionAsync("Restart", ct);

    private bool CanRestart() => IsRestartEnabled;

    /// <summary>
    /// psservice output blocks:
    ///
    ///   SERVICE_NAME: wuauserv
    ///   DISPLAY_NAME: Windows Update
    ///   STATE: 1  STOPPED
    ///          (NOT_STOPPABLE, NOT_PAUSABLE, IGNORES_SHUTDOWN)
    ///   START_TYPE: 3  DEMAND_START
    ///
    /// Blocks are separated by blank lines; a SERVICE_NAME: line also begins a new block
    /// when it is not preceded by a blank line.
    /// </summary>
    private static List<ServiceEntry> ParsePsServiceOutput(string output)
    {
        var results = new List<ServiceEntry>();
        if (string.IsNullOrWhiteSpace(output)) return results;

        // Splitting on '\n' and then trimming '\r' from each line handles both LF and CRLF output.
        var lines = output.Split('\n');
        var block = new List<string>();

        // Flush parses the lines gathered so far, keeps the entry only if it has a service name,
        // and empties the buffer. It runs on each blank line, before each new SERVICE_NAME line,
        // and once at the end.
        void Flush()
        {
            if (block.Count == 0) return;
            var entry = ParseBlock(block);
            if (entry is not null) results.Add(entry);
            block.Clear();
        }

        foreach (var raw in lines)
        {
            var line = raw.TrimEnd('\r');
            if (string.IsNullOrWhiteSpace(line))
            {
                Flush();
                continue;
            }
            // A SERVICE_NAME: line starts a new block even without a blank line before it.
            if (line.TrimStart().StartsWith("SERVICE_NAME:", StringComparison.OrdinalIgnoreCase)
                && block.Count > 0)
            {
                Flush();
            }
            block.Add(line);
        }
        // This final flush picks up the last block when the output does not end with a blank line.
        Flush();

        return results;
    }

    private static ServiceEntry? ParseBlock(List<string> lines)
    {
        string serviceName = "";
        string displayName = "";
        string state = "";
        string startType = "";
        string stateFlags = "";
        // inState records that the previous line was STATE, so only a parenthesised line directly
        // after it is taken as the flags; any other line resets it.
        bool inState = false;

        foreach (var raw in lines)
        {
            var line = raw.Trim();
            if (line.StartsWith("SERVICE_NAME:", StringComparison.OrdinalIgnoreCase))
            {
                serviceName = AfterColon(line);
                inState = false;
            }
            else if (line.StartsWith("DISPLAY_NAME:", StringComparison.OrdinalIgnoreCase))
            {
                displayName = AfterColon(line);
                inState = false;
            }
            else if (line.StartsWith("STATE", StringComparison.OrdinalIgnoreCase) && line.Contains(':'))
            {
                // For example, "STATE: 4  RUNNING" gives "4  RUNNING" after the colon and then
                // "RUNNING" as the second token.
                state = SecondToken(AfterColon(line));
                inState = true;
            }
            else if (inState && line.StartsWith('('))
            {
                stateFlags = line;
                inState = false;
            }
            else if (line.StartsWith("START_TYPE", StringComparison.OrdinalIgnoreCase) && line.Contains(':'))
            {
                startType = SecondToken(AfterColon(line));
                inState = false;
            }
            else
            {
                inState = false;
            }
        }

        // Blocks without a service name, such as header or stray text, are dropped here.
        if (string.IsNullOrWhiteSpace(serviceName)) return null;
        return new ServiceEntry
        {
            ServiceName = serviceName,
            DisplayName = displayName,
            State = state,
            StartType = startType,
            StateFlags = stateFlags,
        };
    }

    private static string AfterColon(string s)
    {
        var i = s.IndexOf(':');
        // Only the first colon splits the line, so later colons stay in the value; a line with no
        // colon is returned whole after trimming.
        return i >= 0 ? s[(i + 1)..].Trim() : s.Trim();
    }

    /// <summary>Second whitespace-separated token, e.g. "1  STOPPED" → "STOPPED".</summary>
    private static string SecondToken(string s)
    {
        var parts = s.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        // A single token is returned as is, and an empty or all-whitespace input yields an empty
        // string.
        return parts.Length >= 2 ? parts[1] : parts.Length == 1 ? parts[0] : string.Empty;
    }
}
