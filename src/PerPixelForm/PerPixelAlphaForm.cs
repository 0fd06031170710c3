/*
 * Shows a 32-bit ARGB bitmap as a borderless layered window with per-pixel transparency. SetBitmap
 * turns the bitmap into a GDI bitmap, selects it into a memory DC compatible with the screen and
 * passes it to UpdateLayeredWindow at the form's current position, then releases the native
 * handles in the finally block. The CreateParams override adds the layered extended style that
 * UpdateLayeredWindow needs, so it is set when the handle is created.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using PerPixelForm;

namespace PerPixelForm {
	public class PerPixelAlphaForm : Form {
		public PerPixelAlphaForm() {
			// set borderstyle to None so we don't see borders/titlebar 
			this.FormBorderStyle = FormBorderStyle.None;
		}

		public void SetBitmap(Bitmap bitmap) {
			SetBitmap(bitmap, 255);
		}

		public void SetBitmap(Bitmap bitmap, byte opacity) {
			if(bitmap.PixelFormat != PixelFormat.Format32bppArgb) {
				throw new System.ApplicationException("The bitmap must be 32ppp with alpha-channel.");
			}

			IntPtr screenDc = Win32.GetDC(IntPtr.Zero);
			IntPtr memDc = Win32.CreateCompatibleDC(screenDc);
			IntPtr hBitmap = IntPtr.Zero;
			IntPtr hOldBitmap = IntPtr.Zero;

			try {
				hBitmap = bitmap.GetHbitmap(Color.FromArgb(0));
				hOldBitmap = Win32.SelectObject(memDc, hBitmap);

				Win32.Size newSize = new Win32.Size(bitmap.Width, bitmap.Height);
				Win32.Point sourceLocation = new Win32.Point(0, 0);
				Win32.Point newLocation = new Win32.Point(this.Left, this.Top);
				Win32.BLENDFUNCTION blend = new Win32.BLENDFUNCTION();
				blend.BlendOp = Win32.AC_SRC_OVER; // only works with 32-bit RGBA bitmaps
				blend.BlendFlags = 0;			   // must be zero
				// This value scales each pixel's own alpha: the 255 passed by the one-argument
				// overload keeps the image as drawn, and lower values fade all of it.
				blend.SourceConstantAlpha = opacity;
				blend.AlphaFormat = Win32.AC_SRC_ALPHA;

				Win32.UpdateLayeredWindow(this.Handle, screenDc,
					ref newLocation, ref newSize,
					memDc, ref sourceLocation,
					0, ref blend, Win32.ULW_ALPHA);
			}
			finally {
				Win32.ReleaseDC(IntPtr.Zero, screenDc);
				if(hBitmap != IntPtr.Zero) {
					// The old bitmap is selected back into the memory DC before the GDI bitmap is
					// deleted, because DeleteObject does not free a bitmap that is still selected
					// into a DC.
					Win32.SelectObject(memDc, hOldBitmap);
					Win32.DeleteObject(hBitmap);
				}
				Win32.DeleteDC(memDc);
			}
		}

		protected override CreateParams CreateParams {
			get {
				CreateParams cp = base.CreateParams;
				cp.ExStyle |= 0x00080000; // WS_EX_LAYERED
				return cp;
			}
		}
	}
}
