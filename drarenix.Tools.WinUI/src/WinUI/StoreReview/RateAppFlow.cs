using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using drarenix.Tools.StoreReview;

namespace drarenix.Tools.WinUI.StoreReview;

/// <summary>
/// Drop-in helper able to replace a "Rate this app" button with a destination picker: it asks whether to
/// review on the website (<see cref="AppReviewWindow"/>) or in the store. Store reviews open the store's
/// review page for the configured app.
/// </summary>
public static class RateAppFlow
{
    /// <summary>
    /// Asks where to review and performs the chosen action. For a store review this opens the store review
    /// page; when store reviews are unavailable or no store name is configured, the website review window
    /// opens directly. Cancelling does nothing. <paramref name="homepageReviewOptions"/> are passed to
    /// <see cref="AppReviewWindow.ShowNew"/>.
    /// </summary>
    public static async Task ShowAsync(Window owner, AppReviewWindowOptions? homepageReviewOptions = null)
    {
        // Without store review support the store name is treated as absent, which skips the picker
        // entirely.
        var storeName = StoreReviewService.IsStoreReviewAvailable
            ? StoreReviewConfiguration.StoreDisplayName
            : null;

        // A null name means there is no second destination to offer, so the website editor opens
        // without asking.
        if (storeName is null)
        {
            AppReviewWindow.ShowNew(homepageReviewOptions);
            return;
        }

        // The dialog needs the owner's XamlRoot to display; the owner must already have content
        // attached.
        var destinationDialog = new ContentDialog
        {
            XamlRoot = owner.Content.XamlRoot,
            Title = "App bewerten",
            Content = "Wo möchtest du die App bewerten — auf meiner Website oder im " + storeName + "?",
            PrimaryButtonText = "Auf der Website",
            SecondaryButtonText = storeName,
            CloseButtonText = "Abbrechen",
            DefaultButton = ContentDialogButton.Primary,
        };

        var result = await destinationDialog.ShowAsync();
        // Close and cancel produce ContentDialogResult.None, which matches neither case and so
        // does nothing.
        switch (result)
        {
            case ContentDialogResult.Primary:
                AppReviewWindow.ShowNew(homepageReviewOptions);
                break;
            case ContentDialogResult.Secondary:
                await StoreReviewService.OpenReviewPageAsync();
                break;
        }
    }
}
