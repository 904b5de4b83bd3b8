/*
 * Shows the toasts held by ToastNotificationService as cards stacked in one corner of the host's
 * grid. Whenever the service reports a change, Rebuild runs on the UI thread, diffs the current
 * toast list against the cards it already owns by toast Id, and creates, updates, reorders or
 * drops cards to match. Cards are updated in place when their layout still fits, so frequent
 * progress reports don't recreate controls. Per-toast timers dismiss auto-expiring toasts, and
 * taps or button clicks call back into the service rather than touching the list directly, so the
 * next Rebuild removes the card.
 */
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Windows.UI;

namespace drarenix.Tools.Controls;

/// <summary>
/// Floating toast overlay. Drop it as the last child of a page's root <see cref="Grid"/>
/// (it covers the whole grid and fills it transparently — clicks pass through empty area
/// via the inner ItemsControl's transparent background; it's placed at a configurable
/// corner via <see cref="ToastNotificationService.Position"/>).
/// </summary>
public sealed class ToastHost : UserControl
{
    /// <summary>
    /// Accent colour per severity, used for the icon, progress ring and progress bar; each severity
    /// a toast can carry needs an entry here or the indexer in BuildCardContent throws.
    /// </summary>
    private static readonly Dictionary<ToastSeverity, Color> AccentColors = new()
    {
        [ToastSeverity.Info] = Color.FromArgb(0xFF, 0x4C, 0xC2, 0xFF),
        [ToastSeverity.Success] = Color.FromArgb(0xFF, 0x60, 0xD3, 0x94),
        [ToastSeverity.Warning] = Color.FromArgb(0xFF, 0xFF, 0xC0, 0x57),
        [ToastSeverity.Error] = Color.FromArgb(0xFF, 0xFF, 0x5F, 0x57),
    };

    private static readonly Dictionary<ToastSeverity, string> SeverityIcons = new()
    {
        [ToastSeverity.Info] = "\uE946",     // Segoe Fluent "Info"
        [ToastSeverity.Success] = "\uE73E",  // Segoe Fluent "CheckMark"
        [ToastSeverity.Warning] = "\uE7BA",  // Segoe Fluent "Warning"
        [ToastSeverity.Error] = "\uEA39",    // Segoe Fluent "StatusError"
    };

    /// <summary>
    /// Hosts the cards in the same order as ToastNotificationService.Current; its alignment and
    /// margin are set by ApplyPosition.
    /// </summary>
    private readonly ItemsControl _list;
    /// <summary>
    /// Card per toast Id, kept so a Rebuild can reuse and update an existing card instead of
    /// building a new one.
    /// </summary>
    private readonly Dictionary<int, Border> _cards = new();
    /// <summary>
    /// At most one running expiry timer per toast Id; entries are removed when the timer fires, the
    /// toast disappears, or it stops being auto-expiring.
    /// </summary>
    private readonly Dictionary<int, DispatcherQueueTimer> _expireTimers = new();

    public ToastHost()
    {
        var root = new Grid();
        _list = new ItemsControl
        {
            IsHitTestVisible = true,
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Bottom,
            Margin = new Thickness(0, 0, 16, 16),
            MaxWidth = 360,
        };
        root.Children.Add(_list);
        Content = root;

        // The static event holds the host only while it is loaded, so a host that is gone no longer
        // rebuilds; one loaded again catches up on the toasts posted meanwhile.
        Loaded += (_, _) => { ToastNotificationService.ToastsChanged += OnToastsChanged; Rebuild(); };
        Unloaded += (_, _) => ToastNotificationService.ToastsChanged -= OnToastsChanged;
        // Positions the list before the first Rebuild so the first cards appear in the configured
        // corner.
        ApplyPosition(ToastNotificationService.Position);
    }

    private void OnToastsChanged()
        => DispatcherQueue.TryEnqueue(Rebuild); // hop off the sync Post caller's thread if needed

