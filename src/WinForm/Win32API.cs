/*
 * Declares native window functions from user32 and dwmapi and wraps them in helpers for borderless
 * forms. The helpers flash the taskbar button, start a window drag, add a frame shadow, extend the
 * glass frame over the client area and turn on blur behind a window. They take a window handle and
 * call the imports directly; EnableBlur marshals an accent structure to unmanaged memory for the
 * duration of one call.
 */
namespace Jalbetor.WinForm
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    public static class Win32API
    {
        /// <summary>
        /// MoveControl sends SC_MOVE plus HTCAPTION as the WM_SYSCOMMAND wParam.
        /// </summary>
        public const int HTCAPTION = 2;
        private const string dwmapi = "dwmapi";
        private const string user32 = "user32";
        public const int SC_MOVE = 0xf010;
        public const int WM_SYSCOMMAND = 0x112;
        [DllImport("user32.dll")]
        private static extern bool FlashWindow(IntPtr handle, bool bInvert);
        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();
        [DllImport("user32.dll")]
        public static extern bool SendMessage(IntPtr hwnd, int wMsg, int wParam, int lParam);

        /// <summary>
        /// MARGINS fields are in left, right, top, bottom order, matching the native layout.
        /// </summary>
        [DllImport("dwmapi.dll")]
        public static extern int DwmExtendFrameIntoClientArea(IntPtr hWnd, ref MARGINS pMarInset);
        [DllImport("dwmapi.dll")]
        public static extern int DwmSetWindowAttribute(IntPtr hwnd, int attr, ref int attrValue, int attrSize);
        [DllImport("dwmapi.dll")]
        public static extern int DwmIsCompositionEnabled(ref int pfEnabled);

        /// <summary>
        /// Sequential layout keeps the four fields in the order SetWindowCompositionAttribute reads
        /// them. EnableBlur sets only AccentState, and the rest stay zero.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct AccentPolicy
        {
            public AccentState AccentState;
            public int AccentFlags;
            public int GradientColor;
            public int AnimationId;
        }

        internal enum AccentState
        {
            ACCENT_DISABLED = 0,
            ACCENT_ENABLE_GRADIENT = 1,
            ACCENT_ENABLE_TRANSPARENTGRADIENT = 2,
            ACCENT_ENABLE_BLURBEHIND = 3,
            ACCENT_INVALID_STATE = 4
        }

        public struct MARGINS
        {
            public int leftWidth;
            public int rightWidth;
            public int topHeight;
            public int bottomHeight;
        }
        internal enum WindowCompositionAttribute
        {
            WCA_ACCENT_POLICY = 19
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct WindowCompositionAttributeData
        {
            public WindowCompositionAttribute Attribute;
            public IntPtr Data;
            public int SizeOfData;
        }
        /// <summary>
        /// 任务栏闪烁
        /// </summary>
        /// <param name="dlg"></param>
        /// <param name="flash"></param>
        public static void WindowFlash(this Form dlg, bool flash = true)
        {
            // Calls FlashWindow once with the given flag; because this is an extension, a form can
            // call this.WindowFlash().
            Win32API.FlashWindow(dlg.Handle, flash);
        }

        /// <summary>
        /// Declared LEFT, RIGHT, TOP, BOTTOM so it matches MARGINS in layout and can be passed to
        /// DwmExtendFrameIntoClientArea through Transparency.
        /// </summary>
        public struct RECT
        {
            public int LEFT, RIGHT, TOP, BOTTOM;
        }
        /// <summary>
        /// Second imports of DwmIsCompositionEnabled and DwmExtendFrameIntoClientArea with void
        /// returns, used by SetTransparency; their HRESULT is discarded.
        /// </summary>
        [DllImport("dwmapi", EntryPoint = "DwmIsCompositionEnabled")]
        internal static extern void isUsedAero(ref int pfEnabled);
        [DllImport("dwmapi", EntryPoint = "DwmExtendFrameIntoClientArea")]
        internal static extern void Transparency(IntPtr handle, ref RECT rect);

        [DllImport("user32.dll")]
        internal static extern int SetWindowCompositionAttribute(IntPtr hwnd, ref WindowCompositionAttributeData data);

        /// <summary>
        /// 注册移动
        /// </summary>
        /// <param name="handle"></param>
        public static void MoveControl(IntPtr handle)
        {
            // Mouse capture is released first so the system move loop started by the message can
            // track the mouse.
            ReleaseCapture();
            SendMessage(handle, WM_SYSCOMMAND, SC_MOVE + HTCAPTION, 0);
        }
        /// <summary>
        /// 设置阴影效果
        /// </summary>
        /// <param name="handle"></param>
        public static void SetShadowWithForm(IntPtr handle)
        {
            int attrValue = 2;
            // The attribute id and value here are not named anywhere in this code, and the return
            // value is ignored.
            DwmSetWindowAttribute(handle, 2, ref attrValue, 4);
            // One-pixel margins on every side extend the frame just into the client area.
            MARGINS margins = new MARGINS()
            {
                bottomHeight = 1,
                leftWidth = 1,
                rightWidth = 1,
                topHeight = 1
            };
            DwmExtendFrameIntoClientArea(handle, ref margins);

        }
        public static void SetTransparency(IntPtr handle)
        {
            int i = 0;
            isUsedAero(ref i);
            // isUsedAero writes a nonzero value when composition is on; when it is off, the method
            // returns without changing the window.
            if (i < 1) return;
            Win32API.RECT _rect;
            // Setting all margins to -1 extends the frame across the entire client area.
            _rect.LEFT = _rect.TOP = _rect.BOTTOM = _rect.RIGHT = -1;
            Win32API.Transparency(handle, ref _rect);
        }
        /// <summary>
        /// 冻结玻璃效果
        /// </summary>
        /// <param name="handle"></param>
        public static void EnableFrostedGlass(IntPtr handle)
        {
            Win32API.EnableBlur(handle);
        }

        /// <summary>
        /// 模糊玻璃效果
        /// </summary>
        /// <param name="handle"></param>
        internal static void EnableBlur(IntPtr handle)
        {
            var accent = new AccentPolicy();
            // Marshal.SizeOf gives the unmanaged size of four 4-byte fields, 16 bytes, which is
            // also passed as SizeOfData.
            var accentStructSize = Marshal.SizeOf(accent);
            accent.AccentState = AccentState.ACCENT_ENABLE_BLURBEHIND;

            // The unmanaged copy lives only for the SetWindowCompositionAttribute call and is
            // freed right after it; false means no old structure at that address is destroyed
            // first.
            var accentPtr = Marshal.AllocHGlobal(accentStructSize);
            Marshal.StructureToPtr(accent, accentPtr, false);

            var data = new WindowCompositionAttributeData();
            data.Attribute = WindowCompositionAttribute.WCA_ACCENT_POLICY;
            data.SizeOfData = accentStructSize;
            data.Data = accentPtr;

            SetWindowCompositionAttribute(handle, ref data);

            Marshal.FreeHGlobal(accentPtr);
        }
    }
}
