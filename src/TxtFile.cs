using System.Collections.Generic;

namespace qualalor
{
	/// <summary>
	/// The TxtFile record of a .best file: the source file name and the source text, one
	/// paragraph a line (GenRec).
	/// </summary>
	public class TxtFile
	{
		public string FileNeme;
		public List<string> File;
	}
}
