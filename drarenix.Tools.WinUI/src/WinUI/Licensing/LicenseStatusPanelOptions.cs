using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;

namespace drarenix.Tools.WinUI.Licensing;

/// <summary>
/// Styling and behavior options for <see cref="LicenseStatusPanel"/>. Unset values keep the panel's defaults.
/// </summary>
public sealed class LicenseStatusPanelOptions
{
    /// <summary>Outer padding around both the header and the card area; <see langword="null"/> = keep panel default.</summary>
    public Thickness? Padding { get; set; }
    /// <summary>Background for the panel canvas; <see langword="null"/> = keep panel default.</summary>
    public Brush? Background { get; set; }
    /// <summary>Background brush for the inner card area; <see langword="null"/> = keep panel default.</summary>
    public Brush? CardBackground { get; set; }
    /// <summary>Border brush of the inner card; <see langword="null"/> = keep panel default.</summary>
    public Brush? CardBorderBrush { get; set; }
    /// <summary>Padding inside the inner card; <see langword="null"/> = keep panel default.</summary>
    public Thickness? CardPadding { get; set; }
    /// <summary>Corner radius of the inner card; <see langword="null"/> = keep panel default.</summary>
    public CornerRadius? CardCornerRadius { get; set; }

    /// <summary>Foreground applied to text and button content; <see langword="null"/> = theme default.</summary>
    public Brush? Foreground { get; set; }
    /// <summary>Secondary text foreground; <see langword="null"/> = theme default.</summary>
    public Brush? SecondaryForeground { get; set; }

    /// <summary>Background for the input text boxes; <see langword="null"/> = theme default.</summary>
    public Brush? InputBackground { get; set; }
    /// <summary>Foreground for the input text boxes; <see langword="null"/> = theme default.</summary>
    public Brush? InputForeground { get; set; }
    /// <summary>Border brush for the input text boxes; <see langword="null"/> = theme default.</summary>
    public Brush? InputBorderBrush { get; set; }

    /// <summary>Background for the standard buttons; <see langword="null"/> = theme default.</summary>
    public Brush? ButtonBackground { get; set; }
    /// <summary>Foreground (text) for the standard buttons; <see langword="null"/> = theme default.</summary>
    public Brush? ButtonForeground { get; set; }

    /// <summary>Background for the accent buttons; <see langword="null"/> = theme default.</summary>
    public Brush? AccentButtonBackground { get; set; }
    /// <summary>Foreground (text) for the accent buttons; <see langword="null"/> = theme default.</summary>
    public Brush? AccentButtonForeground { get; set; }

    /// <summary>Maximum width of the inner card (in device-independent pixels); caps long-line readability. Default 900.</summary>
    public double MaxContentWidth { get; set; } = 900;
}
