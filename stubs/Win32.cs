// Stand-in for the Windows API (user32 and gdi32) that PerPixelAlphaForm calls, which this host
// lacks. Only the called members are here. A device context is a number that remembers the bitmap
// selected into it; UpdateLayeredWindow places and sizes the window and shows that bitmap in it.
// There is no per-pixel blending with the desktop: transparent parts show the window's back colour.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PerPixelForm {
	public class Win32 {
		public const byte AC_SRC_OVER = 0x00;
		public const byte AC_SRC_ALPHA = 0x01;
		public const Int32 ULW_ALPHA = 0x02;

		public struct Size {
			public Int32 cx;
			public Int32 cy;
			public Size(Int32 cx, Int32 cy) { this.cx = cx; this.cy = cy; }
		}

		public struct Point {
			public Int32 x;
			public Int32 y;
			public Point(Int32 x, Int32 y) { this.x = x; this.y = y; }
		}

		public struct BLENDFUNCTION {
			public byte BlendOp;
			public byte BlendFlags;
			public byte SourceConstantAlpha;
			public byte AlphaFormat;
		}

		// Each device context handed out, with the bitmap selected into it.
		private static Dictionary<IntPtr, IntPtr> dicSelected = new Dictionary<IntPtr, IntPtr>();
		private static Int32 intLastDc = 0;

		private static IntPtr NewDc() {
			IntPtr hDc = new IntPtr(++intLastDc);
			dicSelected[hDc] = IntPtr.Zero;
			return hDc;
		}

		public static IntPtr GetDC(IntPtr hWnd) {
			return NewDc();
		}

		public static Int32 ReleaseDC(IntPtr hWnd, IntPtr hDC) {
			return dicSelected.Remove(hDC) ? 1 : 0;
		}

		public static IntPtr CreateCompatibleDC(IntPtr hDC) {
			return NewDc();
		}

		public static bool DeleteDC(IntPtr hdc) {
			return dicSelected.Remove(hdc);
		}

		public static IntPtr SelectObject(IntPtr hDC, IntPtr hObject) {
			IntPtr hOld;
			dicSelected.TryGetValue(hDC, out hOld);
			dicSelected[hDC] = hObject;
			return hOld;
		}

		// On Mono, GetHbitmap hands out a GDI+ image of its own, which GdipDisposeImage frees.
		[DllImport("gdiplus")]
		private static extern Int32 GdipDisposeImage(IntPtr image);

		public static bool DeleteObject(IntPtr hObject) {
			return GdipDisposeImage(hObject) == 0;
		}

		public static bool UpdateLayeredWindow(IntPtr hwnd, IntPtr hdcDst, ref Point pptDst, ref Size psize, IntPtr hdcSrc, ref Point pprSrc, Int32 crKey, ref BLENDFUNCTION pblend, Int32 dwFlags) {
			Control frm = Control.FromHandle(hwnd);
			IntPtr hBitmap;
			if(frm == null || !dicSelected.TryGetValue(hdcSrc, out hBitmap) || hBitmap == IntPtr.Zero) return false;
			frm.Bounds = new Rectangle(pptDst.x, pptDst.y, psize.cx, psize.cy);
			Image imgOld = frm.BackgroundImage;
			frm.BackgroundImageLayout = ImageLayout.None;
			frm.BackgroundImage = Image.FromHbitmap(hBitmap);
			if(imgOld != null) imgOld.Dispose();
			return true;
		}
	}
}
