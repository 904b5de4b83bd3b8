/*
 * Shows and styles a bug-report form window whose input and submission logic live in a
 * BugReportViewModel bound to RootPanel. BugReportWindowOptions carries size, theme and optional
 * brushes and colors; ShowNew builds the window, applies the options (or a default instance),
 * registers it through WindowHelper.TrackWindow and activates it. ApplyOptions overwrites a styled
 * property only when its option is set, so unset options keep the values from the markup.
 * Submit_Click locks the form while the view model submits, then unlocks it or leaves only the
 * close button active.
 */
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using drarenix.Tools.BugReport;
using System;
using Windows.Graphics;
using Windows.UI;

namespace drarenix.Tools.WinUI.BugReport;

/// <summary>
/// Null brushes, colors, padding and corner radius mean "keep the markup value", while theme,
/// content width and description height are always applied by ApplyOptions.
/// </summary>
public sealed class BugReportWindowOptions
{
    public string? Title { get; set; }
    /// <summary>
    /// Width and Height resize the window only when both are above zero; for example Width 560 with
    /// Height 0 skips the resize and keeps the current size.
    /// </summary>
    public int Width { get; set; } = 560;
    public int Height { get; set; } = 420;
    public ElementTheme RequestedTheme { get; set; } = ElementTheme.Default;
    public double MaxContentWidth { get; set; } = 520;
    public double DescriptionHeight { get; set; } = 120;

    // Card-level styling (outer Border frame)
    public Brush? WindowBackground { get; set; }
    public Brush? CardBackground { get; set; }
    public Brush? CardBorderBrush { get; set; }
    public Thickness? CardPadding { get; set; }
    public CornerRadius? CardCornerRadius { get; set; }

    // Content-level styling
    public Brush? Foreground { get; set; }
    public Brush? SecondaryForeground { get; set; }

    // Input-field styling (applies to Title and Description boxes; does NOT overwrite the dynamic hint color)
    public Brush? InputBackground { get; set; }
    public Brush? InputForeground { get; set; }
    public Brush? InputBorderBrush { get; set; }

    // Buttons
    public Brush? CancelButtonBackground { get; set; }
    public Brush? CancelButtonForeground { get; set; }
    public Brush? SubmitButtonBackground { get; set; }
    public Brush? SubmitButtonForeground { get; set; }

    // Title bar
    public Color? TitleBarBackground { get; set; }
    public Color? TitleBarForeground { get; set; }
}

public sealed partial class BugReportWindow : Window
{
    /// <summary>
    /// One instance per window, used as the DataContext of RootPanel so bindings inside that panel
    /// resolve against it.
    /// </summary>
    public BugReportViewModel ViewModel { get; } = new BugReportViewModel();

    public BugReportWindow()
    {
        InitializeComponent();
        // Must follow InitializeComponent, which creates RootPanel.
        RootPanel.DataContext = ViewModel;
    }

    /// <summary>
    /// Options are applied before Activate so the window first appears already sized and styled.
    /// </summary>
    public static BugReportWindow ShowNew(BugReportWindowOptions? options = null)
    {
        var window = new BugReportWindow();
        window.ApplyOptions(options ?? new BugReportWindowOptions());
        WindowHelper.TrackWindow(window);
        window.Activate();
        return window;
    }

