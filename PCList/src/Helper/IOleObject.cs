/*
 * Imports the native IOleObject interface by its IID so managed code can drive an embedded OLE
 * object through a runtime callable wrapper. For methods without PreserveSig, the runtime turns a
 * failing HRESULT into an exception, while DoVerb and IsUpToDate return the raw HRESULT.
 * Interfaces not declared here travel as plain object, and the client site travels as
 * IOleClientSite.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace drarenix.PCList.Helper
{
    /// <summary>
    /// Marshalling-oriented declaration of IOleObject.
    /// Several parameters are declared as object/string/int instead of their
    /// native interface or struct types.
    /// The vtable slot ORDER is fixed by the COM specification and must not change.
    /// </summary>
    [ComImport]
    [Guid("00000112-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IOleObject
    {
        /// <summary>
        /// The first declared member maps to vtable slot 3, right after the three IUnknown methods;
        /// inserting or reordering members shifts every later slot and calls the wrong native
        /// function.
        /// </summary>
        void SetClientSite(IOleClientSite pClientSite);

        void GetClientSite(
            [MarshalAs(UnmanagedType.Interface)] out object ppClientSite);

        void SetHostNames(
            [MarshalAs(UnmanagedType.LPWStr)] string szContainerApp,
            [MarshalAs(UnmanagedType.LPWStr)] string szContainerObj);

        void Close(int dwSaveOption);

        void SetMoniker(
            int dwWhichMoniker,
            [MarshalAs(UnmanagedType.Interface)] object pmk);

        void GetMoniker(
            int dwAssign, int dwWhichMoniker,
            [MarshalAs(UnmanagedType.Interface)] out object ppmk);

        void InitFromData(
            [MarshalAs(UnmanagedType.Interface)] object pDataObject,
            [MarshalAs(UnmanagedType.Bool)]      bool   fCreation,
            int dwReserved);

        void GetClipboardData(
            int dwReserved,
            [MarshalAs(UnmanagedType.Interface)] out object ppDataObject);

        /// <summary>
        /// Returns the HRESULT instead of throwing, so the caller must check it; lpmsg and
        /// hwndParent are raw pointer-sized values passed through unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int DoVerb(int iVerb, nint lpmsg, IOleClientSite pActiveSite,
                   int lindex, nint hwndParent, ref RECT lprcPosRect);

        void EnumVerbs([MarshalAs(UnmanagedType.Interface)] out object ppEnumOleVerb);

        void Update();

        /// <summary>
        /// PreserveSig keeps the distinction between S_OK and S_FALSE, both success codes that
        /// exception mapping would not report.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int IsUpToDate();

        void GetUserClassID(out System.Guid pClsid);

        void GetUserType(
            int dwFormOfType,
            [MarshalAs(UnmanagedType.LPWStr)] out string pszUserType);

        void SetExtent(int dwDrawAspect, ref SIZE psizel);

        void GetExtent(int dwDrawAspect, out SIZE psizel);

        void Advise(
            [MarshalAs(UnmanagedType.Interface)] object pAdvSink,
            out int pdwConnection);

        void Unadvise(int dwConnection);

        void EnumAdvise([MarshalAs(UnmanagedType.Interface)] out object ppenumAdvise);

        void GetMiscStatus(int dwAspect, out int pdwStatus);

        void SetColorScheme([MarshalAs(UnmanagedType.Interface)] object pLogpal);
    }
}
