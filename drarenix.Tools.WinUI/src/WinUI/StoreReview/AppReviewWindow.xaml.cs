/*
 * Hosts a review editor window over an AppReviewViewModel. The constructor binds the view-model
 * and colors the stars, ApplyOptions restyles named elements, and LoadExistingAsync pulls any
 * saved review before refreshing the action buttons. ShowNew runs these in order (construct,
 * style, track, activate, load) and returns without waiting for the load. The submit and withdraw
 * handlers lock every input while the view-model call runs. Afterwards they re-read the view-model
 * flags to decide which buttons show and what the submit and cancel buttons say.
 */
using System.Threading.Tasks;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using drarenix.Tools.StoreReview;

namespace drarenix.Tools.WinUI.StoreReview;

/// <summary>
/// Native review editor window. Open via <see cref="ShowNew"/> or from a <see cref="RateAppFlow"/> action.
/// </summary>
public sealed partial class AppReviewWindow : Window
{
    /// <summary>The view-model backing this window; bind or inspect from the host as needed.</summary>
    public AppReviewViewModel ViewModel { get; } = new AppReviewViewModel();

    /// <summary>Creates a new window; call <see cref="ApplyOptions"/> before <see cref="Window.Activate"/> — or just use <see cref="ShowNew"/>.</summary>
    public AppReviewWindow()
    {
        InitializeComponent();

        // Setting the DataContext on RootPanel lets its XAML bindings resolve against ViewModel;
        // it must follow InitializeComponent, which creates RootPanel.
        this.RootPanel.DataContext = ViewModel;
        // The stars get the default brush here, so they are colored even if ApplyOptions is never
        // called.
        ApplyStarForeground(DefaultStarBrush);

        // Store-share availability is read only once here; the panel will not appear or disappear
        // later if the flag changes.
        this.StoreSharePanel.Visibility = ViewModel.IsStoreShareAvailable
            ? Visibility.Visible
            : Visibility.Collapsed;
    }

    /// <summary>
    /// Convenience overload: creates a new window, applies <paramref name="options"/>, tracks it, activates
    /// it, and kicks off a load of any existing review — all in one call. The single thing you need to pop
    /// up the review editor from any host-side button.
    /// </summary>
    public static AppReviewWindow ShowNew(AppReviewWindowOptions? options = null)
    {
        var window = new AppReviewWindow();
        // A null argument is replaced by a fresh options object, so ApplyOptions never receives
        // null and uses that object's defaults.
        window.ApplyOptions(options ?? new AppReviewWindowOptions());
        WindowHelper.TrackWindow(window);
        window.Activate();
        // The load task is discarded rather than awaited, so the window is returned at once. The
        // Claim/Withdraw buttons update only when the load finishes, and anything the task throws
        // never reaches the caller.
        _ = window.LoadExistingAsync();
        return window;
    }

    /// <summary>Loads the existing review (if any) into the UI; shows Claim/Withdraw buttons accordingly.</summary>
    public async Task LoadExistingAsync()
    {
        await ViewModel.LoadExistingAsync();
        UpdateActionButtons();
    }

