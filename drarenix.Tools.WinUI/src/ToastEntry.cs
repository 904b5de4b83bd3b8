/*
 * Holds the state of one toast notification: a unique Id, its title, message, severity, UTC
 * creation time and optional progress details. A progress toast is later finished with Resolve,
 * which sets the final message and severity, clears every progress and cancellation field, and
 * sets the auto-expiry. Setters are internal or private, so only this assembly changes an entry.
 */
using System.Threading;

namespace drarenix.Tools
{
    /// <summary>
    /// Represents a single toast notification entry displayed in the queue.
    /// </summary>
    public sealed class ToastEntry
    {
        internal static int _nextId;

        /// <summary>
        /// Interlocked.Increment keeps ids unique even when entries are created on several threads,
        /// and the first entry gets 1.
        /// </summary>
        public int Id { get; } = Interlocked.Increment(ref _nextId);
        public string Title { get; internal set; }
        public string Message { get => _message; internal set => _message = value; }
        private string _message;
        public ToastSeverity Severity { get; private set; }
        public DateTime CreatedAt { get; } = DateTime.UtcNow;

        // Progress support
        public bool IsProgress { get; internal set; }
        public double? ProgressValue { get; internal set; }
        public string? ProgressLabel { get; internal set; }
        public bool IsIndeterminate { get; internal set; }
        public Action? CancellationAction { get; internal set; }

        // Auto-expire after resolution (null = use user setting)
        public TimeSpan? AutoExpire { get; internal set; }

        internal ToastEntry(string title, string message, ToastSeverity severity, bool isProgress = false)
        {
            Title = title;
            _message = message;
            Severity = severity;
            IsProgress = isProgress;
        }

        internal void Resolve(string message, ToastSeverity severity, TimeSpan? autoExpire)
        {
            _message = message;
            Severity = severity;
            IsProgress = false;
            ProgressValue = null;
            ProgressLabel = null;
            IsIndeterminate = false;
            CancellationAction = null;
            // A null value here leaves the expiry to the user setting.
            AutoExpire = autoExpire;
        }
    }
}
