using System.Runtime.InteropServices;

namespace drarenix.PCList.Helper
{
    /// <summary>Win32 RECT, used by the OLE in-place interfaces and GetClientRect.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct RECT
    {
        public int left, top, right, bottom;

        public RECT(int left, int top, int right, int bottom)
        {
            this.left   = left;
            this.top    = top;
            this.right  = right;
            this.bottom = bottom;
        }
    }
}
