using System.Collections.Generic;

namespace qualalor
{
	/// <summary>
	/// The WakFile record of a .best file: the word-split lines (WakRec).
	/// </summary>
	public class WakFile
	{
		public List<string> File;
	}
}