    /// <summary>
    /// Brings the card list in line with the service's current toasts, reading Position again on
    /// each call so a changed corner is applied on the next update.
    /// </summary>
    private void Rebuild()
    {
        ApplyPosition(ToastNotificationService.Position);
        // Snapshot the list once so the diff below works on a stable set even if the service
        // changes it meanwhile.
        var current = ToastNotificationService.Current.ToArray();
        var currentIds = current.Select(t => t.Id).ToHashSet();

        // remove cards/timers for toasts that went away
        foreach (var id in _cards.Keys.Where(id => !currentIds.Contains(id)).ToArray())
        {
            // Only the lookup entry is dropped here; the stale card stays in _list.Items and ends
            // up past the last current slot, where the trim loop below removes it.
            _cards.Remove(id);
            if (_expireTimers.Remove(id, out var timer)) timer.Stop();
        }

        // ensure each current toast has exactly one card, in the right order
        for (var i = 0; i < current.Length; i++)
        {
            var toast = current[i];
            if (!_cards.TryGetValue(toast.Id, out var card))
            {
                card = BuildCard(toast);
                _cards[toast.Id] = card;
            }
            else
            {
                UpdateCard(card, toast);
            }
            // Called for every current toast, new or existing, so a toast that turns into or out
            // of an auto-expiring one gets its timer started or stopped.
            EnsureAutoExpireTimer(toast);

            var existing = _list.Items.IndexOf(card);
            if (existing == i) continue; // already in the exact slot — avoid a needless remove/re-add (and the re-entry animation)
            // Moves a card to slot i. E.g. items [B, A] with current [A, B]: at i=0, A is found at
            // 1, removed and inserted at 0 giving [A, B]; at i=1, B is already in place.
            if (existing >= 0) _list.Items.RemoveAt(existing);
            if (i >= _list.Items.Count) _list.Items.Add(card);
            else _list.Items.Insert(i, card);
        }

        // After the loop slots 0..n-1 hold the current cards, so anything left is stale. E.g.
        // items [A, X, B], current [A, B]: B moves to slot 1 giving [A, B, X], then X is removed
        // here.
        while (_list.Items.Count > current.Length)
            _list.Items.RemoveAt(_list.Items.Count - 1);
    }

    /// <summary>
    /// Starts a one-shot dismissal timer for a toast with an AutoExpire duration; progress toasts
    /// and toasts without a duration get no timer and lose any earlier one.
    /// </summary>
    private void EnsureAutoExpireTimer(ToastEntry toast)
    {
        if (toast.IsProgress || toast.AutoExpire is not { } life)
        {
            if (_expireTimers.Remove(toast.Id, out var existing)) existing.Stop();
            return;
        }
        // An existing timer is left running, so a later update with a different AutoExpire does
        // not restart the countdown.
        if (_expireTimers.ContainsKey(toast.Id)) return;

        // Only the Id is captured so the tick does not hold on to this ToastEntry snapshot.
        var id = toast.Id;
        var timer = DispatcherQueue.CreateTimer();
        timer.Interval = life;
        timer.IsRepeating = false;
        timer.Tick += (sender, _) =>
        {
            sender.Stop();
            // The entry is removed before Dismiss so a Rebuild triggered by the dismissal finds no
            // timer for this Id left to stop.
            _expireTimers.Remove(id);
            ToastNotificationService.Dismiss(id);
        };
        _expireTimers[id] = timer;
        timer.Start();
    }

