using System;
using System.Threading.Tasks;

namespace drarenix.Tools.StoreReview;

public static class StoreReviewConfiguration
{
    /// <summary>The store's name in the "where to review" picker, e.g. "Microsoft Store".</summary>
    public static string? StoreDisplayName { get; set; }

    /// <summary>
    /// Opens the store's own review dialog for this app and tells whether it opened. Set by a host
    /// that runs as a store app (on Windows through StoreReviewHelper); while it is null, store
    /// reviews are not available.
    /// </summary>
    public static Func<Task<bool>>? OpenReviewPage { get; set; }
}

/// <summary>
/// Store reviews: whether the store can take one here, opening its dialog, and the "rate this app?"
/// prompt whose "never ask again" is kept in the host's <see cref="StateStore"/>.
/// </summary>
public static class StoreReviewService
{
    public static IStoreReviewStateStore? StateStore { get; set; }

    public static bool IsStoreReviewAvailable => StoreReviewConfiguration.OpenReviewPage != null;

    public static async Task<bool> OpenReviewPageAsync()
    {
        var open = StoreReviewConfiguration.OpenReviewPage;
        if (open == null)
        {
            Logger.Log("[StoreReview] No store review available here.", LogLevel.Debug);
            return false;
        }
        try
        {
            return await open();
        }
        catch (Exception ex)
        {
            Logger.Log("[StoreReview] Opening the store review failed: " + ex.Message, LogLevel.Normal);
            return false;
        }
    }

    /// <summary>False only once the user chose "never ask again".</summary>
    public static async Task<bool> ShouldShowPromptAsync() =>
        StateStore == null || !await StateStore.IsDismissedAsync();

    /// <summary>
    /// RateNow opens the store review and returns whether it opened; NeverAskAgain stores the
    /// dismissed flag; Later only returns false.
    /// </summary>
    public static async Task<bool> HandlePromptChoiceAsync(StoreReviewPromptChoice choice)
    {
        switch (choice)
        {
            case StoreReviewPromptChoice.RateNow:
                return await OpenReviewPageAsync();
            case StoreReviewPromptChoice.NeverAskAgain:
                if (StateStore != null)
                    await StateStore.SetDismissedAsync(true);
                return false;
            default:
                return false;
        }
    }
}
