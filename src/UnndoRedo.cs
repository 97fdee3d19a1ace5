/*
 * Keeps bounded undo and redo histories of deep-copied snapshots for each entry of the shared
 * Class1.TransData table, keyed by window handle. Every method first finds the entry whose hWnd
 * matches among the first MAX_CHILD slots and returns -1 if there is none. The Add methods copy
 * the entry's live lists into the next history slot, dropping the oldest slot when MAX_UNDO slots
 * are full. The Do methods pop the newest slot back into the live lists, the Cancel methods pop
 * the newest slot and discard it, and the ClearAll methods empty a whole history. undoCount and
 * redoCount act as stack tops, and slot count-1 holds the newest snapshot.
 */
using System;
using System.Collections.Generic;
using Class1 = qualalor.BestBridge;

namespace qualalor
{
    /// <summary>
    /// All members are static and hold no state of their own; every read and write goes to
    /// Class1.TransData, so calls for the same handle act on one shared pair of histories.
    /// </summary>
    public class UnndoRedo
	{
		/// <summary>
		/// Pushes a snapshot of the entry's live GenRec, WakRec, WakbRec and its four nested lists
		/// onto the undo history, and returns the new undoCount, or -1 when hWnd is not in the
		/// table.
		/// </summary>
		public static int AddTransUndo(IntPtr hWnd)
		{
			// -1 means not found; the search stops at the first match, so a handle stored in two
			// slots resolves to the lower index.
			int target_num = -1;
			for (int i = 0; i < Class1.MAX_CHILD; i++)
			{
				if (hWnd == Class1.TransData[i].hWnd)
				{
					target_num = i;
					break;
				}
			}
			// Returning here, before any data is touched, lets callers tell an unknown window
			// apart from a count, which is never negative on success.
			if (target_num < 0)
			{
				return -1;
			}
			// When the history is full, the oldest snapshot in slot 0 is dropped by moving each
			// slot n+1 down to n. Example with a limit of 3 and undoCount 3: slot 0 takes slot 1,
			// slot 1 takes slot 2, and slot 2 is left for the new snapshot written below.
			if (Class1.MAX_UNDO <= Class1.TransData[target_num].undoCount)
			{
				// The loop stops at undoCount-2, so the last slot is not shifted into anything; it
				// is emptied and rewritten after the count update.
				for (int n = 0; n < Class1.TransData[target_num].undoCount - 1; n++)
				{
					Class1.TransData[target_num].undoData[n].GenRec.Clear();
					Class1.TransData[target_num].undoData[n].WakRec.Clear();
					Class1.TransData[target_num].undoData[n].WakbRec.Clear();
					// Each inner list is emptied before the outer lists are cleared, so the slot
					// is fully empty before it is refilled.
					for (int j = 0; j < Class1.TransData[target_num].undoData[n].lstDanraku.Count; j++)
					{
						Class1.TransData[target_num].undoData[n].lstDanraku[j].Clear();
						Class1.TransData[target_num].undoData[n].lstBesPos[j].Clear();
						Class1.TransData[target_num].undoData[n].lstGenPos[j].Clear();
						Class1.TransData[target_num].undoData[n].lstGenbun[j].Clear();
					}
					Class1.TransData[target_num].undoData[n].lstDanraku.Clear();
					Class1.TransData[target_num].undoData[n].lstBesPos.Clear();
					Class1.TransData[target_num].undoData[n].lstGenPos.Clear();
					Class1.TransData[target_num].undoData[n].lstGenbun.Clear();
					// New List constructors give slot n its own lists, so later changes to slot
					// n+1 do not reach it; List<string> and List<int> copies are enough because
					// strings and ints are not shared mutable objects.
					Class1.TransData[target_num].undoData[n].GenRec = new List<string>(Class1.TransData[target_num].undoData[n + 1].GenRec);
					Class1.TransData[target_num].undoData[n].WakRec = new List<string>(Class1.TransData[target_num].undoData[n + 1].WakRec);
					Class1.TransData[target_num].undoData[n].WakbRec = new List<string>(Class1.TransData[target_num].undoData[n + 1].WakbRec);
					// All four nested lists are walked with lstDanraku's count alone, so they are
					// expected to have equal lengths; a shorter lstBesPos, lstGenPos or lstGenbun
					// would throw on its indexer here.
					for (int k = 0; k < Class1.TransData[target_num].undoData[n + 1].lstDanraku.Count; k++)
					{
						Class1.TransData[target_num].undoData[n].lstDanraku.Add(new List<int>(Class1.TransData[target_num].undoData[n + 1].lstDanraku[k]));
						Class1.TransData[target_num].undoData[n].lstBesPos.Add(new List<int>(Class1.TransData[target_num].undoData[n + 1].lstBesPos[k]));
						Class1.TransData[target_num].undoData[n].lstGenPos.Add(new List<int>(Class1.TransData[target_num].undoData[n + 1].lstGenPos[k]));
						Class1.TransData[target_num].undoData[n].lstGenbun.Add(new List<string>(Class1.TransData[target_num].undoData[n + 1].lstGenbun[k]));
					}
				}
			}
			// After a shift, the increment reaches MAX_UNDO+1 and is clamped back, so the new
			// snapshot lands in the last slot; below the limit it lands in the next free slot,
			// e.g. undoCount 1 becomes 2 and slot 1 is written.
			Class1.TransData[target_num].undoCount++;
			if (Class1.MAX_UNDO < Class1.TransData[target_num].undoCount)
			{
				Class1.TransData[target_num].undoCount = Class1.MAX_UNDO;
			}
			// cnt indexes the newest slot. Its old contents are cleared first because a slot can
			// still hold data left behind by DoTransUndo, which lowers the count without emptying
			// the slot.
			int cnt = Class1.TransData[target_num].undoCount - 1;
			Class1.TransData[target_num].undoData[cnt].GenRec.Clear();
			Class1.TransData[target_num].undoData[cnt].WakRec.Clear();
			Class1.TransData[target_num].undoData[cnt].WakbRec.Clear();
			for (int l = 0; l < Class1.TransData[target_num].undoData[cnt].lstDanraku.Count; l++)
			{
				Class1.TransData[target_num].undoData[cnt].lstDanraku[l].Clear();
				Class1.TransData[target_num].undoData[cnt].lstBesPos[l].Clear();
				Class1.TransData[target_num].undoData[cnt].lstGenPos[l].Clear();
				Class1.TransData[target_num].undoData[cnt].lstGenbun[l].Clear();
			}
			Class1.TransData[target_num].undoData[cnt].lstDanraku.Clear();
			Class1.TransData[target_num].undoData[cnt].lstBesPos.Clear();
			Class1.TransData[target_num].undoData[cnt].lstGenPos.Clear();
			Class1.TransData[target_num].undoData[cnt].lstGenbun.Clear();
			// The snapshot is copied from the entry's live lists, so later edits to the live state
			// leave the history unchanged.
			Class1.TransData[target_num].undoData[cnt].GenRec = new List<string>(Class1.TransData[target_num].GenRec);
			Class1.TransData[target_num].undoData[cnt].WakRec = new List<string>(Class1.TransData[target_num].WakRec);
			Class1.TransData[target_num].undoData[cnt].WakbRec = new List<string>(Class1.TransData[target_num].WakbRec);
			for (int m = 0; m < Class1.TransData[target_num].lstDanraku.Count; m++)
			{
				Class1.TransData[target_num].undoData[cnt].lstDanraku.Add(new List<int>(Class1.TransData[target_num].lstDanraku[m]));
				Class1.TransData[target_num].undoData[cnt].lstBesPos.Add(new List<int>(Class1.TransData[target_num].lstBesPos[m]));
				Class1.TransData[target_num].undoData[cnt].lstGenPos.Add(new List<int>(Class1.TransData[target_num].lstGenPos[m]));
				Class1.TransData[target_num].undoData[cnt].lstGenbun.Add(new List<string>(Class1.TransData[target_num].lstGenbun[m]));
			}
			// The result is the number of undo snapshots now held, between 1 and MAX_UNDO.
			return Class1.TransData[target_num].undoCount;
		}

