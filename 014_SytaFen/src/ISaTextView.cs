using System;
using System.Runtime.InteropServices;

namespace SytaFen
{
	/// <summary>
	/// Callback interface of a text view: SytaFenVSAddin hands it to the native library through
	/// WPFFrameEvent, which calls it back. Member order is the vtable order.
	/// </summary>
	[ComVisible(true), Guid("7679FAD3-C0ED-429D-97C3-28E4DB4ACCE7"),
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ISaTextView
	{
		bool Highlight(IntPtr buf, int cnt);
		void GetView(out IntPtr view);
		void GetViewHost(out IntPtr hwnd);
		void GetClientRect(out int left, out int top, out int right, out int bottom);
		void GetZoom(out double zoom);
		void GetConnString(out string s);
		void GetFindUIHeight(out int hgt);
		void HasFocus(out int res);
	}
}

namespace SytaFen.WPF
{
	/// <summary>
	/// Event codes passed to WPFFrameEvent. Their values belong to the native library and are not
	/// known here: they are numbered in order.
	/// </summary>
	public enum EventID
	{
		GOT_FOCUS = 1,
		LOST_FOCUS,
		ON_CLOSE,
		ON_SIZE,
		EXTEND_CTRL_CHANGE
	}
}