    public void ApplyOptions(BugReportWindowOptions options)
    {
        // A null Title option keeps the existing window title instead of clearing it.
        Title = options.Title ?? Title;
        Root.RequestedTheme = options.RequestedTheme;
        RootPanel.MaxWidth = options.MaxContentWidth;
        DescriptionBox.Height = options.DescriptionHeight;

        // Card-level
        if (options.WindowBackground != null) Root.Background = options.WindowBackground;
        if (options.CardBackground != null) Card.Background = options.CardBackground;
        if (options.CardBorderBrush != null) Card.BorderBrush = options.CardBorderBrush;
        if (options.CardPadding.HasValue) Card.Padding = options.CardPadding.Value;
        if (options.CardCornerRadius.HasValue) Card.CornerRadius = options.CardCornerRadius.Value;

        // Content-level
        if (options.Foreground != null)
        {
            // Runs before the SecondaryForeground and Input* steps, so those more specific brushes
            // override this general one on the hint, status text and input boxes.
            ApplyForeground(RootPanel, options.Foreground);
        }
        if (options.SecondaryForeground != null)
        {
            DescriptionHintText.Foreground = options.SecondaryForeground;
            StatusText.Foreground = options.SecondaryForeground;
        }

        // Input-fields (hint- and error-colors remain dynamic)
        if (options.InputBackground != null)
        {
            TitleBox.Background = options.InputBackground;
            DescriptionBox.Background = options.InputBackground;
        }
        if (options.InputForeground != null)
        {
            TitleBox.Foreground = options.InputForeground;
            DescriptionBox.Foreground = options.InputForeground;
        }
        if (options.InputBorderBrush != null)
        {
            TitleBox.BorderBrush = options.InputBorderBrush;
            DescriptionBox.BorderBrush = options.InputBorderBrush;
        }

        // Buttons
        if (options.CancelButtonBackground != null) CancelButton.Background = options.CancelButtonBackground;
        if (options.CancelButtonForeground != null) CancelButton.Foreground = options.CancelButtonForeground;
        if (options.SubmitButtonBackground != null) SubmitButton.Background = options.SubmitButtonBackground;
        if (options.SubmitButtonForeground != null) SubmitButton.Foreground = options.SubmitButtonForeground;

        var appWindow = WindowHelper.GetAppWindow(this);
        // Resize takes physical pixel dimensions as a SizeInt32.
        if (options.Width > 0 && options.Height > 0)
            appWindow.Resize(new SizeInt32(options.Width, options.Height));
        if (options.TitleBarBackground.HasValue)
        {
            // The same color is set for the bar and its caption buttons in active and inactive
            // states, so the title bar does not change color when the window loses focus.
            appWindow.TitleBar.BackgroundColor = options.TitleBarBackground;
            appWindow.TitleBar.ButtonBackgroundColor = options.TitleBarBackground;
            appWindow.TitleBar.InactiveBackgroundColor = options.TitleBarBackground;
            appWindow.TitleBar.ButtonInactiveBackgroundColor = options.TitleBarBackground;
        }
        if (options.TitleBarForeground.HasValue)
        {
            appWindow.TitleBar.ForegroundColor = options.TitleBarForeground;
            appWindow.TitleBar.ButtonForegroundColor = options.TitleBarForeground;
            appWindow.TitleBar.InactiveForegroundColor = options.TitleBarForeground;
            appWindow.TitleBar.ButtonInactiveForegroundColor = options.TitleBarForeground;
        }
    }

    /// <summary>
    /// Recursively sets the Foreground property of all TextBlock/Control subtrees.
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

        // Recursion continues below every element, including matched TextBlocks and Controls, and
        // walks the visual tree, so only children present in that tree at the time of the call are
        // reached.
        int count = VisualTreeHelper.GetChildrenCount(element);
        for (int i = 0; i < count; i++)
        {
            ApplyForeground(VisualTreeHelper.GetChild(element, i), foreground);
        }
    }

    private void Cancel_Click(object sender, RoutedEventArgs e) => Close();

    private async void Submit_Click(object sender, RoutedEventArgs e)
    {
        // Everything is disabled before the await so a second click cannot start another
        // submission while the first is running.
        SubmitButton.IsEnabled = false;
        CancelButton.IsEnabled = false;
        SetFormEnabled(false);

        try
        {
            await ViewModel.SubmitAsync();
        }
        finally
        {
            // Runs even if SubmitAsync throws, so Cancel is always usable again.
            CancelButton.IsEnabled = true;
            // After a success Submit and the inputs stay disabled so the same report cannot be
            // sent twice; after a failure the form is unlocked for another try.
            SubmitButton.IsEnabled = !ViewModel.SubmittedSuccessfully;
            if (!ViewModel.SubmittedSuccessfully)
                SetFormEnabled(true);
        }

        // After successful submission only allow close
        if (ViewModel.SubmittedSuccessfully)
            CancelButton.Content = "Fertig";
    }

    /// <summary>
    /// Covers only the input fields; the Submit and Cancel buttons are toggled separately in
    /// Submit_Click.
    /// </summary>
    private void SetFormEnabled(bool enabled)
    {
        TitleBox.IsEnabled = enabled;
        DescriptionBox.IsEnabled = enabled;
        IncludeLogfileCheckBox.IsEnabled = enabled;
    }
}