		/// <summary>
		/// Same procedure as AddTransUndo, applied to redoData and redoCount; the redo history is
		/// also bounded by MAX_UNDO, so redoData is indexed up to MAX_UNDO-1 just like undoData.
		/// </summary>
		public static int AddTransRedo(IntPtr hWnd)
		{
			int target_num = -1;
			for (int i = 0; i < Class1.MAX_CHILD; i++)
			{
				if (hWnd == Class1.TransData[i].hWnd)
				{
					target_num = i;
					break;
				}
			}
			if (target_num < 0)
			{
				return -1;
			}
			// When the redo history is full, the oldest redo snapshot in slot 0 is discarded by
			// shifting the others down one slot.
			if (Class1.MAX_UNDO <= Class1.TransData[target_num].redoCount)
			{
				for (int n = 0; n < Class1.TransData[target_num].redoCount - 1; n++)
				{
					Class1.TransData[target_num].redoData[n].GenRec.Clear();
					Class1.TransData[target_num].redoData[n].WakRec.Clear();
					Class1.TransData[target_num].redoData[n].WakbRec.Clear();
					for (int j = 0; j < Class1.TransData[target_num].redoData[n].lstDanraku.Count; j++)
					{
						Class1.TransData[target_num].redoData[n].lstDanraku[j].Clear();
						Class1.TransData[target_num].redoData[n].lstBesPos[j].Clear();
						Class1.TransData[target_num].redoData[n].lstGenPos[j].Clear();
						Class1.TransData[target_num].redoData[n].lstGenbun[j].Clear();
					}
					Class1.TransData[target_num].redoData[n].lstDanraku.Clear();
					Class1.TransData[target_num].redoData[n].lstBesPos.Clear();
					Class1.TransData[target_num].redoData[n].lstGenPos.Clear();
					Class1.TransData[target_num].redoData[n].lstGenbun.Clear();
					Class1.TransData[target_num].redoData[n].GenRec = new List<string>(Class1.TransData[target_num].redoData[n + 1].GenRec);
					Class1.TransData[target_num].redoData[n].WakRec = new List<string>(Class1.TransData[target_num].redoData[n + 1].WakRec);
					Class1.TransData[target_num].redoData[n].WakbRec = new List<string>(Class1.TransData[target_num].redoData[n + 1].WakbRec);
					for (int k = 0; k < Class1.TransData[target_num].redoData[n + 1].lstDanraku.Count; k++)
					{
						Class1.TransData[target_num].redoData[n].lstDanraku.Add(new List<int>(Class1.TransData[target_num].redoData[n + 1].lstDanraku[k]));
						Class1.TransData[target_num].redoData[n].lstBesPos.Add(new List<int>(Class1.TransData[target_num].redoData[n + 1].lstBesPos[k]));
						Class1.TransData[target_num].redoData[n].lstGenPos.Add(new List<int>(Class1.TransData[target_num].redoData[n + 1].lstGenPos[k]));
						Class1.TransData[target_num].redoData[n].lstGenbun.Add(new List<string>(Class1.TransData[target_num].redoData[n + 1].lstGenbun[k]));
					}
				}
			}
			// The clamp mirrors the undo side, so the newest redo snapshot sits at redoCount-1
			// whether or not a shift happened.
			Class1.TransData[target_num].redoCount++;
			if (Class1.MAX_UNDO < Class1.TransData[target_num].redoCount)
			{
				Class1.TransData[target_num].redoCount = Class1.MAX_UNDO;
			}
			int cnt = Class1.TransData[target_num].redoCount - 1;
			Class1.TransData[target_num].redoData[cnt].GenRec.Clear();
			Class1.TransData[target_num].redoData[cnt].WakRec.Clear();
			Class1.TransData[target_num].redoData[cnt].WakbRec.Clear();
			for (int l = 0; l < Class1.TransData[target_num].redoData[cnt].lstDanraku.Count; l++)
			{
				Class1.TransData[target_num].redoData[cnt].lstDanraku[l].Clear();
				Class1.TransData[target_num].redoData[cnt].lstBesPos[l].Clear();
				Class1.TransData[target_num].redoData[cnt].lstGenPos[l].Clear();
				Class1.TransData[target_num].redoData[cnt].lstGenbun[l].Clear();
			}
			Class1.TransData[target_num].redoData[cnt].lstDanraku.Clear();
			Class1.TransData[target_num].redoData[cnt].lstBesPos.Clear();
			Class1.TransData[target_num].redoData[cnt].lstGenPos.Clear();
			Class1.TransData[target_num].redoData[cnt].lstGenbun.Clear();
			// Deep copy of the live state as it is at the moment of the call.
			Class1.TransData[target_num].redoData[cnt].GenRec = new List<string>(Class1.TransData[target_num].GenRec);
			Class1.TransData[target_num].redoData[cnt].WakRec = new List<string>(Class1.TransData[target_num].WakRec);
			Class1.TransData[target_num].redoData[cnt].WakbRec = new List<string>(Class1.TransData[target_num].WakbRec);
			for (int m = 0; m < Class1.TransData[target_num].lstDanraku.Count; m++)
			{
				Class1.TransData[target_num].redoData[cnt].lstDanraku.Add(new List<int>(Class1.TransData[target_num].lstDanraku[m]));
				Class1.TransData[target_num].redoData[cnt].lstBesPos.Add(new List<int>(Class1.TransData[target_num].lstBesPos[m]));
				Class1.TransData[target_num].redoData[cnt].lstGenPos.Add(new List<int>(Class1.TransData[target_num].lstGenPos[m]));
				Class1.TransData[target_num].redoData[cnt].lstGenbun.Add(new List<string>(Class1.TransData[target_num].lstGenbun[m]));
			}
			return Class1.TransData[target_num].redoCount;
		}

