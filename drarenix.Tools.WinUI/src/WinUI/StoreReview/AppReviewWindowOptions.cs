using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace drarenix.Tools.WinUI.StoreReview;

// ============================================================
//  Options
// ============================================================

/// <summary>
/// Window chrome + theming options for the store review window. Keeps
/// WinUI-specific brush types out of the cross-platform shared code.
/// </summary>
public sealed class AppReviewWindowOptions
{
    public string Title { get; set; }

    /// <summary>
    /// Width and Height are the window size; MaxContentWidth caps the card inside it.
    /// </summary>
    public int Width { get; set; } = 560;
    public int Height { get; set; } = 640;

    /// <summary>Widest the content card will grow to.</summary>
    public double MaxContentWidth { get; set; } = 520;

    /// <summary>Height of the message preview / notes scroll area.</summary>
    public double BodyHeight { get; set; } = 120;

    /// <summary>
    /// Default follows the app or system theme.
    /// </summary>
    public ElementTheme RequestedTheme { get; set; } = ElementTheme.Default;

    /// <summary>Title bar background in full ARGB (e.g. <c>Windows.UI.Color.FromArgb(255,30,30,30)</c>); null = WinUI default.</summary>
    public Windows.UI.Color? TitleBarBackground { get; set; }

    /// <summary>Title bar caption/button color in full ARGB; null = WinUI default.</summary>
    public Windows.UI.Color? TitleBarForeground { get; set; }

    // ---- Page ----
    public Brush WindowBackground { get; set; }

    // ---- Content card ----
    public Brush CardBackground { get; set; }
    /// <summary>
    /// Brush, thickness and corner properties left null mean the window's own default for that
    /// element.
    /// </summary>
    public Brush CardBorderBrush { get; set; }
    public Thickness? CardPadding { get; set; }
    public CornerRadius? CardCornerRadius { get; set; }

    // ---- Text ----
    public Brush Foreground { get; set; }
    /// <summary>
    /// Secondary text such as hints or captions, separate from the main Foreground.
    /// </summary>
    public Brush SecondaryForeground { get; set; }
    /// <summary>
    /// Color for the rating stars, kept apart from text color.
    /// </summary>
    public Brush StarForeground { get; set; }

    // ---- Inputs ----
    public Brush InputBackground { get; set; }
    public Brush InputForeground { get; set; }
    public Brush InputBorderBrush { get; set; }

    // ---- Footer buttons ----
    public Brush CancelButtonBackground { get; set; }
    public Brush CancelButtonForeground { get; set; }
    /// <summary>
    /// Submit and Cancel are styled independently so the primary action can stand out.
    /// </summary>
    public Brush SubmitButtonBackground { get; set; }
    public Brush SubmitButtonForeground { get; set; }
}
