/*
 * Drives UnndoRedo's per-window undo and redo stacks over edits made with ChangeTransGenbun. The
 * Add calls return the stack depth, and the Do calls restore the newest snapshot and return 0. A
 * Do call gives -2 on an empty stack and -1 for a handle that has no document.
 */
using System;
using System.Collections.Generic;
using qualalor;
using Xunit;

[Collection("host")]
public class UndoTests
{
	static readonly IntPtr Wnd = (IntPtr)301;

	static string First() { return Host.Slot(Wnd).GenRec[0]; }

	[Fact]
	public void UndoesAndRedoesAnEdit() {
		Host.Open(Host.Write("undo"), Wnd);
		int slot = BestBridge.CheckWnd(Wnd) - 1;
		Assert.Equal(1, UnndoRedo.AddTransUndo(Wnd));
		BestBridge.ChangeTransGenbun(slot, 0, 0, "Bye ");
		Assert.Equal(1, UnndoRedo.AddTransRedo(Wnd));
		Assert.Equal(0, UnndoRedo.DoTransUndo(Wnd));
		Assert.Equal("Hello world.", First());
		// Undo restores the group list lstGenbun as well as the paragraph text.
		Assert.Equal("Hello ", Host.Slot(Wnd).lstGenbun[0][0]);

		Assert.Equal(0, UnndoRedo.DoTransRedo(Wnd));
		Assert.Equal("Bye world.", First());

		Assert.Equal(1, UnndoRedo.AddTransUndo(Wnd));
		Assert.Equal(2, UnndoRedo.AddTransUndo(Wnd));
		// Cancel drops the newest snapshot and returns the depth left.
		Assert.Equal(1, UnndoRedo.CancelTransUndo(Wnd));
		Assert.Equal(0, UnndoRedo.ClearAllUndo(Wnd));
		Assert.Equal(1, UnndoRedo.AddTransRedo(Wnd));
		Assert.Equal(0, UnndoRedo.CancelTransRedo(Wnd));
		UnndoRedo.AddTransRedo(Wnd);
		Assert.Equal(0, UnndoRedo.ClearAllRedo(Wnd));
		// With both stacks cleared, neither call changes the text.
		Assert.Equal(-2, UnndoRedo.DoTransUndo(Wnd));
		Assert.Equal(-2, UnndoRedo.DoTransRedo(Wnd));
		Assert.Equal("Bye world.", First());
	}

	[Fact]
	public void AnswersAnUnknownWindow() {
		Assert.Equal(-1, UnndoRedo.AddTransUndo((IntPtr)399));
		Assert.Equal(-1, UnndoRedo.DoTransUndo((IntPtr)399));
		Assert.Equal(-1, UnndoRedo.DoTransRedo((IntPtr)399));
	}

	[Fact]
	public void KeepsOnlyTheNewestTenSnapshots() {
		Host.Open(Host.Write("ten"), Wnd);
		int slot = BestBridge.CheckWnd(Wnd) - 1;
		for (int i = 0; i < 12; i++) {
			BestBridge.ChangeTransGenbun(slot, 0, 0, i + " ");
			// The depth stops growing at 10.
			Assert.Equal(Math.Min(i + 1, 10), UnndoRedo.AddTransUndo(Wnd));
		}
		var seen = new List<string>();
		// Snapshots come back newest first; those of edits 0 and 1 were pushed out, so the list
		// ends at "2 world.".
		while (UnndoRedo.DoTransUndo(Wnd) >= 0) {
			seen.Add(First());
		}
		Assert.Equal(new List<string> { "11 world.", "10 world.", "9 world.", "8 world.", "7 world.", "6 world.", "5 world.", "4 world.", "3 world.", "2 world." }, seen);
	}
}