		/// <summary>
		/// Restores the newest undo snapshot into the live lists and returns the number of undo
		/// snapshots left, -1 for an unknown handle or -2 when the history is empty. This method
		/// does not store the replaced live state in either history.
		/// </summary>
		public static int DoTransUndo(IntPtr hWnd)
		{
			int target_num = -1;
			for (int i = 0; i < Class1.MAX_CHILD; i++)
			{
				if (hWnd == Class1.TransData[i].hWnd)
				{
					target_num = i;
					break;
				}
			}
			if (target_num < 0)
			{
				return -1;
			}
			// The check comes before anything is cleared, so an empty history leaves the live
			// state untouched.
			if (Class1.TransData[target_num].undoCount <= 0)
			{
				return -2;
			}
			// The live lists are emptied and then rebuilt from copies, so the stored snapshot
			// stays intact if the live state is edited afterwards.
			Class1.TransData[target_num].GenRec.Clear();
			Class1.TransData[target_num].WakRec.Clear();
			Class1.TransData[target_num].WakbRec.Clear();
			for (int l = 0; l < Class1.TransData[target_num].lstDanraku.Count; l++)
			{
				Class1.TransData[target_num].lstDanraku[l].Clear();
				Class1.TransData[target_num].lstBesPos[l].Clear();
				Class1.TransData[target_num].lstGenPos[l].Clear();
				Class1.TransData[target_num].lstGenbun[l].Clear();
			}
			Class1.TransData[target_num].lstDanraku.Clear();
			Class1.TransData[target_num].lstBesPos.Clear();
			Class1.TransData[target_num].lstGenPos.Clear();
			Class1.TransData[target_num].lstGenbun.Clear();
			// The count is decremented before reading: with undoCount 3, slot 2 is restored and 2
			// is returned. The slot itself is not cleared, only no longer counted.
			Class1.TransData[target_num].undoCount--;
			int cnt = Class1.TransData[target_num].undoCount;
			Class1.TransData[target_num].GenRec = new List<string>(Class1.TransData[target_num].undoData[cnt].GenRec);
			Class1.TransData[target_num].WakRec = new List<string>(Class1.TransData[target_num].undoData[cnt].WakRec);
			Class1.TransData[target_num].WakbRec = new List<string>(Class1.TransData[target_num].undoData[cnt].WakbRec);
			// Rebuilds the nested lists in their stored order, using the snapshot's lstDanraku
			// count for all four.
			for (int k = 0; k < Class1.TransData[target_num].undoData[cnt].lstDanraku.Count; k++)
			{
				Class1.TransData[target_num].lstDanraku.Add(new List<int>(Class1.TransData[target_num].undoData[cnt].lstDanraku[k]));
				Class1.TransData[target_num].lstBesPos.Add(new List<int>(Class1.TransData[target_num].undoData[cnt].lstBesPos[k]));
				Class1.TransData[target_num].lstGenPos.Add(new List<int>(Class1.TransData[target_num].undoData[cnt].lstGenPos[k]));
				Class1.TransData[target_num].lstGenbun.Add(new List<string>(Class1.TransData[target_num].undoData[cnt].lstGenbun[k]));
			}
			return Class1.TransData[target_num].undoCount;
		}

