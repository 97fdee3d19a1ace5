using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using qualalor;
using Xunit;

// SetFrame starts the ttbpipe1 server and may run once per process, so every test shares it.
[CollectionDefinition("host")]
public class HostCollection : ICollectionFixture<Host> { }

public class Host
{
	public static readonly string Dir = Path.Combine(Path.GetTempPath(), "bestbridge-tests");

	public Host() {
		Directory.CreateDirectory(Dir);
		BestBridge.SetFrame((IntPtr)1);
	}

	public static List<string> GenRec() { return new List<string> { "Hello world.", "Second line." }; }
	public static List<string> WakRec() { return new List<string> { "head", "wak 1", "wak 2" }; }
	public static List<string> WakbRec() {
		return new List<string> { "1\t0\t0\tHello \t1\t6\t6\tworld.\t1\t9999\t12\t", "2\t0\t0\tSecond line.\t2\t9999\t12\t" };
	}

	// A .best file as the host writes it: its braille lines, then the record block BESTSave appends.
	public static string Write(string name, bool besx = false, List<string> wakbRec = null) {
		string path = Path.Combine(Dir, name + ".best");
		File.WriteAllText(path, "braille 1\r\nbraille 2\r\n" + (besx ? "%BESX%\r\nbesx 1\r\n" : ""));
		BestBridge.BESTSave(null, path, GenRec(), WakRec(), wakbRec ?? WakbRec(), new qualalor.FileInfo());
		return path;
	}

	public static IntPtr Name(string path) { return Marshal.StringToHGlobalAuto(path); }

	// Opens the file into the window hWnd as the host does; returns OpenBEST's string.
	public static string Open(string path, IntPtr hWnd) {
		BestBridge.CloseMainWnd(hWnd);
		IntPtr ret = Answering(DialogResult.OK, () => BestBridge.OpenBEST(Name(path)));
		Assert.NotEqual(IntPtr.Zero, ret);
		Assert.Equal(0, BestBridge.OpenMainWnd(Name(path), hWnd));
		return Marshal.PtrToStringUni(ret);
	}

	public static BestBridge.TTransData Slot(IntPtr hWnd) { return BestBridge.TransData[BestBridge.CheckWnd(hWnd) - 1]; }

	// The whole original text of line y: the texts, then the paragraph number twice.
	public static string Line(IntPtr hWnd, int y) {
		return Marshal.PtrToStringUni(BestBridge.GetGenbun(hWnd, 0, 0, 0, 9999, y, 0));
	}

	// Runs a call that may show a message box, and answers the box.
	public static T Answering<T>(DialogResult answer, Func<T> call) {
		var timer = new Timer { Interval = 200 };
		timer.Tick += (s, e) => {
			foreach (Form form in Application.OpenForms.Cast<Form>().ToList()) {
				form.DialogResult = answer;
				form.Close();
			}
		};
		timer.Start();
		try {
			return call();
		} finally {
			timer.Stop();
		}
	}
}