    /// <summary>
    /// Applies all styling and behavior options to the window: bounds, theme, colors, corner radii, paddings,
    /// foreground overrides, and title bar colors via <see cref="AppWindowTitleBar"/>. <c>null</c>/unset
    /// values are ignored so the defaults stay in place.
    /// </summary>
    public void ApplyOptions(AppReviewWindowOptions options)
    {
        Title = options.Title ?? Title;
        // Theme, content width and body height are assigned without a null check, so the options
        // object's values always replace those set in XAML.
        Root.RequestedTheme = options.RequestedTheme;
        RootPanel.MaxWidth = options.MaxContentWidth;
        BodyBox.Height = options.BodyHeight;

        if (options.WindowBackground is not null)
        {
            Root.Background = options.WindowBackground;
        }

        if (options.CardBackground is not null)
        {
            Card.Background = options.CardBackground;
        }

        if (options.CardBorderBrush is not null)
        {
            Card.BorderBrush = options.CardBorderBrush;
        }

        if (options.CardPadding is not null)
        {
            Card.Padding = options.CardPadding.Value;
        }

        if (options.CardCornerRadius is not null)
        {
            Card.CornerRadius = options.CardCornerRadius.Value;
        }

        if (options.Foreground is not null)
        {
            // The general foreground walks the whole tree first. The secondary, star, input and
            // button brushes below are set afterwards and override it on their elements; moving
            // this block later would overwrite them.
            ApplyForeground(RootPanel, options.Foreground);
        }

        if (options.SecondaryForeground is not null)
        {
            AuthorHintText.Foreground = options.SecondaryForeground;
            StoreShareHintText.Foreground = options.SecondaryForeground;
            ScoreLabelText.Foreground = options.SecondaryForeground;
            StatusText.Foreground = options.SecondaryForeground;
        }

        // The stars are always reassigned: without a StarForeground the default brush is restored,
        // even if an earlier ApplyOptions call set a different one.
        ApplyStarForeground(options.StarForeground ?? DefaultStarBrush);

        if (options.InputBackground is not null)
        {
            TitleBox.Background = options.InputBackground;
            BodyBox.Background = options.InputBackground;
            AuthorBox.Background = options.InputBackground;
        }

        if (options.InputForeground is not null)
        {
            TitleBox.Foreground = options.InputForeground;
            BodyBox.Foreground = options.InputForeground;
            AuthorBox.Foreground = options.InputForeground;
        }

        if (options.InputBorderBrush is not null)
        {
            TitleBox.BorderBrush = options.InputBorderBrush;
            BodyBox.BorderBrush = options.InputBorderBrush;
            AuthorBox.BorderBrush = options.InputBorderBrush;
        }

        if (options.CancelButtonBackground is not null)
        {
            CancelButton.Background = options.CancelButtonBackground;
        }

        if (options.CancelButtonForeground is not null)
        {
            CancelButton.Foreground = options.CancelButtonForeground;
        }

        if (options.SubmitButtonBackground is not null)
        {
            SubmitButton.Background = options.SubmitButtonBackground;
        }

        if (options.SubmitButtonForeground is not null)
        {
            SubmitButton.Foreground = options.SubmitButtonForeground;
        }

        var appWindow = WindowHelper.GetAppWindow(this);
        // Resizing needs both sizes to be positive; a Width of 800 with a Height of 0 leaves the
        // window's current size unchanged.
        if (options.Width > 0 && options.Height > 0)
        {
            appWindow.Resize(new Windows.Graphics.SizeInt32(options.Width, options.Height));
        }

        if (options.TitleBarBackground is not null)
        {
            // One color fills the normal, button, inactive and inactive-button slots, so the bar
            // keeps its color when the window loses focus.
            appWindow.TitleBar.BackgroundColor = options.TitleBarBackground;
            appWindow.TitleBar.ButtonBackgroundColor = options.TitleBarBackground;
            appWindow.TitleBar.InactiveBackgroundColor = options.TitleBarBackground;
            appWindow.TitleBar.ButtonInactiveBackgroundColor = options.TitleBarBackground;
        }

        if (options.TitleBarForeground is not null)
        {
            appWindow.TitleBar.ForegroundColor = options.TitleBarForeground;
            appWindow.TitleBar.ButtonForegroundColor = options.TitleBarForeground;
            appWindow.TitleBar.InactiveForegroundColor = options.TitleBarForeground;
            appWindow.TitleBar.ButtonInactiveForegroundColor = options.TitleBarForeground;
        }
    }

    private void ApplyStarForeground(Brush brush)
    {
        Star1Button.Foreground = brush;
        Star2Button.Foreground = brush;
        Star3Button.Foreground = brush;
        Star4Button.Foreground = brush;
        Star5Button.Foreground = brush;
    }