		/// <summary>
		/// Mirror of DoTransUndo for the redo history: returns -1 for an unknown handle, -2 when
		/// redoCount is 0, and otherwise the number of redo snapshots left after restoring the
		/// newest one.
		/// </summary>
		public static int DoTransRedo(IntPtr hWnd)
		{
			int target_num = -1;
			for (int i = 0; i < Class1.MAX_CHILD; i++)
			{
				if (hWnd == Class1.TransData[i].hWnd)
				{
					target_num = i;
					break;
				}
			}
			if (target_num < 0)
			{
				return -1;
			}
			if (Class1.TransData[target_num].redoCount <= 0)
			{
				return -2;
			}
			Class1.TransData[target_num].GenRec.Clear();
			Class1.TransData[target_num].WakRec.Clear();
			Class1.TransData[target_num].WakbRec.Clear();
			for (int l = 0; l < Class1.TransData[target_num].lstDanraku.Count; l++)
			{
				Class1.TransData[target_num].lstDanraku[l].Clear();
				Class1.TransData[target_num].lstBesPos[l].Clear();
				Class1.TransData[target_num].lstGenPos[l].Clear();
				Class1.TransData[target_num].lstGenbun[l].Clear();
			}
			Class1.TransData[target_num].lstDanraku.Clear();
			Class1.TransData[target_num].lstBesPos.Clear();
			Class1.TransData[target_num].lstGenPos.Clear();
			Class1.TransData[target_num].lstGenbun.Clear();
			// With redoCount 1, slot 0 is restored and 0 is returned, meaning no further redo
			// snapshot remains.
			Class1.TransData[target_num].redoCount--;
			int cnt = Class1.TransData[target_num].redoCount;
			Class1.TransData[target_num].GenRec = new List<string>(Class1.TransData[target_num].redoData[cnt].GenRec);
			Class1.TransData[target_num].WakRec = new List<string>(Class1.TransData[target_num].redoData[cnt].WakRec);
			Class1.TransData[target_num].WakbRec = new List<string>(Class1.TransData[target_num].redoData[cnt].WakbRec);
			for (int k = 0; k < Class1.TransData[target_num].redoData[cnt].lstDanraku.Count; k++)
			{
				Class1.TransData[target_num].lstDanraku.Add(new List<int>(Class1.TransData[target_num].redoData[cnt].lstDanraku[k]));
				Class1.TransData[target_num].lstBesPos.Add(new List<int>(Class1.TransData[target_num].redoData[cnt].lstBesPos[k]));
				Class1.TransData[target_num].lstGenPos.Add(new List<int>(Class1.TransData[target_num].redoData[cnt].lstGenPos[k]));
				Class1.TransData[target_num].lstGenbun.Add(new List<string>(Class1.TransData[target_num].redoData[cnt].lstGenbun[k]));
			}
			return Class1.TransData[target_num].redoCount;
		}

