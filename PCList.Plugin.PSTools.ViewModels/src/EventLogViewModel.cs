/*
 * Loads event log entries for a target by running psloglist through PSToolsWrapper, parses its CSV
 * text into EventLogEntry objects and shows a filtered subset in the bound Entries collection.
 * LoadAsync stores the raw output, parses it into _allEntries and then calls ApplyFilter. Each
 * change to the filter text or to one of the three type toggles rebuilds Entries from _allEntries,
 * so filtering never runs the tool again. IsLoading is cleared after every load, whether it
 * succeeds or fails.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace PCList.Plugin.PSTools.ViewModels
{
    /// <summary>
    /// Runs <c>psloglist</c> against the target
    /// and populates a filterable collection of event log entries.
    /// </summary>
    public partial class EventLogViewModel : ObservableObject
    {
        // ---- Constructor params ----
        private readonly string _target;
        private readonly string _psToolsPath;

        // ---- State ----
        private List<EventLogEntry> _allEntries = new();

        [ObservableProperty] private string _dialogTitle = "Event Log";
        [ObservableProperty] private bool   _isLoading;
        [ObservableProperty, NotifyPropertyChangedFor(nameof(HasErrorMessage))] private string? _errorMessage;
        [ObservableProperty] private string _selectedLog = "System";
        [ObservableProperty] private string _filterText = string.Empty;
        [ObservableProperty] private bool   _showErrors = true;
        [ObservableProperty] private bool   _showWarnings = true;
        [ObservableProperty] private bool   _showInfo = true;
        [ObservableProperty, NotifyPropertyChangedFor(nameof(HasRawOutput))] private string _rawOutput = string.Empty;

        /// <summary>Available log names for the dropdown.</summary>
        public static readonly string[] KnownLogs = { "System", "Application", "Security" };

        /// <summary>Filtered collection shown in the ListView.</summary>
        public ObservableCollection<EventLogEntry> Entries { get; } = new();

        /// <summary>
        /// An empty string still counts as a message here; only null hides the error.
        /// </summary>
        public bool HasErrorMessage => ErrorMessage is not null;
        public bool HasRawOutput    => !string.IsNullOrEmpty(RawOutput);

        // ---- Constructor ----

        public EventLogViewModel(string target, string deviceName, string psToolsPath)
        {
            _target      = target;
            _psToolsPath = psToolsPath;
            // deviceName is used only in the title; the command runs against _target.
            DialogTitle  = $"Event Log on {deviceName}";
        }

        // ---- Filtering helpers ----

        partial void OnFilterTextChanged(string value)  => ApplyFilter();
        partial void OnShowErrorsChanged(bool value)    => ApplyFilter();
        partial void OnShowWarningsChanged(bool value)  => ApplyFilter();
        partial void OnShowInfoChanged(bool value)      => ApplyFilter();

        private void ApplyFilter()
        {
            // Entries is cleared and refilled rather than diffed, so any selection in the list is
            // lost on each filter change.
            Entries.Clear();
            var query = _allEntries.AsEnumerable();

            // Blank or whitespace-only text turns the text filter off rather than matching
            // nothing.
            if (!string.IsNullOrWhiteSpace(FilterText))
                query = query.Where(e =>
                    e.Source.Contains(FilterText, StringComparison.OrdinalIgnoreCase) ||
                    e.Description.Contains(FilterText, StringComparison.OrdinalIgnoreCase) ||
                    e.EventId.Contains(FilterText, StringComparison.OrdinalIgnoreCase));

            // Kept entries are those of an enabled kind or of no known kind; for example, with
            // only ShowErrors off, an error entry is dropped but an entry whose Type fits none of
            // the three flags stays.
            query = query.Where(e =>
                (ShowErrors   && e.IsError)   ||
                (ShowWarnings && e.IsWarning)  ||
                (ShowInfo     && e.IsInfo)     ||
                // entries that match none of the known types are always kept
                (!e.IsError && !e.IsWarning && !e.IsInfo));

            foreach (var entry in query)
                Entries.Add(entry);
        }

        // ---- Data loading ----

        [RelayCommand]
        private async Task LoadAsync(CancellationToken ct)
        {
            IsLoading    = true;
            ErrorMessage = null;
            RawOutput    = string.Empty;

            try
            {
                // Fields are assigned only after the await succeeds, so a failed or cancelled run
                // leaves the previous entries and list in place.
                var csv = await PSToolsWrapper.RunPsLogList(_target, _psToolsPath, SelectedLog, 500, ct);
                RawOutput   = csv;
                _allEntries = ParsePsLogListOutput(csv);

                // Non-blank output that yields no data rows is reported, and RawOutput is kept so
                // it can be inspected; blank output just gives an empty list.
                if (_allEntries.Count == 0 && !string.IsNullOrWhiteSpace(csv))
                    ErrorMessage = "psloglist returned output but no events could be parsed. Check Raw Output for details.";

                ApplyFilter();
            }
            catch (Exception ex)
            {
                // Every exception, including cancellation through ct, is shown as its message
                // instead of propagating.
                ErrorMessage = ex.Message;
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Parses psloglist.exe CSV output. Expected columns:
        /// <c>#,Idx,Source,Type,Category,Time,Event,User,Description</c>
        /// </summary>
        private static List<EventLogEntry> ParsePsLogListOutput(string output)
        {
            var result = new List<EventLogEntry>();
            if (string.IsNullOrWhiteSpace(output)) return result;

            // Splitting on '\n' and then trimming '\r' handles both LF and CRLF output.
            foreach (var rawLine in output.Split('\n'))
            {
                var line = rawLine.TrimEnd('\r').Trim();
                if (string.IsNullOrWhiteSpace(line)) continue;

                // Skip header line
                var cols = SplitCsv(line);
                // EventId is read from index 6, so rows with fewer than seven fields are dropped.
                if (cols.Count < 7) continue;
                // A first field that is not an integer marks a header or banner line, such as one
                // starting with "#".
                if (!int.TryParse(cols[0], out _)) continue; // not a data row

                // Only the Source, Type, Time and Event columns are used; Category, User and Idx
                // are ignored, and Description is empty unless a ninth field exists.
                result.Add(new EventLogEntry
                {
                    Time        = cols[5].Trim(),
                    Type        = cols[3].Trim(),
                    Source      = cols[2].Trim(),
                    EventId     = cols[6].Trim(),
                    Description = cols.Count >= 9 ? cols[8].Trim('"', ' ') : string.Empty,
                });
            }

            return result;
        }

        /// <summary>
        /// A quoted field ends only at a quote followed by a comma or the line end, so commas
        /// inside it are kept; doubled quotes are not unescaped.
        /// </summary>
        private static List<string> SplitCsv(string line)
        {
            var result   = new List<string>();
            int pos      = 0;
            while (pos <= line.Length)
            {
                // A trailing comma gives an empty last field: "a,b," yields a, b and "", while
                // "a,b" yields only a and b.
                if (pos == line.Length) { result.Add(string.Empty); break; }

                if (line[pos] == '"')
                {
                    int start = pos + 1;
                    pos       = start;
                    while (pos < line.Length && !(line[pos] == '"' && (pos + 1 >= line.Length || line[pos + 1] == ',')))
                        pos++;
                    result.Add(line[start..pos]);
                    // Steps over the closing quote and the comma after it; for "\"x,y\",z" this
                    // gives x,y and then z.
                    pos += 2;
                }
                else
                {
                    int start = pos;
                    while (pos < line.Length && line[pos] != ',')
                        pos++;
                    result.Add(line[start..pos]);
                    // Steps over the comma; at the end of the line this moves pos past Length and
                    // ends the loop.
                    pos++;
                }
            }
            return result;
        }
    }
}
