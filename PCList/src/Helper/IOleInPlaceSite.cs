/*
 * Declares the OLE in-place site interface under its IID, along with the frame-info and size
 * structs that it and IOleObject's extent methods exchange with native code. The interface is
 * IUnknown-based, so its first method sits in vtable slot 3. It is ComVisible, so a managed class
 * implementing it can be exposed to native OLE code. Every method uses PreserveSig, meaning an
 * implementation returns its HRESULT directly rather than throwing.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace drarenix.PCList.Helper
{
    /// <summary>Used by IOleInPlaceSite.GetWindowContext.</summary>
    internal struct OLEINPLACEFRAMEINFO
    {
        /// <summary>
        /// Byte size of the structure, following the Win32 convention of a leading size field.
        /// </summary>
        public uint   cb;
        /// <summary>
        /// Marshals as a 4-byte Win32 BOOL so the later field offsets match the native layout.
        /// </summary>
        [MarshalAs(UnmanagedType.Bool)]
        public bool   fMDIApp;
        /// <summary>
        /// Pointer-sized window handle, so the struct layout follows the process bitness.
        /// </summary>
        public nint   hwndFrame;
        public nint   haccel;
        /// <summary>
        /// Number of entries in the accelerator table referenced by haccel.
        /// </summary>
        public uint   cAccelEntries;
    }

    /// <summary>Used by IOleObject.SetExtent / GetExtent.</summary>
    internal struct SIZE { public int cx, cy; }

    /// <summary>
    /// Container-side OLE in-place site.
    /// The vtable slot order is fixed by COM/OLE and cannot be changed.
    /// </summary>
    [ComVisible(true)]
    [Guid("00000119-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IOleInPlaceSite
    {
        // vtable[3]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetWindow(out nint phwnd);

        // vtable[4]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int ContextSensitiveHelp([MarshalAs(UnmanagedType.Bool)] bool fEnterMode);

        // vtable[5]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int CanInPlaceActivate();

        // vtable[6]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int OnInPlaceActivate();

        // vtable[7]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int OnUIActivate();

        // vtable[8]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetWindowContext(
            out nint ppFrame,
            out nint ppDoc,
            ref RECT lprcPosRect,
            ref RECT lprcClipRect,
            ref OLEINPLACEFRAMEINFO lpFrameInfo);

        // vtable[9]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Scroll(SIZE scrollExtant);

        // vtable[10]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int OnUIDeactivate([MarshalAs(UnmanagedType.Bool)] bool fUndoable);

        // vtable[11]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int OnInPlaceDeactivate();

        // vtable[12]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int DiscardUndoState();

        // vtable[13]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int DeactivateAndUndo();

        // vtable[14]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int OnPosRectChange(ref RECT lprcPosRect);
    }
}
