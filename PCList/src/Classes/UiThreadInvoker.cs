namespace drarenix.PCList.Classes;

/// <summary>
/// Runs work on a captured synchronization context (the UI thread) and hands back its result.
/// </summary>
public static class UiThreadInvoker
{
    /// <summary>
    /// Posts <paramref name="func"/> to <paramref name="ctx"/>; without a context it runs inline.
    /// The task carries the result or the exception of the work.
    /// </summary>
    public static Task<T> PostAsync<T>(SynchronizationContext? ctx, Func<T> func)
    {
        if (ctx is null || ctx == SynchronizationContext.Current)
            return Task.FromResult(func());

        var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        ctx.Post(_ =>
        {
            try { tcs.SetResult(func()); }
            catch (Exception ex) { tcs.SetException(ex); }
        }, null);
        return tcs.Task;
    }
}
