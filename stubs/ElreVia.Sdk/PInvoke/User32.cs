// Stand-in for the host IDE's Win32 wrapper: not the real one. It holds only the members the Trace plug-in
// calls. No Win32 call is made; answers are computed from the managed control behind the handle.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PInvoke
{
	public static class User32
	{
		private const int WM_NCHITTEST = 0x84;
		private const int HTNOWHERE = 0;
		private const int HTCLIENT = 1;
		private const int HTHSCROLL = 6;
		private const int HTVSCROLL = 7;
		private const int HTBORDER = 18;

		/// <summary>
		/// Answers WM_NCHITTEST (lParam: screen x in the low, y in the high 16 bits) for a control of
		/// this process: HTVSCROLL or HTHSCROLL over a shown scroll bar, HTCLIENT inside the client
		/// area, HTBORDER elsewhere in the window and HTNOWHERE outside. Any other message, or a
		/// handle of no control, gives 0.
		/// </summary>
		public static int SendMessage(IntPtr hWnd, int msg, int wParam, uint lParam)
		{
			Control control = Control.FromHandle(hWnd);
			if (control == null || msg != WM_NCHITTEST)
			{
				return 0;
			}
			var point = new Point((short)(lParam & 0xFFFF), (short)((lParam >> 16) & 0xFFFF));
			Rectangle window = control.Parent != null ? control.Parent.RectangleToScreen(control.Bounds) : control.Bounds;
			if (!window.Contains(point))
			{
				return HTNOWHERE;
			}
			var scrollable = control as ScrollableControl;
			if (scrollable != null && scrollable.VerticalScroll.Visible
				&& point.X >= window.Right - SystemInformation.VerticalScrollBarWidth - SystemInformation.BorderSize.Width)
			{
				return HTVSCROLL;
			}
			if (scrollable != null && scrollable.HorizontalScroll.Visible
				&& point.Y >= window.Bottom - SystemInformation.HorizontalScrollBarHeight - SystemInformation.BorderSize.Height)
			{
				return HTHSCROLL;
			}
			return control.RectangleToScreen(control.ClientRectangle).Contains(point) ? HTCLIENT : HTBORDER;
		}
	}
}
