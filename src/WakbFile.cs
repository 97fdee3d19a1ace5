using System.Collections.Generic;

namespace qualalor
{
	/// <summary>
	/// The WakbFile record of a .best file: the text groups of each braille line (WakbRec).
	/// </summary>
	public class WakbFile
	{
		public List<string> File;
	}
}
