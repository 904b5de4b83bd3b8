/*
 * A narrow control, 5 pixels wide, that shows the west-east resize cursor over itself. While the
 * pointer is over it, its FillArea background turns translucent gray. The handlers here only
 * change how it looks; they move or resize nothing.
 */
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using drarenix.PCList.Classes;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace drarenix.PCList.UI;

public sealed partial class ResizeHandle : UserControl
{
    public ResizeHandle()
    {
        InitializeComponent();

        Width = 5;
        ProtectedCursor = Microsoft
            .UI.Input.InputSystemCursor.Create(Microsoft.UI.Input.InputSystemCursorShape.SizeWestEast);

        // Alpha 50 of 255 gives a faint gray tint. Pointer exit sets the background back to
        // transparent, so the tint lasts only while the pointer is over the handle.
        PointerEntered += (_, _) =>
            FillArea.Background = new SolidColorBrush(
                Windows.UI.Color.FromArgb(50, 128, 128, 128));

        PointerExited += (_, _) =>
            FillArea.Background = new SolidColorBrush(Microsoft.UI.Colors.Transparent);
    }
}