		/// <summary>
		/// Removes the newest undo snapshot without restoring it into the live state, and returns
		/// the new undoCount, or -1 for an unknown handle.
		/// </summary>
		public static int CancelTransUndo(IntPtr hWnd)
		{
			int target_num = -1;
			for (int i = 0; i < Class1.MAX_CHILD; i++)
			{
				if (hWnd == Class1.TransData[i].hWnd)
				{
					target_num = i;
					break;
				}
			}
			if (target_num < 0)
			{
				return -1;
			}
			// Unlike DoTransUndo, this path expects undoCount to be at least 1; e.g. with
			// undoCount 2 the count becomes 1 and slot 1 is emptied, leaving slot 0 as the newest
			// snapshot.
			Class1.TransData[target_num].undoCount--;
			int cnt = Class1.TransData[target_num].undoCount;
			Class1.TransData[target_num].undoData[cnt].GenRec.Clear();
			Class1.TransData[target_num].undoData[cnt].WakRec.Clear();
			Class1.TransData[target_num].undoData[cnt].WakbRec.Clear();
			for (int l = 0; l < Class1.TransData[target_num].undoData[cnt].lstDanraku.Count; l++)
			{
				Class1.TransData[target_num].undoData[cnt].lstDanraku[l].Clear();
				Class1.TransData[target_num].undoData[cnt].lstBesPos[l].Clear();
				Class1.TransData[target_num].undoData[cnt].lstGenPos[l].Clear();
				Class1.TransData[target_num].undoData[cnt].lstGenbun[l].Clear();
			}
			Class1.TransData[target_num].undoData[cnt].lstDanraku.Clear();
			Class1.TransData[target_num].undoData[cnt].lstBesPos.Clear();
			Class1.TransData[target_num].undoData[cnt].lstGenPos.Clear();
			Class1.TransData[target_num].undoData[cnt].lstGenbun.Clear();
			return Class1.TransData[target_num].undoCount;
		}

