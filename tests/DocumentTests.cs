/*
 * Exercises the document side of BestBridge against files built by Host.Write, which hold two
 * paragraphs: "Hello world." in two text groups and "Second line." in one. Each test opens its
 * file into a window handle through Host.Open, which first closes whatever that handle held. The
 * tests then edit the document, save and reload it, read or copy its original text, or check that
 * bad input is refused. The expected strings are traced from Host's fixed records.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using qualalor;
using Xunit;

/// <summary>
/// Joins Host's fixture, so SetFrame runs once and these tests never run alongside the other "host"
/// classes, which use their own handle numbers.
/// </summary>
[Collection("host")]
public class DocumentTests
{
	static readonly IntPtr Wnd = (IntPtr)201;

	[Fact]
	public void OpensADocumentIntoAWindowAndClosesIt() {
		// With a %BESX% block in the file, OpenBEST's string names a .~besx file that holds that
		// block's lines.
		string besx = Host.Open(Host.Write("open", besx: true), Wnd);
		Assert.EndsWith(".~besx", besx);
		Assert.Contains("besx 1", File.ReadAllText(besx));
		Assert.True(BestBridge.CheckWnd(Wnd) > 0);
		Assert.Equal("Hello world.\t(段落：1)\t1", Host.Line(Wnd, 0));

		// Closing gives 1, and the handle then has no slot, so CheckWnd answers 0.
		Assert.Equal(1, BestBridge.CloseMainWnd(Wnd));
		Assert.Equal(0, BestBridge.CheckWnd(Wnd));
		// A file without a %BESX% block makes OpenBEST return an empty string.
		Assert.Equal("", Host.Open(Host.Write("plain"), Wnd));
	}

	[Fact]
	public void SavesAnEditedDocumentThatOpensAgain() {
		Host.Open(Host.Write("save"), Wnd);
		int slot = BestBridge.CheckWnd(Wnd) - 1;
		Assert.True(BestBridge.ChangeTransGenbun(slot, 1, 0, "Edited."));
		string saved = Path.Combine(Host.Dir, "saved.best");
		// SaveBEST writes its records after the braille lines that are already in the file, so
		// those lines are written first.
		File.WriteAllText(saved, "braille 1\r\nbraille 2\r\n");
		Assert.Equal(0, BestBridge.SaveBEST(Wnd, Host.Name(saved)));
		// A target in a folder that does not exist gives -1.
		Assert.Equal(-1, BestBridge.SaveBEST(Wnd, Host.Name(Path.Combine(Host.Dir, "none", "saved.best"))));

		// The reopened copy in handle 202 has the edited line, and its other records match those
		// held in memory before saving.
		var before = Host.Slot(Wnd);
		Assert.Equal("", Host.Open(saved, (IntPtr)202));
		var after = Host.Slot((IntPtr)202);
		Assert.Equal(new List<string> { "Hello world.", "Edited." }, after.GenRec);
		Assert.Equal(before.WakRec, after.WakRec);
		Assert.Equal(before.WakbRec, after.WakbRec);
		Assert.Equal(before.lstGenbun, after.lstGenbun);
		BestBridge.CloseMainWnd((IntPtr)202);
	}

	[Fact]
	public void SavesTheWritingProgramsVersion() {
		string path = Path.Combine(Host.Dir, "exe.best");
		File.WriteAllText(path, "braille 1\r\n");
		string exe = typeof(BestBridge).Assembly.Location;
		// Passing the library's own assembly as the writing program lets its file version and
		// write time be checked in FileInfo.
		Assert.Equal(0, BestBridge.BESTSave(exe, path, Host.GenRec(), Host.WakRec(), Host.WakbRec()));

		string name = null;
		List<string> gen = null, wak = null, wakb = null;
		qualalor.FileInfo info = null;
		Assert.Equal(0, Host.Answering(DialogResult.OK, () => BestBridge.BESTLoad(path, false, ref name, ref gen, ref wak, ref wakb, ref info)));
		Assert.Equal(System.Diagnostics.FileVersionInfo.GetVersionInfo(exe).FileVersion, info.ExeVer);
		// The time is stored with a four-digit year and a 24-hour clock, for example 2024/01/31
		// 13:05:09.
		Assert.Equal(File.GetLastWriteTime(exe).ToString("yyyy/MM/dd HH:mm:ss"), info.ExeDate);
		Assert.Equal(Host.WakbRec(), wakb);
	}

	[Fact]
	public void ChangesATextGroupDirectlyAndThroughThePipe() {
		Host.Open(Host.Write("change"), Wnd);
		int slot = BestBridge.CheckWnd(Wnd) - 1;
		Assert.True(BestBridge.ChangeTransGenbun(slot, 0, 1, "there."));
		Assert.Equal("Hello there.", Host.Slot(Wnd).GenRec[0]);
		Assert.Equal("1\t0\t0\tHello \t1\t6\t6\tthere.\t1\t9999\t12\t", Host.Slot(Wnd).WakbRec[0]);
		// The word split of the changed paragraph is replaced by the empty marker shown.
		Assert.Equal("\t -1 -1 -1", Host.Slot(Wnd).WakRec[1]);

		// The message carries the same fields as ChangeTransGenbun: slot, line, group and text. It
		// is handled in the background, so the test polls for up to ten seconds.
		BestBridge.CreatePipeClientTask("ttbpipe1", slot + "\t1\t0\tSent.");
		for (int i = 0; i < 100 && !Host.Line(Wnd, 1).StartsWith("Sent."); i++) {
			Thread.Sleep(100);
		}
		Assert.Equal("Sent.\t(段落：2)\t2", Host.Line(Wnd, 1));
	}

	[Fact]
	public void RefusesChangesOutsideTheDocument() {
		Host.Open(Host.Write("range"), Wnd);
		int slot = BestBridge.CheckWnd(Wnd) - 1;
		// A slot equal to MAX_CHILD, a third line and a fourth group all fall outside a two-line
		// document and leave WakbRec as written.
		Assert.False(BestBridge.ChangeTransGenbun(BestBridge.MAX_CHILD, 0, 0, "x"));
		Assert.False(BestBridge.ChangeTransGenbun(slot, 2, 0, "x"));
		Assert.False(BestBridge.ChangeTransGenbun(slot, 0, 3, "x"));
		Assert.Equal(Host.WakbRec(), Host.Slot(Wnd).WakbRec);
	}

	[Fact]
	public void BreaksALineIntoTwo() {
		Host.Open(Host.Write("input"), Wnd);
		Assert.True(BestBridge.ChangeTransBesInput(Wnd, 0, 3, 1));
		var data = Host.Slot(Wnd);
		Assert.Equal(new List<string> { "Hello ", "world.", "Second line." }, data.GenRec);
		Assert.Equal(new List<string> {
			"1\t0\t0\tHello \t1\t9999\t6\t", "2\t0\t0\tworld.\t2\t9999\t0\t", "3\t0\t0\tSecond line.\t3\t9999\t12\t" }, data.WakbRec);
		Assert.Equal(4, data.WakRec.Count);
	}

	[Fact]
	public void InsertsAnEmptyLineAboveOrBelow() {
		Host.Open(Host.Write("empty"), Wnd);
		Assert.True(BestBridge.ChangeTransBesInput(Wnd, 1, 0, 4));
		Assert.True(BestBridge.ChangeTransBesInput(Wnd, 2, 0, 3));
		Assert.Equal(new List<string> { "Hello world.", "", "Second line.", "" }, Host.Slot(Wnd).GenRec);
		Assert.Equal("3\t0\t0\tSecond line.\t3\t9999\t12\t", Host.Slot(Wnd).WakbRec[2]);
	}

	[Fact]
	public void MergesTheNextLineAndDeletesALine() {
		Host.Open(Host.Write("delete"), Wnd);
		// Mode 1 appends the next line, so the group length becomes 12 + 12 = 24.
		Assert.True(BestBridge.ChangeTransBesDelete(Wnd, 0, 0, 1));
		Assert.Equal(new List<string> { "Hello world.Second line." }, Host.Slot(Wnd).GenRec);
		Assert.Equal(new List<string> { "1\t0\t0\tHello world.Second line.\t1\t9999\t24\t" }, Host.Slot(Wnd).WakbRec);

		Host.Open(Host.Write("delete"), Wnd);
		Assert.True(BestBridge.ChangeTransBesDelete(Wnd, 0, 0, 2));
		Assert.Equal(new List<string> { "Second line." }, Host.Slot(Wnd).GenRec);
		Assert.Equal(new List<string> { "head", "wak 2" }, Host.Slot(Wnd).WakRec);
		Assert.Equal(new List<string> { "1\t0\t0\tSecond line.\t1\t9999\t12\t" }, Host.Slot(Wnd).WakbRec);
		// Mode 3 is refused.
		Assert.False(BestBridge.ChangeTransBesDelete(Wnd, 0, 0, 3));

		// The first paragraph spans two lines: deleting the third line removes the second paragraph.
		var split = new List<string> { "1\t0\t0\tHello \t1\t9999\t6\t", "1\t0\t6\tworld.\t1\t9999\t12\t", "2\t0\t0\tSecond line.\t2\t9999\t12\t" };
		Host.Open(Host.Write("split", wakbRec: split), Wnd);
		Assert.True(BestBridge.ChangeTransBesDelete(Wnd, 2, 0, 2));
		Assert.Equal(new List<string> { "Hello world." }, Host.Slot(Wnd).GenRec);
		Assert.Equal(new List<string> { "head", "wak 1" }, Host.Slot(Wnd).WakRec);
		Assert.Equal(split.GetRange(0, 2), Host.Slot(Wnd).WakbRec);
	}

	[Fact]
	public void GetsTheOriginalTextOfALineWithAndWithoutMarks() {
		Host.Open(Host.Write("genbun"), Wnd);
		Assert.Equal("Hello world.\t(段落：1)\t1", Host.Line(Wnd, 0));
		// With the last argument 1, the groups stay tab-separated, followed by an empty field and
		// then the paragraph tag.
		string marked = System.Runtime.InteropServices.Marshal.PtrToStringUni(BestBridge.GetGenbun(Wnd, 0, 6, 6, 9999, 0, 1));
		Assert.Equal("Hello \tworld.\t\t(段落：1)\t1", marked);
		// Past the last line, IntPtr.Zero is returned, which is where a reading loop stops.
		Assert.Equal(IntPtr.Zero, BestBridge.GetGenbun(Wnd, 0, 0, 0, 9999, 2, 0));
	}

	[Fact]
	public void CopiesTheSelectedOriginalTextToTheClipboard() {
		Host.Open(Host.Write("copy"), Wnd);
		Assert.Equal(0, BestBridge.CopyGenbun(Wnd, 7, 0, 9999, 1));
		Assert.Equal("world.\r\nSecond line.", Clipboard.GetText());
	}

	[Fact]
	public void RefusesFilesItCannotRead() {
		Assert.Equal(IntPtr.Zero, BestBridge.OpenBEST(Host.Name(Path.Combine(Host.Dir, "missing.best"))));
		string bad = Host.Write("bad", wakbRec: new List<string> { "x\t0\t0\tHello\t1\t9999\t5\t" });
		// A paragraph field that is not a number makes the file unreadable.
		Assert.Equal(IntPtr.Zero, BestBridge.OpenBEST(Host.Name(bad)));

		// A newer %BEST% header fails even when the box is accepted. A newer FormatVer fails only
		// when the answer is No.
		Assert.Equal(-1, Load(Rewrite("newer", "%BEST%02", "%BEST%03"), DialogResult.OK));
		string format = Rewrite("format", "<FormatVer>2.0.0.0<", "<FormatVer>3.0.0.0<");
		Assert.Equal(-1, Load(format, DialogResult.No));
		Assert.Equal(0, Load(format, DialogResult.Yes));
	}

	/// <summary>
	/// Writes a fresh file and then changes one piece of its text in place.
	/// </summary>
	static string Rewrite(string name, string from, string to) {
		string path = Host.Write(name);
		File.WriteAllText(path, File.ReadAllText(path).Replace(from, to));
		return path;
	}

	static int Load(string path, DialogResult answer) {
		string name = null;
		List<string> gen = null, wak = null, wakb = null;
		qualalor.FileInfo info = null;
		return Host.Answering(answer, () => BestBridge.BESTLoad(path, true, ref name, ref gen, ref wak, ref wakb, ref info));
	}
}