    /// <summary>
    /// Recurses depth-first through the visual tree. After setting a Control's Foreground it still
    /// descends into that control's children, so TextBlocks inside templates get the brush
    /// directly. Elements that are neither a TextBlock nor a Control are left unchanged but still
    /// searched.
    /// </summary>
    private static void ApplyForeground(DependencyObject element, Brush foreground)
    {
        if (element is TextBlock textBlock)
        {
            textBlock.Foreground = foreground;
        }
        else if (element is Control control)
        {
            control.Foreground = foreground;
        }

        var childCount = VisualTreeHelper.GetChildrenCount(element);
        for (var i = 0; i < childCount; i++)
        {
            ApplyForeground(VisualTreeHelper.GetChild(element, i), foreground);
        }
    }


    /// <summary>
    /// The clicked star's Tag is handed to SetScore as-is; a sender that is not a FrameworkElement
    /// yields null.
    /// </summary>
    private void Star_Click(object sender, RoutedEventArgs e)
        => ViewModel.SetScore((sender as FrameworkElement)?.Tag);

    private void Cancel_Click(object sender, RoutedEventArgs e) => Close();

    private async void Claim_Click(object sender, RoutedEventArgs e)
        => await ViewModel.OpenClaimUrlAsync();

    private async void Submit_Click(object sender, RoutedEventArgs e)
    {
        // Inputs and star buttons are locked while the submit runs, so the review cannot be edited
        // or sent twice mid-call.
        SetActionsEnabled(false);
        try
        {
            await ViewModel.SubmitAsync();
        }
        finally
        {
            // Re-enabling sits in finally so the form unlocks even when SubmitAsync throws. In
            // that case the exception leaves the handler and the button refresh below is skipped.
            SetActionsEnabled(true);
        }

        // A submit may create a review, so Withdraw's visibility and the submit label are
        // recomputed from the view-model.
        UpdateActionButtons();

        // After a successful submit, the Cancel button reads "Done".
        if (ViewModel.SubmittedSuccessfully)
        {
            CancelButton.Content = "Fertig";
        }
    }

    private async void Withdraw_Click(object sender, RoutedEventArgs e)
    {
        SetActionsEnabled(false);
        try
        {
            await ViewModel.WithdrawAsync();
        }
        finally
        {
            SetActionsEnabled(true);
        }

        // After a withdraw the cancel button gets its cancel label back, undoing the label set
        // after a successful submit.
        CancelButton.Content = "Abbrechen";
        UpdateActionButtons();
    }

    private void UpdateActionButtons()
    {
        ClaimButton.Visibility = ViewModel.HasClaimUrl ? Visibility.Visible : Visibility.Collapsed;
        WithdrawButton.Visibility = ViewModel.HasExistingReview ? Visibility.Visible : Visibility.Collapsed;
        // The submit label depends on HasExistingReview, so the same button reads as update or
        // send.
        SubmitButton.Content = ViewModel.HasExistingReview ? "Aktualisieren" : "Senden";
    }

    private void SetActionsEnabled(bool enabled)
    {
        SubmitButton.IsEnabled = enabled;
        CancelButton.IsEnabled = enabled;
        WithdrawButton.IsEnabled = enabled;
        TitleBox.IsEnabled = enabled;
        BodyBox.IsEnabled = enabled;
        AuthorBox.IsEnabled = enabled;
        ShareWithStoreCheckBox.IsEnabled = enabled;
        Star1Button.IsEnabled = enabled;
        Star2Button.IsEnabled = enabled;
        Star3Button.IsEnabled = enabled;
        Star4Button.IsEnabled = enabled;
        Star5Button.IsEnabled = enabled;
    }

    /// <summary>
    /// Being static, one default star brush instance is shared by every window.
    /// </summary>
    private static readonly SolidColorBrush DefaultStarBrush =
        new SolidColorBrush(Windows.UI.Color.FromArgb(255, 245, 166, 35));
}
