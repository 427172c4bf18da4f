using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace RenbeTra.SmartFieldPackEditor
{
    /// <summary>
    /// The Windows API calls of the controls. The text helpers work on a Graphics through
    /// TextRenderer, whose TextFormatFlags have the values of the DT_* flags.
    /// </summary>
    internal static class Win32Calls
    {
        public const int DT_CENTER = 0x0001;
        public const int DT_VCENTER = 0x0004;
        public const int DT_SINGLELINE = 0x0020;
        public const int DT_RTLREADING = 0x00020000;

        public const int WM_SETREDRAW = 0x000B;
        public const int WM_NCCALCSIZE = 0x0083;
        public const int WM_NCPAINT = 0x0085;
        public const int WM_LBUTTONDOWN = 0x0201;
        public const int WM_LBUTTONUP = 0x0202;

        public const int RDW_INVALIDATE = 0x0001;
        public const int RDW_UPDATENOW = 0x0100;

        public const int SWP_NOSIZE = 0x0001;
        public const int SWP_NOMOVE = 0x0002;
        public const int SWP_NOZORDER = 0x0004;
        public const int SWP_NOACTIVATE = 0x0010;
        public const int SWP_FRAMECHANGED = 0x0020;

        public enum DrawTextParameters
        {
            DT_CENTER = 0x0001,
            DT_RIGHT = 0x0002,
            DT_VCENTER = 0x0004,
            DT_SINGLELINE = 0x0020,
            DT_RTLREADING = 0x00020000,
        }

        [Flags]
        public enum DeviceContextValues : uint
        {
            Window = 0x00000001,
            IntersectRgn = 0x00000080,
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        /// <summary>
        /// The native layout: three rectangles, then a pointer to a WINDOWPOS.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct NCCALCSIZE_PARAMS
        {
            public RECT rgrc0;
            public RECT rgrc1;
            public RECT rgrc2;
            public IntPtr lppos;
        }

        /// <summary>
        /// The message a WH_CALLWNDPROC hook receives, in the native order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct CWPSTRUCT
        {
            public IntPtr lParam;
            public IntPtr wParam;
            public uint message;
            public IntPtr hwnd;
        }

        public delegate IntPtr HookProc(int code, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Draws the text in the rectangle with the DT_* flags and, as DrawText does, no padding,
        /// inside the clipping of the Graphics; returns the height of the text.
        /// </summary>
        public static int DrawText(Graphics graphics, string text, ref Rectangle rect, Font font, Color color, int flags)
        {
            TextFormatFlags format = (TextFormatFlags)flags | TextFormatFlags.NoPadding | TextFormatFlags.PreserveGraphicsClipping | TextFormatFlags.PreserveGraphicsTranslateTransform;
            TextRenderer.DrawText(graphics, text, font, rect, color, format);
            return TextRenderer.MeasureText(graphics, text, font, rect.Size, format).Height;
        }

        /// <summary>
        /// Size of the text on one line, without padding or prefix characters.
        /// </summary>
        public static Size GetTextExtent(Graphics graphics, string text, Font font)
        {
            return TextRenderer.MeasureText(graphics, text, font, new Size(int.MaxValue, int.MaxValue), TextFormatFlags.SingleLine | TextFormatFlags.NoPadding | TextFormatFlags.NoPrefix);
        }

        /// <summary>
        /// Size of the text, with no maximum extent: every character fits, and the extent of the
        /// last one is the width of the whole text.
        /// </summary>
        public static Size GetTextExtentExt(Graphics graphics, string text, Font font, out int fit, out int dx)
        {
            Size size = GetTextExtent(graphics, text, font);
            fit = text == null ? 0 : text.Length;
            dx = size.Width;
            return size;
        }

        public static void SetClippingRect(Graphics graphics, Rectangle rect)
        {
            graphics.SetClip(rect);
        }

        public static void ResetClippingRect(Graphics graphics)
        {
            graphics.ResetClip();
        }

        /// <summary>
        /// Low word from low, high word from high.
        /// </summary>
        public static int MakeLong(int low, int high)
        {
            return (high << 16) | (low & 0xFFFF);
        }

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, int flags);

        [DllImport("user32.dll")]
        public static extern bool RedrawWindow(IntPtr hWnd, IntPtr lprcUpdate, IntPtr hrgnUpdate, uint flags);

        [DllImport("user32.dll")]
        public static extern IntPtr GetWindowDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern IntPtr GetDCEx(IntPtr hWnd, IntPtr hrgnClip, DeviceContextValues flags);

        [DllImport("user32.dll")]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("user32.dll")]
        public static extern bool GetWindowRect(IntPtr hWnd, ref RECT rect);

        [DllImport("user32.dll")]
        public static extern short GetKeyState(int virtualKey);

        [DllImport("user32.dll")]
        public static extern bool IsChild(IntPtr hWndParent, IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern int MsgWaitForMultipleObjects(int count, IntPtr handles, bool waitAll, int milliseconds, int wakeMask);

        [DllImport("user32.dll")]
        public static extern int GetWindowThreadProcessId(HandleRef hWnd, out int processId);

        [DllImport("kernel32.dll")]
        public static extern int GetCurrentThreadId();

        [DllImport("user32.dll")]
        public static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hMod, int dwThreadId);

        [DllImport("user32.dll")]
        public static extern IntPtr CallNextHookEx(HandleRef hhk, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern bool UnhookWindowsHookEx(HandleRef hhk);
    }
}
