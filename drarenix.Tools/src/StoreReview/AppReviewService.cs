using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace drarenix.Tools.StoreReview;

public sealed class AppReviewSubmission
{
    public int Score { get; set; }
    public string Title { get; set; } = "";
    public string Body { get; set; } = "";
    public string AuthorName { get; set; } = "";
    public bool ShareWithStore { get; set; }
    public string Language { get; set; } = "";
}

/// <summary>This installation's review as the website keeps it; Status "approved" means published.</summary>
public sealed class OwnAppReview
{
    public int Score { get; set; }
    public string Title { get; set; } = "";
    public string Body { get; set; } = "";
    public string AuthorName { get; set; } = "";
    public bool SharedToStore { get; set; }
    public string Status { get; set; } = "";
}

public sealed class AppReviewSubmitResult
{
    /// <summary>Where the review can be seen on the website; empty when the server gives none.</summary>
    public string ClaimUrl { get; set; } = "";

    /// <summary>Whether the store's own review dialog opened after the submission.</summary>
    public bool StoreReviewOpened { get; set; }
}

/// <summary>
/// The app's own review on the website (App Control Center), one per installation (install token).
/// </summary>
public static class AppReviewService
{
    /// <summary>Null when this installation has written no review.</summary>
    public static async Task<OwnAppReview?> GetOwnReviewAsync()
    {
        await PrepareAsync();
        return await AppControlCenterClient.SendAsync<OwnAppReview>(HttpMethod.Get, "/reviews/own");
    }

    /// <summary>
    /// Sends the review (it replaces an earlier one and is checked again); with ShareWithStore the
    /// store's review dialog opens afterwards, since the store takes reviews only there.
    /// </summary>
    public static async Task<AppReviewSubmitResult> SubmitAsync(AppReviewSubmission submission)
    {
        await PrepareAsync();
        var result = await AppControlCenterClient.SendAsync<AppReviewSubmitResult>(HttpMethod.Post, "/reviews/own", new
        {
            app = AppControlCenterConfiguration.EventAppName,
            score = submission.Score,
            title = submission.Title,
            body = submission.Body,
            author_name = submission.AuthorName,
            shared_to_store = submission.ShareWithStore,
            language = submission.Language,
        }) ?? new AppReviewSubmitResult();
        result.StoreReviewOpened = submission.ShareWithStore && await StoreReviewService.OpenReviewPageAsync();
        return result;
    }

    public static async Task WithdrawOwnReviewAsync()
    {
        await PrepareAsync();
        await AppControlCenterClient.SendAsync<JsonElement>(HttpMethod.Delete, "/reviews/own");
    }

    private static async Task PrepareAsync()
    {
        AppControlCenterConfiguration.RequireConfigured("AppReviewService");
        await InstallTokenProvider.EnsureAsync();
    }
}
