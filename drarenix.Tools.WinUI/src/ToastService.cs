namespace drarenix.Tools;

/// <summary>
/// Screen corner where a toast is shown; BottomRight is the default value as the first member.
/// </summary>
public enum ToastPosition
{
    BottomRight,
    BottomLeft,
    TopRight,
    TopLeft
}

/// <summary>
/// How serious a toast message is, from Info up to Error.
/// </summary>
public enum ToastSeverity
{
    Info,
    Success,
    Warning,
    Error
}

/// <summary>
/// The app's in-window toasts, shown by each <see cref="Controls.ToastHost"/>. Toasts may be posted and
/// updated from any thread. A plain toast and a resolved progress toast expire after their lifetime
/// (<see cref="DefaultLifetime"/>, the user's setting); a progress toast stays until it is resolved,
/// cancelled or dismissed.
/// </summary>
public static class ToastNotificationService
{
    private static readonly object Sync = new();
    private static readonly List<ToastEntry> Toasts = new();

    /// <summary>Raised after a toast was posted, updated or removed, on the thread that did it.</summary>
    public static event Action? ToastsChanged;

    public static ToastPosition Position { get; set; }

    /// <summary>How long a toast stays before it expires (the user's setting behind a null AutoExpire).</summary>
    public static TimeSpan DefaultLifetime { get; set; } = TimeSpan.FromSeconds(6);

    /// <summary>The toasts in the order they were posted (a snapshot).</summary>
    public static IReadOnlyList<ToastEntry> Current
    {
        get { lock (Sync) return Toasts.ToArray(); }
    }

    public static ToastEntry Post(string title, string message, ToastSeverity severity = ToastSeverity.Info)
    {
        var toast = new ToastEntry(title, message, severity) { AutoExpire = DefaultLifetime };
        Add(toast);
        ExpireAfterLifetime(toast);
        return toast;
    }

    /// <summary>
    /// Posts a progress toast, indeterminate until the first <see cref="Report"/>. With a
    /// <paramref name="cancellationAction"/> the toast offers a cancel button (<see cref="Cancel"/>).
    /// </summary>
    public static ToastEntry PostProgress(string title, string message, Action? cancellationAction = null)
    {
        var toast = new ToastEntry(title, message, ToastSeverity.Info, isProgress: true)
        {
            IsIndeterminate = true,
            CancellationAction = cancellationAction,
        };
        Add(toast);
        return toast;
    }

    /// <summary>
    /// Shows progress as a fraction 0..1 (a null value makes the bar indeterminate) with an optional
    /// label. A toast that was already resolved is left as it is.
    /// </summary>
    public static void Report(ToastEntry toast, double? value, string? label = null)
    {
        if (!toast.IsProgress) return;
        toast.ProgressValue = value is { } fraction ? Math.Clamp(fraction, 0, 1) : null;
        toast.IsIndeterminate = value is null;
        toast.ProgressLabel = label;
        ToastsChanged?.Invoke();
    }

    /// <summary>Turns a progress toast into a final one that then expires like a plain toast.</summary>
    public static void Resolve(ToastEntry toast, string message, ToastSeverity severity = ToastSeverity.Success)
    {
        toast.Resolve(message, severity, DefaultLifetime);
        ToastsChanged?.Invoke();
        ExpireAfterLifetime(toast);
    }

    public static void Dismiss(int id)
    {
        lock (Sync)
        {
            if (Toasts.RemoveAll(t => t.Id == id) == 0) return;
        }
        ToastsChanged?.Invoke();
    }

    /// <summary>Runs the toast's cancellation action and resolves it as cancelled.</summary>
    public static void Cancel(ToastEntry toast)
    {
        toast.CancellationAction?.Invoke();
        Resolve(toast, "Abgebrochen.", ToastSeverity.Warning);
    }

    private static void Add(ToastEntry toast)
    {
        lock (Sync) Toasts.Add(toast);
        ToastsChanged?.Invoke();
    }

    /// <summary>
    /// The service removes expired toasts itself, so they also go when no ToastHost shows them; a
    /// host's own timer may dismiss the toast first.
    /// </summary>
    private static void ExpireAfterLifetime(ToastEntry toast)
    {
        if (toast.AutoExpire is { } lifetime)
            _ = Task.Delay(lifetime).ContinueWith(_ => Dismiss(toast.Id), TaskScheduler.Default);
    }
}
