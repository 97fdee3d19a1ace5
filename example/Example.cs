// Does the host editor's part: opens a .best file into a window, prints the original text of each
// line and shows the first line in the companion window.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using qualalor;

class Example
{
	[STAThread]
	static int Main(string[] args) {
		string file = Path.GetFullPath(0 < args.Length ? args[0] : Path.Combine(Application.StartupPath, "sample.best"));
		IntPtr hWnd = new Form().Handle;
		BestBridge.SetFrame(hWnd);
		IntPtr name = Marshal.StringToHGlobalAuto(file);
		if (IntPtr.Zero == BestBridge.OpenBEST(name) || 0 != BestBridge.OpenMainWnd(name, hWnd)) {
			Console.WriteLine("Cannot open " + file);
			return 1;
		}
		for (int y = 0; ; y++) {
			IntPtr text = BestBridge.GetGenbun(hWnd, 0, 0, 0, 9999, y, 0);
			if (IntPtr.Zero == text) break;
			Console.WriteLine(Marshal.PtrToStringUni(text));
		}
		int ret = BestBridge.ShowGenbun(hWnd, 0, 0, 9999, 0, 0, 0, 0, 12, 0, 0, 400, 300, 0, 0, 0);
		BestBridge.CloseMainWnd(hWnd);
		return ret;
	}
}
