/*
 * Drives the companion window through ShowGenbun from two window handles. A first show returns 0;
 * a repeat returns -1 until SetStopGenbun(false) and TopmostWnd. A show from another window
 * returns -2 and the companion closes, which the test polls for up to ten seconds.
 */
using System;
using System.Threading;
using qualalor;
using Xunit;

[Collection("host")]
public class GenbunTests
{
	static readonly IntPtr Wnd = (IntPtr)401;

	static int Show(IntPtr hWnd) {
		return BestBridge.ShowGenbun(hWnd, 7, 0, 0, 0, 0, 0, 0, 12, 10, 10, 400, 300, 0, 0, 0);
	}

	[Fact]
	public void ShowsTheSelectionInTheCompanionUntilAnotherWindowClosesIt() {
		Host.Open(Host.Write("show"), Wnd);
		BestBridge.SetStopGenbun(false);
		Assert.Equal(0, Show(Wnd));
		Assert.True(BestBridge.IsShowGenbun());
		Assert.Equal(1, BestBridge.FocusGenbun());
		Assert.Equal(1, BestBridge.CheckMainWnd(Wnd));
		Assert.Equal(-1, Show(Wnd));
		BestBridge.SetStopGenbun(false);
		BestBridge.TopmostWnd();
		Assert.Equal(0, Show(Wnd));

		BestBridge.SetStopGenbun(false);
		Assert.Equal(-2, Show((IntPtr)402));
		Assert.Equal(0, BestBridge.CheckMainWnd((IntPtr)402));
		for (int i = 0; i < 100 && BestBridge.IsShowGenbun(); i++) {
			Thread.Sleep(100);
		}
		Assert.False(BestBridge.IsShowGenbun());
		Assert.Equal(0, BestBridge.FocusGenbun());
	}
}
