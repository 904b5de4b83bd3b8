using System.Runtime.CompilerServices;
using Microsoft.UI.Composition;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using drarenix.Tools;

namespace drarenix.Tools;

/// <summary>
/// Screen corner where a toast is shown; BottomRight is the default value as the first member.
/// </summary>
public enum ToastPosition
{
    BottomRight,
    BottomLeft,
    TopRight,
    TopLeft
}

/// <summary>
/// How serious a toast message is, from Info up to Error.
/// </summary>
public enum ToastSeverity
{
    Info,
    Success,
    Warning,
    Error
}