		/// <summary>
		/// Redo counterpart of CancelTransUndo: drops the newest redo snapshot, empties its slot
		/// and returns the new redoCount, or -1 for an unknown handle.
		/// </summary>
		public static int CancelTransRedo(IntPtr hWnd)
		{
			int target_num = -1;
			for (int i = 0; i < Class1.MAX_CHILD; i++)
			{
				if (hWnd == Class1.TransData[i].hWnd)
				{
					target_num = i;
					break;
				}
			}
			if (target_num < 0)
			{
				return -1;
			}
			// Expects redoCount to be at least 1; the slot emptied here is the one the next
			// AddTransRedo writes into.
			Class1.TransData[target_num].redoCount--;
			int cnt = Class1.TransData[target_num].redoCount;
			Class1.TransData[target_num].redoData[cnt].GenRec.Clear();
			Class1.TransData[target_num].redoData[cnt].WakRec.Clear();
			Class1.TransData[target_num].redoData[cnt].WakbRec.Clear();
			for (int l = 0; l < Class1.TransData[target_num].redoData[cnt].lstDanraku.Count; l++)
			{
				Class1.TransData[target_num].redoData[cnt].lstDanraku[l].Clear();
				Class1.TransData[target_num].redoData[cnt].lstBesPos[l].Clear();
				Class1.TransData[target_num].redoData[cnt].lstGenPos[l].Clear();
				Class1.TransData[target_num].redoData[cnt].lstGenbun[l].Clear();
			}
			Class1.TransData[target_num].redoData[cnt].lstDanraku.Clear();
			Class1.TransData[target_num].redoData[cnt].lstBesPos.Clear();
			Class1.TransData[target_num].redoData[cnt].lstGenPos.Clear();
			Class1.TransData[target_num].redoData[cnt].lstGenbun.Clear();
			return Class1.TransData[target_num].redoCount;
		}

