using System;

namespace drarenix.PCList.Helper
{
    /// <summary>
    /// Implemented by any tab hosting surface.
    /// One instance corresponds to one open tab.
    /// </summary>
    public interface ITabHostControl : IDisposable
    {
        /// <summary>Short label shown in the tab header.</summary>
        string Label { get; }

        /// <summary>Move/resize the hosted external window within its container.</summary>
        void Resize(int x, int y, int w, int h);

        /// <summary>
        /// Make the hosted window visible. Called when the tab becomes the active one.
        /// </summary>
        void Show();

        /// <summary>
        /// Hide the hosted window without disposing it.
        /// Called when switching away from a tab.
        /// </summary>
        void Hide();
    }
}
