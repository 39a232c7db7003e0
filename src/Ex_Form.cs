using System;
using System.Windows.Forms;

namespace SharpExModule
{
    public static class Ex_Form
    {
        /// <summary>
        /// The region spans from the window's top-left to controlsWidth by controlsHeight.
        /// roundWidth and roundHeight size the corner ellipses.
        /// </summary>
        public static void ControlsRounded(IntPtr hwnd, int controlsWidth, int controlsHeight, int roundWidth, int roundHeight)
        {
            IntPtr ptr = Ex_WinDllApi.CreateRoundRectRgn(0, 0, controlsWidth, controlsHeight, roundWidth, roundHeight);
            // Once SetWindowRgn succeeds the window owns the region; only a refused one is deleted.
            if (Ex_WinDllApi.SetWindowRgn(hwnd, ptr, true) == 0)
                Ex_WinDllApi.DeleteObject(ptr);
        }

        public static void PerformDelegate(Control controls, Action action)
        {
            // Invoke runs action on the thread that owns the control's handle and blocks until it
            // returns. Its exceptions reach the caller.
            controls.Invoke(new EventHandler((x, y) => { action(); }));
        }
    }
}