    /// <summary>
    /// Creates the outer card shell; the Id in Tag is what Card_Tapped reads back, and the inner
    /// content comes from UpdateCard.
    /// </summary>
    private Border BuildCard(ToastEntry toast)
    {
        var card = new Border
        {
            Background = new SolidColorBrush(Color.FromArgb(0xEE, 0x14, 0x14, 0x28)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(14, 10, 14, 12),
            MinWidth = 260,
            MaxWidth = 360,
            Tag = toast.Id,
        };
        card.Tapped += Card_Tapped;
        card.Loaded += Card_Loaded;
        UpdateCard(card, toast);
        return card;
    }

    /// <summary>
    /// Unsubscribing makes the entrance animation play only on the card's first load, not each time
    /// it is re-inserted or loaded again.
    /// </summary>
    private static void Card_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement card)
        {
            card.Loaded -= Card_Loaded;
            AnimateIn(card);
        }
    }

    /// <summary>
    /// Refreshes a card for a newer snapshot of its toast: an in-place update when the existing
    /// content fits, otherwise a full rebuild of the content.
    /// </summary>
    private static void UpdateCard(Border card, ToastEntry toast)
    {
        card.BorderBrush = new SolidColorBrush(Color.FromArgb(0x44, 0xFF, 0xFF, 0xFF));
        if (TryUpdateCardContent(card, toast)) return; // live-update in place (progress bar) without rebuilding the row

        // Replacing the child also replaces the ToastCardState in its Tag, so later updates target
        // the new controls.
        card.Child = BuildCardContent(toast);
    }

    /// <summary>True when the card already shows this toast's shape (progress vs info, same severity) and its content/progress
    /// elements were updated in place — skips recreating 4-6 chrome elements per Report tick, which matters when a
    /// progress toast updates many times per second (e.g. a fast download).</summary>
    private static bool TryUpdateCardContent(Border card, ToastEntry toast)
    {
        // Cards whose child has no ToastCardState tag fall through to a full rebuild.
        if (card.Child is not Grid { Tag: ToastCardState state }) return false;
        var hasCancellation = toast.CancellationAction != null;
        if (state.IsProgress != toast.IsProgress || state.HasCancellation != hasCancellation || state.Severity != toast.Severity) return false;

        // The title control only exists when the toast had a title at build time; otherwise this
        // update leaves the title hidden.
        if (state.TitleText is not null) state.TitleText.Text = toast.Title;
        state.MessageText.Text = toast.Message;
        state.MessageText.Visibility = string.IsNullOrWhiteSpace(toast.Message) ? Visibility.Collapsed : Visibility.Visible;
        if (state.ProgressBar is not null)
        {
            state.ProgressBar.IsIndeterminate = toast.IsIndeterminate;
            // A null progress value keeps the bar where it was, e.g. a bar at 0.4 stays at 0.4
            // when a report carries only a new label.
            state.ProgressBar.Value = toast.ProgressValue ?? state.ProgressBar.Value;
        }
        if (state.ProgressLabelText is not null)
        {
            state.ProgressLabelText.Text = toast.ProgressLabel ?? "";
            state.ProgressLabelText.Visibility = string.IsNullOrWhiteSpace(toast.ProgressLabel) ? Visibility.Collapsed : Visibility.Visible;
        }
        return true;
    }

    /// <summary>
    /// Lays out three columns: a severity icon or progress ring, the text stack, and a close or
    /// cancel button, and records the controls it made in the Grid's Tag for in-place updates.
    /// </summary>
    private static UIElement BuildCardContent(ToastEntry toast)
    {
        var accent = AccentColors[toast.Severity];
        var content = new Grid { Margin = new Thickness(0), RequestedTheme = ElementTheme.Dark };
        content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        content.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        FrameworkElement leading;
        if (!toast.IsProgress)
        {
            leading = new FontIcon
            {
                Glyph = SeverityIcons[toast.Severity],
                FontSize = 16,
                Foreground = new SolidColorBrush(accent),
                Margin = new Thickness(0, 0, 10, 0),
                VerticalAlignment = VerticalAlignment.Top,
            };
        }
        else
        {
            leading = new ProgressRing
            {
                IsActive = true,
                Width = 18,
                Height = 18,
                Foreground = new SolidColorBrush(accent),
                Margin = new Thickness(0, 0, 10, 0),
                VerticalAlignment = VerticalAlignment.Top,
            };
        }
        Grid.SetColumn(leading, 0);
        content.Children.Add(leading);

        var stack = new StackPanel { Spacing = 2 };
        Grid.SetColumn(stack, 1);
        TextBlock? titleText = null, messageText, progressLabelText = null;
        ProgressBar? progressBar = null;
        if (!string.IsNullOrWhiteSpace(toast.Title))
        {
            titleText = new TextBlock
            {
                Text = toast.Title,
                FontSize = 13,
                FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(Colors.White),
                TextWrapping = TextWrapping.Wrap,
            };
            stack.Children.Add(titleText);
        }
        // The message block is always created, collapsed when empty, so TryUpdateCardContent can
        // show it if a later update adds text.
        messageText = new TextBlock
        {
            Text = toast.Message,
            FontSize = 12,
            Foreground = new SolidColorBrush(Colors.White),
            TextWrapping = TextWrapping.Wrap,
            Visibility = string.IsNullOrWhiteSpace(toast.Message) ? Visibility.Collapsed : Visibility.Visible,
        };
        stack.Children.Add(messageText);
        if (toast.IsProgress)
        {
            // Range 0 to 1, so ProgressValue is read as a fraction; a missing value starts the bar
            // at 0.
            progressBar = new ProgressBar
            {
                Minimum = 0,
                Maximum = 1,
                Height = 4,
                Margin = new Thickness(0, 8, 0, 0),
                IsIndeterminate = toast.IsIndeterminate,
                Value = toast.ProgressValue ?? 0,
                Foreground = new SolidColorBrush(accent),
                Background = new SolidColorBrush(Color.FromArgb(0x33, 0xFF, 0xFF, 0xFF)),
            };
            stack.Children.Add(progressBar);
            progressLabelText = new TextBlock
            {
                Text = toast.ProgressLabel ?? "",
                FontSize = 11,
                Foreground = new SolidColorBrush(Color.FromArgb(0xCC, 0xFF, 0xFF, 0xFF)),
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 2, 0, 0),
                Visibility = string.IsNullOrWhiteSpace(toast.ProgressLabel) ? Visibility.Collapsed : Visibility.Visible,
            };
            stack.Children.Add(progressLabelText);
        }
        content.Children.Add(stack);

        // Progress toasts get a cancel button only when they have a cancellation action; a
        // progress toast without one gets no button at all in column 2.
        if (toast.IsProgress && toast.CancellationAction != null)
        {
            var cancelBtn = new Button
            {
                Content = new FontIcon { Glyph = "\uE711", FontSize = 11 }, // Cancel
                Background = new SolidColorBrush(Colors.Transparent),
                Foreground = new SolidColorBrush(Color.FromArgb(0xCC, 0xFF, 0xFF, 0xFF)),
                BorderThickness = new Thickness(0),
                Padding = new Thickness(4),
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(8, 0, 0, 0),
                Tag = toast.Id,
            };
            ToolTipService.SetToolTip(cancelBtn, "Abbrechen");
            // Marking Tapped handled stops it bubbling to the card, whose tap handler would
            // otherwise dismiss the toast as well.
            cancelBtn.Tapped += (_, e) => e.Handled = true;
            cancelBtn.Click += CancelButton_Click;
            Grid.SetColumn(cancelBtn, 2);
            content.Children.Add(cancelBtn);
        }
        else if (!toast.IsProgress)
        {
            var closeBtn = new Button
            {
                Content = new FontIcon { Glyph = "\uE711", FontSize = 11 }, // Cancel
                Background = new SolidColorBrush(Colors.Transparent),
                Foreground = new SolidColorBrush(Color.FromArgb(0xCC, 0xFF, 0xFF, 0xFF)),
                BorderThickness = new Thickness(0),
                Padding = new Thickness(4),
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(8, 0, 0, 0),
                Tag = toast.Id,
            };
            closeBtn.Tapped += (_, e) => e.Handled = true;
            closeBtn.Click += CloseButton_Click;
            Grid.SetColumn(closeBtn, 2);
            content.Children.Add(closeBtn);
        }

        // The same fields TryUpdateCardContent compares, so a change of kind, severity or
        // cancellation forces a rebuild.
        content.Tag = new ToastCardState(toast.IsProgress, toast.CancellationAction != null, toast.Severity, titleText, messageText, progressBar, progressLabelText);
        return content;
    }

    /// <summary>State read back off a card's content Grid.Tag so live updates can mutate the same controls in place —
    /// only valid while the card's shape (progress vs info, has-cancel, severity) and the control identities stay the same.</summary>
    private sealed record ToastCardState(
        bool IsProgress,
        bool HasCancellation,
        ToastSeverity Severity,
        TextBlock? TitleText,
        TextBlock MessageText,
        ProgressBar? ProgressBar,
        TextBlock? ProgressLabelText);

    /// <summary>
    /// A tap anywhere on a non-progress card dismisses it; an Id no longer in Current is still
    /// passed to Dismiss.
    /// </summary>
    private static void Card_Tapped(object sender, TappedRoutedEventArgs e)
    {
        if (sender is not Border { Tag: int id }) return;
        var toast = ToastNotificationService.Current.FirstOrDefault(t => t.Id == id);
        if (toast != null && toast.IsProgress) return; // info/success/etc. tap dismisses; progress needs its cancel button / manual dismiss
        ToastNotificationService.Dismiss(id);
    }

    private static void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not Button { Tag: int id }) return;
        ToastNotificationService.Dismiss(id);
    }

    /// <summary>
    /// Looks the toast up again by Id so Cancel receives the service's current entry; a toast that
    /// is already gone is ignored.
    /// </summary>
    private static void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not Button { Tag: int id }) return;
        var toast = ToastNotificationService.Current.FirstOrDefault(t => t.Id == id);
        if (toast != null) ToastNotificationService.Cancel(toast);
    }

    /// <summary>
    /// Slides the card up 20 pixels over 220 ms while fading it in over 180 ms.
    /// </summary>
    private static void AnimateIn(UIElement element)
    {
        // The transform must exist before Begin because the animation's property path targets
        // TranslateTransform.Y on it, and starting at opacity 0 avoids a visible frame before the
        // animation starts.
        element.RenderTransform = new TranslateTransform { Y = 20 };
        element.Opacity = 0;
        var storyboard = new Storyboard();
        var slide = new DoubleAnimation { From = 20, To = 0, Duration = TimeSpan.FromMilliseconds(220), EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut } };
        Storyboard.SetTarget(slide, element);
        Storyboard.SetTargetProperty(slide, "(UIElement.RenderTransform).(TranslateTransform.Y)");
        var fade = new DoubleAnimation { From = 0, To = 1, Duration = TimeSpan.FromMilliseconds(180) };
        Storyboard.SetTarget(fade, element);
        Storyboard.SetTargetProperty(fade, "Opacity");
        storyboard.Children.Add(slide);
        storyboard.Children.Add(fade);
        storyboard.Begin();
    }

    private void ApplyPosition(ToastPosition pos)
    {
        // Any value not listed, including the bottom-right case, falls back to bottom right; the
        // 16-pixel margin is applied only on the two edges that meet at the chosen corner.
        var (h, v, margin) = pos switch
        {
            ToastPosition.BottomLeft => (HorizontalAlignment.Left, VerticalAlignment.Bottom, new Thickness(16, 0, 0, 16)),
            ToastPosition.TopRight => (HorizontalAlignment.Right, VerticalAlignment.Top, new Thickness(0, 16, 16, 0)),
            ToastPosition.TopLeft => (HorizontalAlignment.Left, VerticalAlignment.Top, new Thickness(16, 16, 0, 0)),
            _ => (HorizontalAlignment.Right, VerticalAlignment.Bottom, new Thickness(0, 0, 16, 16)),
        };
        _list.HorizontalAlignment = h;
        _list.VerticalAlignment = v;
        _list.Margin = margin;
    }
}
