using System;
using System.Runtime.InteropServices;

namespace qualalor
{
	/// <summary>
	/// Windows API calls made by the library.
	/// </summary>
	public class WinAPI
	{
		[DllImport("user32.dll")]
		public static extern IntPtr SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);
	}
}
