using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace drarenix.PCList.Helper
{
    /// <summary>
    /// Container-side OLE client site, handed to IOleObject.SetClientSite and DoVerb.
    /// The vtable slot order is fixed by COM/OLE and cannot be changed.
    /// </summary>
    [ComImport]
    [Guid("00000118-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IOleClientSite
    {
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SaveObject();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetMoniker(int dwAssign, int dwWhichMoniker,
            [MarshalAs(UnmanagedType.Interface)] out object? ppmk);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetContainer([MarshalAs(UnmanagedType.Interface)] out object? ppContainer);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int ShowObject();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int OnShowWindow([MarshalAs(UnmanagedType.Bool)] bool fShow);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int RequestNewObjectLayout();
    }

    /// <summary>
    /// Object-side OLE in-place interface (IOleWindow's two slots first); the site uses it to
    /// move the control within its container. Slots after SetObjectRects are not called.
    /// </summary>
    [ComImport]
    [Guid("00000113-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IOleInPlaceObject
    {
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetWindow(out nint phwnd);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int ContextSensitiveHelp([MarshalAs(UnmanagedType.Bool)] bool fEnterMode);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int InPlaceDeactivate();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int UIDeactivate();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetObjectRects(ref RECT lprcPosRect, ref RECT lprcClipRect);
    }
}
