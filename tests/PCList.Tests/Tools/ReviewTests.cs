using drarenix.Tools.StoreReview;
using Xunit;

namespace PCList.Tests.Tools;

public sealed class ReviewTests
{
    [Fact]
    public async Task AppReviewViewModel_loads_submits_and_withdraws_a_review_through_the_backend()
    {
        await using var acc = await AppControlCenterStubHost.StartAsync();
        var writer = new AppReviewViewModel();
        await writer.LoadExistingAsync();
        Assert.False(writer.HasExistingReview);

        // SetScore takes the score as text here and as a number in the next test.
        writer.SetScore("4");
        // The surrounding spaces are expected to be gone when the review is loaded again.
        writer.Title = " Handy ";
        writer.Body = "Finds every device.";
        writer.AuthorName = "Anna";
        writer.ShareWithStore = true;
        await writer.SubmitAsync();
        Assert.True(writer.SubmittedSuccessfully, writer.StatusMessage);
        // The claim link is built from the backend's base URL plus "/review/".
        Assert.StartsWith(acc.BaseUrl + "/review/", writer.ClaimUrl);

        // A fresh instance, so everything it shows was loaded from the backend.
        var reader = new AppReviewViewModel();
        await reader.LoadExistingAsync();
        Assert.True(reader.HasExistingReview);
        Assert.Equal((4, "Handy", "Finds every device.", "Anna"), (reader.Score, reader.Title, reader.Body, reader.AuthorName));
        Assert.False(reader.ShareWithStore); // the store takes no review here, so none was shared
        Assert.Equal("Deine Bewertung wurde uebermittelt und wird noch geprueft.", reader.StatusMessage);

        await reader.WithdrawAsync();
        Assert.Equal("Deine Bewertung wurde zurueckgezogen.", reader.StatusMessage);
        // Withdrawing removes the entry, which leaves reviews.json empty.
        Assert.Empty(acc.Data.Read("reviews.json"));
    }

    [Fact]
    public async Task Submitting_without_a_backend_reports_the_failure()
    {
        // No stub host is started, so the submit has no backend to reach and the failure appears
        // in StatusMessage.
        var vm = new AppReviewViewModel { Body = "text" };
        vm.SetScore(5);
        await vm.SubmitAsync();
        Assert.False(vm.SubmittedSuccessfully);
        Assert.StartsWith("Senden fehlgeschlagen: ", vm.StatusMessage);
    }

    [Fact]
    public async Task Store_prompt_never_ask_again_is_kept_and_rate_now_reports_no_store()
    {
        var state = new MemoryStateStore();
        StoreReviewService.StateStore = state;
        try
        {
            Assert.False(StoreReviewService.IsStoreReviewAvailable);
            // No store is available under test, so RateNow returns false.
            Assert.False(await StoreReviewService.HandlePromptChoiceAsync(StoreReviewPromptChoice.RateNow));
            // RateNow did not dismiss the prompt, so it is still offered until NeverAskAgain is
            // chosen.
            Assert.True(await StoreReviewService.ShouldShowPromptAsync());
            await StoreReviewService.HandlePromptChoiceAsync(StoreReviewPromptChoice.NeverAskAgain);
            Assert.False(await StoreReviewService.ShouldShowPromptAsync());
        }
        finally
        {
            StoreReviewService.StateStore = null;
        }
    }

    private sealed class MemoryStateStore : IStoreReviewStateStore
    {
        private bool _dismissed;
        public Task<bool> IsDismissedAsync() => Task.FromResult(_dismissed);
        public Task SetDismissedAsync(bool dismissed) { _dismissed = dismissed; return Task.CompletedTask; }
    }
}
