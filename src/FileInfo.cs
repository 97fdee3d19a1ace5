namespace qualalor
{
	/// <summary>
	/// The FileInfo record of a .best file: the version and date of the program that wrote it,
	/// the TTB date and the format version, in the order they are written.
	/// </summary>
	public class FileInfo
	{
		public string ExeVer;
		public string ExeDate;
		public string TTBDate;
		public string FormatVer;
	}
}