		/// <summary>
		/// Empties the whole undo history and resets undoCount, returning 0, or -1 for an unknown
		/// handle.
		/// </summary>
		public static int ClearAllUndo(IntPtr hWnd)
		{
			int target_num = -1;
			for (int i = 0; i < Class1.MAX_CHILD; i++)
			{
				if (hWnd == Class1.TransData[i].hWnd)
				{
					target_num = i;
					break;
				}
			}
			if (target_num < 0)
			{
				return -1;
			}
			// All MAX_UNDO slots are walked, not only the first undoCount, so slots still holding
			// data after DoTransUndo calls are emptied too.
			for (int j = 0; j < Class1.MAX_UNDO; j++)
			{
				Class1.TransData[target_num].undoData[j].GenRec.Clear();
				Class1.TransData[target_num].undoData[j].WakRec.Clear();
				Class1.TransData[target_num].undoData[j].WakbRec.Clear();
				for (int k = 0; k < Class1.TransData[target_num].undoData[j].lstDanraku.Count; k++)
				{
					Class1.TransData[target_num].undoData[j].lstDanraku[k].Clear();
					Class1.TransData[target_num].undoData[j].lstBesPos[k].Clear();
					Class1.TransData[target_num].undoData[j].lstGenPos[k].Clear();
					Class1.TransData[target_num].undoData[j].lstGenbun[k].Clear();
				}
				Class1.TransData[target_num].undoData[j].lstDanraku.Clear();
				Class1.TransData[target_num].undoData[j].lstBesPos.Clear();
				Class1.TransData[target_num].undoData[j].lstGenPos.Clear();
				Class1.TransData[target_num].undoData[j].lstGenbun.Clear();
			}
			// With the count at 0, DoTransUndo returns -2 until the next AddTransUndo.
			Class1.TransData[target_num].undoCount = 0;
			return Class1.TransData[target_num].undoCount;
		}

		/// <summary>
		/// Redo counterpart of ClearAllUndo: empties redoData and resets redoCount, returning 0, or
		/// -1 for an unknown handle.
		/// </summary>
		public static int ClearAllRedo(IntPtr hWnd)
		{
			int target_num = -1;
			for (int i = 0; i < Class1.MAX_CHILD; i++)
			{
				if (hWnd == Class1.TransData[i].hWnd)
				{
					target_num = i;
					break;
				}
			}
			if (target_num < 0)
			{
				return -1;
			}
			// As on the undo side, every redoData slot is emptied, including ones above redoCount
			// that DoTransRedo left filled.
			for (int j = 0; j < Class1.MAX_UNDO; j++)
			{
				Class1.TransData[target_num].redoData[j].GenRec.Clear();
				Class1.TransData[target_num].redoData[j].WakRec.Clear();
				Class1.TransData[target_num].redoData[j].WakbRec.Clear();
				for (int k = 0; k < Class1.TransData[target_num].redoData[j].lstDanraku.Count; k++)
				{
					Class1.TransData[target_num].redoData[j].lstDanraku[k].Clear();
					Class1.TransData[target_num].redoData[j].lstBesPos[k].Clear();
					Class1.TransData[target_num].redoData[j].lstGenPos[k].Clear();
					Class1.TransData[target_num].redoData[j].lstGenbun[k].Clear();
				}
				Class1.TransData[target_num].redoData[j].lstDanraku.Clear();
				Class1.TransData[target_num].redoData[j].lstBesPos.Clear();
				Class1.TransData[target_num].redoData[j].lstGenPos.Clear();
				Class1.TransData[target_num].redoData[j].lstGenbun.Clear();
			}
			// After this, DoTransRedo returns -2 until AddTransRedo stores a new snapshot.
			Class1.TransData[target_num].redoCount = 0;
			return Class1.TransData[target_num].redoCount;
		}
	}
}
