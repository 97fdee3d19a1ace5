/*
 * Bridges a host editor and a companion TTBGenbun window through shared static state. It reads and
 * writes .best files: an optional %BESX% prefix, a %BEST% header line, then an XML-serialized
 * ArrayList of file info, source text, wakati and phrase records. It keeps up to MAX_CHILD
 * per-window slots in TransData and edits their records as lines are split, joined or retyped.
 * SetFrame must run first because it allocates every slot's lists; OpenBEST then fills a free slot
 * and OpenMainWnd binds it to a window handle. ShowGenbun starts the companion and sends it the
 * selected source text over the ttbpipe2 pipe, while a background ttbpipe1 server applies the text
 * edits sent back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Linq;
using System.Collections;
using System.Runtime.InteropServices;
using System.IO.Pipes;
using System.Security.Principal;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.Threading;

namespace qualalor
{
	/// <summary>
	/// Every member is static, so all windows in the process share one TransData table and one
	/// companion-process state.
	/// </summary>
	public class BestBridge
	{
		/// <summary>
		/// True from a successful TTBGenbun launch in ShowGenbun until Proc_Exited or a "close"
		/// message on ttbpipe1 clears it; CloseMainWnd, FocusGenbun, CheckMainWnd and TopmostWnd
		/// act only while it is set.
		/// </summary>
		public static bool isGenbunShow = false;
		/// <summary>
		/// While true, ShowGenbun returns -1 at once. ShowGenbun sets it at launch, and a "stop"
		/// reply, CheckMainWnd and a "close" message on ttbpipe1 also set it. Only SetStopGenbun or
		/// Proc_Exited clears it, so after a launch the caller must clear it before the next
		/// ShowGenbun gets through.
		/// </summary>
		public static bool isGenbunStop = false;
		/// <summary>
		/// Process id of the launched companion, used by CloseMainWnd to kill it and by FocusGenbun
		/// to activate it; nothing resets it when the process exits.
		/// </summary>
		public static int TTBProcId = 0;
		/// <summary>
		/// Handle of the main window that launched the companion; zero means no owner, and while it
		/// is set ShowGenbun rejects any other window with -2.
		/// </summary>
		public static IntPtr BesWnd = IntPtr.Zero;
		// The strings last returned by OpenBEST and GetGenbun, pinned until the next call.
		private static GCHandle besxHandle;
		/// <summary>
		/// GetGenbun frees and re-pins this only when it reaches its end; its early IntPtr.Zero
		/// returns leave the previous string pinned.
		/// </summary>
		private static GCHandle genbunHandle;
		
		//Beswinのウインドウ構成を構造体の配列にする。
		//この構造体の配列は、標準出力には提供などをBesWinと1対1で対応させるために使用する。
		public struct TTransData {
		
			public IntPtr hWnd;	// メインウインドウのハンドラ。
			public string BESTFileName; // BESTファイル名（フルパス）
			public FileInfo fileInfo;	// FileInfoタグ情報
			public List<string> GenRec;      // 原文の入ったtxtのデータ。行ごとにListの要素をもつ。
			public List<string> WakRec;      // 分かち書きの入ったtxtのデータ。行ごとにListの要素をもつ。
			public List<string> WakbRec;     // 文節情報の入ったtxtのデータ。行ごとにListの要素をもつ。
			/// <summary>
			/// The four lst lists stay index-parallel with WakbRec: row r of each holds the 1st,
			/// 2nd, 3rd and 4th field of every four-field group in WakbRec[r]. lstDanraku[r][0] is
			/// the 1-based paragraph number n that maps row r to GenRec[n-1] and WakRec[n].
			/// </summary>
			public List<List<int>> lstDanraku;       // WakbRecから作る段落のint配列
			public List<List<int>> lstBesPos;        // WakbRecから作る表音文字位置のint配列
			public List<List<int>> lstGenPos;        // WakbRecから作る原文位置のint配列
			public List<List<string>> lstGenbun; // WakbRecから作る原文のstring配列
			/// <summary>
			/// In this class the undo and redo fields are only allocated by SetFrame and cleared or
			/// zeroed by InitTransData.
			/// </summary>
			public int undoCount; // アンドゥの最大段数
			public TBestData[] undoData; // TBestDataをMAX_UNDO段階分保存しているデータ
			public int redoCount; // リドゥの最大段数
			public TBestData[] redoData; // TBestDataをMAX_UNDO段階分保存しているデータ
		}

		/// <summary>
		/// Holds the same record lists as TTransData without the window and file fields; each
		/// slot's undoData and redoData hold MAX_UNDO of these.
		/// </summary>
		public struct TBestData
		{
			public List<string> GenRec;      // 原文の入ったtxtのデータ。行ごとにListの要素をもつ。
			public List<string> WakRec;      // 分かち書きの入ったtxtのデータ。行ごとにListの要素をもつ。
			public List<string> WakbRec;     // 文節情報の入ったtxtのデータ。行ごとにListの要素をもつ。
			public List<List<int>> lstDanraku;       // WakbRecから作る段落のint配列
			public List<List<int>> lstBesPos;        // WakbRecから作る表音文字位置のint配列
			public List<List<int>> lstGenPos;        // WakbRecから作る原文位置のint配列
			public List<List<string>> lstGenbun; // WakbRecから作る原文のstring配列
		}

		/// <summary>
		/// Fixed table of MAX_CHILD slots. Until SetFrame runs, every list field is null, so
		/// InitTransData and the edit methods need SetFrame first. A slot counts as free while its
		/// hWnd is zero.
		/// </summary>
		public static TTransData[] TransData = new TTransData[MAX_CHILD];
		public const int MAX_CHILD = 30;
		public const int MAX_UNDO = 10;
		private const string ExtensionName = ".best";
		private const string BEST_VERSION = "02";
		private const string BEST_FORMAT_VERSION = "2.0.0.0";
		/// <summary>
		/// Stored into WakRec[n] for every paragraph n that an edit rewrites or inserts, replacing
		/// whatever WakRec held for that paragraph.
		/// </summary>
		private const string WAK_EDIT_BES = "\t -1 -1 -1";
		/// <summary>
		/// Message code that Proc_Exited sends with SendMessage to each Beswin main window when the
		/// companion process ends.
		/// </summary>
		public const int BEST_CLOSEGENBUN = 0x65A1;
		/// <summary>
		/// SeitaiMoji[i] is the standard form for the variant ItaiMoji[i]. ItaiDictLoad keeps
		/// entries 0 to ItaiMojiCount-1 sorted by ordinal order of ItaiMoji so that SeitaiTrans can
		/// bisect them. Each array holds at most 10001 entries.
		/// </summary>
		private static string[] SeitaiMoji = new string[10001];
		private static string[] ItaiMoji = new string[10001];
		/// <summary>
		/// Number of loaded dictionary pairs; it stays 0 when the dictionary file is absent.
		/// </summary>
		public static int ItaiMojiCount = 0;

		// BESTファイルを保存する。
		// すでに保存処理がわかっているので実装は比較的簡単？
		public static int BESTSave(string exeName, string fileName, List<string> GenRec, List<string> WakRec, List<string> WakbRec, FileInfo _fileInfo = null) {
			// Returns 0 on success and -1 on any exception. When exeName is given, the version and
			// date come from that executable; otherwise they are copied from _fileInfo, and with
			// both null the FileInfo keeps its defaults. FormatVer is set to BEST_FORMAT_VERSION
			// in either of the first two branches.
			try {
				FileInfo fileInfo = new FileInfo();
				if (exeName != null) {

					// ファイルバージョン取得
					FileVersionInfo ver = FileVersionInfo.GetVersionInfo(exeName);
					fileInfo.ExeVer = ver.FileVersion;
					
					// 更新日付取得
					fileInfo.ExeDate = File.GetLastWriteTime(exeName).ToString("yyyy/MM/dd HH:mm:ss");
					
					// BESTフォーマットバージョン設定
					fileInfo.FormatVer = BEST_FORMAT_VERSION;

				} else if (_fileInfo != null) {
					fileInfo.ExeVer = _fileInfo.ExeVer;
					fileInfo.ExeDate = _fileInfo.ExeDate;
					fileInfo.TTBDate = _fileInfo.TTBDate;
					fileInfo.FormatVer = BEST_FORMAT_VERSION;
				}
				
				// 一時txtファイルのデータ作成
				TxtFile txtFile = new TxtFile();
				// The source-text name is stored only when fileName's extension differs from
				// .best; SaveBEST always passes a .best path, so from there FileNeme stays unset.
				if (ExtensionName != Path.GetExtension(fileName)) {
					txtFile.FileNeme = Path.GetFileName(fileName);
				}
				txtFile.File = GenRec;

				// 一時wakファイルのデータ作成
				WakFile wakFile = new WakFile();
				wakFile.File = WakRec;

				// 一時wakbファイルのデータ作成
				WakbFile wakbFile = new WakbFile();
				wakbFile.File = WakbRec;

				// The order matters: BESTLoad and MokurokuLoad read item 0 as FileInfo, 1 as
				// TxtFile, 2 as WakFile and 3 as WakbFile.
				ArrayList added = new ArrayList();
				added.Add(fileInfo);
				added.Add(txtFile);
				added.Add(wakFile);
				added.Add(wakbFile);
		
				//シリアライズに利用するクラスの型の配列を作成
				Type[] types =
					new Type[] {typeof(FileInfo), typeof(TxtFile), typeof(WakFile), typeof(WakbFile)};

				//シリアライズするオブジェクトのクラスを指定して、XmlSerializer作成
				using (StreamWriter sw = new StreamWriter(Path.GetDirectoryName(fileName) + "\\" + Path.GetFileName(fileName), true)) {
					// The writer opens in append mode, so anything already in the file stays in
					// front of the new header; BESTLoad copies such leading bytes into its
					// temporary .~besx file.
					sw.NewLine = "\r\n";
					XmlSerializer serializer = new XmlSerializer(typeof(ArrayList), types);

					// The header is a newline, %BEST% plus BEST_VERSION, and a newline. BESTLoad
					// takes the two characters after %BEST% as the version, so BEST_VERSION must
					// stay two digits.
					sw.Write("\n%BEST%" + BEST_VERSION + "\n");
					serializer.Serialize(sw, added);
				}
			}
			catch {
				return -1;
			}
			return 0;
		}
		
		/// <summary>
		/// Returns 0 on success, -1 when the user refuses or the version is unsupported, -2 for a
		/// missing file, -3 on other errors and -4 when the temp folder cannot be written. It makes
		/// two passes over fileName: the bytes before the %BEST% line go to a temporary .~besx
		/// file, then the lines after it go to a temporary .ttb file that is loaded as XML. With
		/// isBESRead, OutFileName gets the .~besx path if a %BESX% chunk was seen; otherwise it
		/// gets the stored source-text name.
		/// </summary>
		public static int BESTLoad(string fileName, bool isBESRead, ref string OutFileName, ref List<string> GenRec, ref List<string> WakRec, ref List<string> WakbRec, ref FileInfo fileInfo) {
			// 初期化
			string strTempPath = Path.GetTempPath() + "best";
			try {
				// Creating and deleting a test subfolder checks write access before any work; a
				// failure shows T018 and returns -4.
				if (Directory.Exists(strTempPath) == false) {
					Directory.CreateDirectory(strTempPath);

				}
				Directory.CreateDirectory(strTempPath + "\\test");
				Directory.Delete(strTempPath + "\\test");
			} catch {
				MessageBox.Show("T018 パス'" + strTempPath + "'へのアクセスが拒否されました。", "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return -4;
			}
			try {
				bool besx = false;
				// Any earlier copy is deleted first because the output stream below uses
				// FileMode.CreateNew, which fails if the file exists.
				string strTempBestx = strTempPath + "\\" + Path.GetFileNameWithoutExtension(fileName) + ".~besx";
				File.Delete(strTempBestx);

				using (FileStream fi = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.None))
				using (FileStream fo = new FileStream(strTempBestx, FileMode.CreateNew, FileAccess.Write, FileShare.None))
				{
					int c;
					// Chunks end at a CR byte (13) until a %BESX% chunk is seen, and at LF (10)
					// after it. Each 5 KiB buffer holds one chunk including its separator byte.
					int sepc = 13;
					int length_0 = 0;
					int length_1 = 0;
					byte[] buffer_0 = new byte[1024 * 5];
					byte[] buffer_1 = new byte[1024 * 5];

					while (true)
					{
						string target;
						string target_n1;

						// buffer_1 is a one-chunk lookahead: after the first pass its chunk
						// becomes the current one, so each loop tests both the current chunk and
						// the next one.
						if (length_1 > 0)
						{
							buffer_0 = (byte[])buffer_1.Clone();
							for (int i = 0; i < length_1; i++)
							{
								buffer_1[i] = 0;
							}
							length_0 = length_1;
							length_1 = 0;
						}
						else
						{
							do
							{
								c = fi.ReadByte();
								buffer_0[length_0++] = (byte)c;
							}
							while (c != sepc);
						}

						do
						{
							c = fi.ReadByte();
							buffer_1[length_1++] = (byte)c;
						}
						while (c != sepc);

						target = Encoding.Default.GetString(buffer_0);
						target_n1 = Encoding.Default.GetString(buffer_1);

						// A chunk containing %BESX% gets an extra CR LF written in front of it and
						// switches the separator to LF; the chunk itself is still written by the
						// shared write below.
						if ((7 < target.Length && target.IndexOf("%BESX%") >= 0))
						{
							besx = true;
							fo.WriteByte((byte)13);
							fo.WriteByte((byte)10); // 改行コード
							sepc = 10;
						}
						else if (7 < target_n1.Length && target_n1.IndexOf("%BEST%") >= 0)
						{
							// When the next chunk holds %BEST%, the current chunk is written
							// without its last byte (its separator) and copying stops, so the
							// .~besx file ends just before the %BEST% line.
							fo.Write(buffer_0, 0, length_0 - 1); // %BEST%行の改行コードは書き込まない
							break;
						}

						// The used bytes are zeroed because GetString decodes the whole 5 KiB
						// buffer, not just length_0 bytes, so stale bytes would otherwise reach
						// the next search.
						fo.Write(buffer_0, 0, length_0);
						for (int i = 0; i < length_0; i++)
						{
							buffer_0[i] = 0;
						}
						length_0 = 0;
					}
				}

				// 元のBESTファイルから %BEST%行 以降を切り出してテキストファイルを作る

				if (isBESRead) {
					// OutFileName changes only when a %BESX% chunk was found; OpenBEST starts it
					// empty, so for files without such a chunk it pins an empty string.
					if (besx) {
						OutFileName = strTempBestx;
					}
				}

				string bestVer = "";
				string strTempPathBest = strTempPath + "\\" + Path.GetFileNameWithoutExtension(fileName) + ".ttb";
				using (StreamReader sr = new StreamReader(fileName))
				{
					using (StreamWriter sw = new StreamWriter(strTempPathBest))
					{
						// Every line up to and including the first one that begins with %BEST% and
						// has at least 7 characters is skipped, and every later line is copied.
						// For the header %BEST%02, Substring(6, 2) yields "02".
						bool isSkip = false;
						do
						{
							string line = sr.ReadLine();
							if (isSkip == false)
							{
								if ((7 > line.Length || line.IndexOf("%BEST%") != 0) == false)
								{
									isSkip = true;
									bestVer = line.Substring(6, 2);
								}
							}
							else
							{
								sw.WriteLine(line);
							}
						}
						while (sr.EndOfStream == false);
					}
				}

				// A file whose %BEST% version is above BEST_VERSION is refused. A file with no
				// %BEST% line leaves bestVer empty, int.Parse throws, and the general catch
				// returns -3.
				if (int.Parse(BEST_VERSION) < int.Parse(bestVer)) {
					MessageBox.Show("T019 このBESTファイルを読み込むことができませんでした。\r\n最新の自動点訳システムにアップデートしてください。", "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					File.Delete(strTempPathBest);
					File.Delete(strTempBestx);
					return -1;
				}
				
				//シリアライズに利用するクラスの型の配列を作成
				Type[] types =
					new Type[] {typeof(FileInfo), typeof(TxtFile), typeof(WakFile), typeof(WakbFile)};

				ArrayList items;
				
				// XmlDocumentを作成
				XmlDocument doc = new XmlDocument();
				// Keeping whitespace stops XmlDocument from dropping whitespace-only text nodes,
				// such as a line made only of spaces, when it loads the file.
				doc.PreserveWhitespace = true;
				doc.Load(strTempPathBest);

				// 要素ごとにデシリアライズでデータをリストに格納する
				using (XmlNodeReader nr = new XmlNodeReader(doc.DocumentElement)) {
					XmlSerializer serializer = new XmlSerializer(typeof(ArrayList), types);
					items = (ArrayList)serializer.Deserialize(nr);
				}
				
				File.Delete(strTempPathBest);
				// The .~besx copy is kept only when the caller asked for it through isBESRead.
				if (isBESRead == false) {
					File.Delete(strTempBestx);
				}
				if (1 <= items.Count) {
					fileInfo = (FileInfo)items[0];
				}
				var vv = new Version(BEST_FORMAT_VERSION);
				var vb = new Version(fileInfo.FormatVer);
				if (vv < vb) {
					DialogResult dr = MessageBox.Show("T020 このBESTファイルのバージョンが異なります。\r\nこのまま読み込むと情報が欠落する場合があります。\r\n読み込みますか？", "確認", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
					if (DialogResult.Yes != dr) {
						File.Delete(strTempBestx);
						return -1;
					}
				}
				else if (vv > vb) {
					if (isBESRead) {
						File.Delete(strTempBestx);
						MessageBox.Show("T026 このBESTファイルは古い形式(" + vb.ToString() + ")のため読み込めません。", "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
						return -1;
					}
				}
				// Trailing items that are missing leave the caller's lists untouched, so a short
				// file keeps whatever the ref arguments already held.
				if ( 2 <= items.Count) {
					if (isBESRead == false) {
						OutFileName = ((TxtFile)items[1]).FileNeme;
					}
					GenRec = ((TxtFile)items[1]).File;
				}
				if (3 <= items.Count) {
					WakRec = ((WakFile)items[2]).File;
				}
				if (4 <= items.Count) {
					WakbRec = ((WakbFile)items[3]).File;
				}
			} catch(FileNotFoundException ) {
				MessageBox.Show("T021 ファイルを読み込むことができませんでした。", "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return -2;
			} catch {
				MessageBox.Show("T022 ファイルを読み込むことができませんでした。", "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return -3;
			}
			return 0;
		}

		/// <summary>
		/// Deserializes fileName directly as the ArrayList, without BESTLoad's %BEST% header
		/// handling. It returns through Rec the first line of the wakati item at index 2; Rec stays
		/// unchanged when that item or line is absent. Returns 0, -2 for a missing file, and -1 for
		/// any other error.
		/// </summary>
		public static int MokurokuLoad(string fileName, ref string Rec) {
			try{
				//シリアライズに利用するクラスの型の配列を作成
				Type[] types =
					new Type[] {typeof(FileInfo), typeof(TxtFile), typeof(WakFile), typeof(WakbFile)};
			
				//シリアライズするオブジェクトのクラスを指定して、XmlSerializer作成
				Object ds;
				using (StreamReader sr = new StreamReader(fileName)) {
					XmlSerializer serializer =
						new XmlSerializer(typeof(ArrayList), types);

					//StreamReaderとXmlReaderから目次BESを読み込んでデシリアライズして、型変換も行う。
					ds = serializer.Deserialize(sr);
				}

				ArrayList list = (ArrayList)ds;
				
				if (3 <= list.Count) {
					List<string> work = ((WakFile)list[2]).File;
					if (1 <= work.Count) {
						Rec = work[0];
					}
				}
			}
			catch (FileNotFoundException) {
				return -2;
			}
			catch {
				return -1;
			}
			return 0;
		}

		/// <summary>
		/// Returns the index of the first occurrence of SubStr at or after StartPosition, or -1.
		/// For example, InStr(2, "abcabc", "bc") tries positions 2, 3 and 4 and returns 4. The
		/// search stops at Length minus SubStr.Length, so a start past that returns -1.
		/// </summary>
		public static int InStr(int StartPosition, string MasterStr, string SubStr)
		{
			int InStr;
			int I;
			int Len_SubStr;

			InStr = -1;

			Len_SubStr = SubStr.Length;
			I = StartPosition;

			while(I < MasterStr.Length - Len_SubStr + 1){

				if(MasterStr.Substring(I, Len_SubStr) == SubStr){
					InStr = I;
					break;
				}
    			I = I + 1;
			}
			return InStr;
		}
		/// <summary>
		/// Clamps a Substring call. Null comes back as null, a negative Start returns the whole
		/// input, and a Start at or past the end or a negative Len gives an empty string. The
		/// length shrinks until it fits: for "abcdef" with Start 4 and Len 10, uruuchi starts at 6,
		/// steps down to 2, and the result is "ef".
		/// </summary>
		public static string InSubstring(string Sorce, int Start, int Len)
		{
			string InSubstring = "";
			int uruuchi;
			int L;
			L = Len;

			if (Sorce == null) return Sorce;					//なるべく予定値を出すバグ回避発想で
			if (0 > Start) return Sorce;						// エラー値として渡された内容をそのまま出して、
			if (Sorce.Length <= Start) return InSubstring;		// 切り出しを試みない。
			if (Sorce.Length < L) uruuchi = Sorce.Length;
			else uruuchi = L;

			while ((Sorce.Length < Start + uruuchi) && (1 < uruuchi)) {
					uruuchi--;
				}
				if (Sorce.Length < Start + uruuchi) return InSubstring;

			if (0 > uruuchi) return InSubstring;				// Len に負の値を予期していないので

            InSubstring = Sorce.Substring(Start, uruuchi);
			return InSubstring;
		}
		public static string GetItem (string InputString, ref int StartPosition, string Delimiter)
		{
			// InputStringをStartPositionから始めて、Delimiterが出てくるまでの文字列を返す
			// InputString：分解する文字列
			// StartPosition：検索開始位置
			// Delimiter：区切り文字
			// 戻り値：検索した文字列
			// 検索した結果、部分文字列が発見できたら、StartPositionは区切り文字の直後の位置を返す

			// ByRef StartPosition　StartPosition、UBound(InputString)を超えることもありえる。
			string GetItem = string.Empty;
			int temppos;							// InStrがAsLongだから。

			// エラー処理 VBのバグ回避の習慣になれてしまった
			temppos = InStr(StartPosition, InputString, Delimiter);
			// With no delimiter left, the rest of the string is returned and StartPosition moves
			// to the end, so the next call returns an empty string. For a, tab, b starting at 0,
			// successive calls give "a" (position 2), then "b" (position 3), then an empty string.
			if(temppos < 0) { 
				if (StartPosition > InputString.Length) {
					GetItem = string.Empty;
				} else {
					GetItem = InSubstring(InputString, StartPosition, InputString.Length);
					StartPosition = InputString.Length;
				}
			} else {
				GetItem = InSubstring(InputString, StartPosition, temppos - StartPosition);
				StartPosition = temppos + Delimiter.Length;
			}
			return GetItem;
		}

		/// <summary>
		/// Each line of the dictionary is a standard form, a tab, then a variant form; any further
		/// fields are ignored. Entries are insertion-sorted by the ordinal order of the variant,
		/// with a new entry going after any equal ones. Reading stops silently on any exception.
		/// </summary>
		public static void ItaiDictLoad()
		{
			string strDelim = "\t";		// その他どんな要因があろうと、置換辞書はタブ区切り

			// 異体字辞書読み込み
			string strFile = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\fentato\\TxtToBrl\\dict\\" + "異体字" + ".txt";
			if (File.Exists(strFile) == false) { 
		        ItaiMojiCount = 0;
				return;
			}
			using(StreamReader sr = new StreamReader(strFile)){
				try {
			        while (sr.Peek() > -1) {
			            string inputString = sr.ReadLine();
						int StartPosition = 0;
			            string strDuc0 = GetItem(inputString, ref StartPosition, strDelim);
						string strDuc1 = GetItem(inputString, ref StartPosition, strDelim);
						// SerchHit ends as the first index whose variant sorts after the new one,
						// or as the count when none does, and the entries from there up shift one
						// place right. With ["A","C"] and a new "B", SerchHit is 1 and the result
						// is ["A","B","C"].
						int SerchHit = ItaiMojiCount;
						for (int i = 0; i < ItaiMojiCount; i++) {
							if (0 < string.CompareOrdinal(ItaiMoji[i], strDuc1)) {
								SerchHit = i;
								break;
							}
						}

						for (int i = ItaiMojiCount; i >= SerchHit + 1; i--) {
							SeitaiMoji[i] = SeitaiMoji[i - 1];
							ItaiMoji[i] = ItaiMoji[i - 1];
						}
						SeitaiMoji[SerchHit] = strDuc0;
						ItaiMoji[SerchHit] = strDuc1;
				 	    ItaiMojiCount++;
			        }
					return;
				} catch {
					return;
				}
			}
		}

		// 異体字を制定
		public static bool SeitaiTrans(ref string Moji, ref string Moji2)
		{
			// Replaces Moji with its standard form and returns true when it is a listed variant;
			// otherwise it returns false and leaves Moji as it was.
			bool SeitaiTransReturn  = false;
			int upper = 0;
			int lower = 0;
			int kugiri = 0;
			bool isItaiMoji = false;
			
			kugiri = 0;
			// upper starts one past the last entry, so the midpoint can reach index ItaiMojiCount.
			// Because lower starts at 0, the midpoint never reaches index 0, so indexes 0 and 1
			// are checked afterwards. With ["A","B","C"] and Moji "A", the probes hit 2 then 1,
			// the loop ends with upper 1, and the fallback finds index 0.
			upper = ItaiMojiCount + 1;
			lower = 0;
			isItaiMoji = false;

			while ((upper - lower) > 1) {
				kugiri = (upper + lower) / 2;
				
				if (ItaiMoji[kugiri] == Moji) {
					isItaiMoji = true;
					break;
				}
				
				if (0 < string.CompareOrdinal(ItaiMoji[kugiri], Moji)) {
					upper = kugiri;
				} else {
					lower = kugiri;
				}
			}
			
			// 情けないが数えるほどしか入っていないので２分法の効果はほとんど無い。
			
			if(isItaiMoji == false && (upper - lower) <= 1){
				if (ItaiMoji[0] == Moji) {
					kugiri = 0;
					isItaiMoji = true;
				} else if (ItaiMoji[1] == Moji) {
					kugiri = 1;
					isItaiMoji = true;
				}
			}
			
			// 2byte文字対応
			if (isItaiMoji == false && Moji2 != string.Empty && ContainSurrogatePair(Moji + Moji2))
			{
				// When Moji and Moji2 together form a surrogate pair, the combined text is looked
				// up instead. On success Moji holds the standard form and Moji2 is left empty,
				// telling the caller the second unit was used; on failure Moji2 gets its old value
				// back.
				string Moji3 = Moji + Moji2;
				string Moji2Org = Moji2;
				Moji2 = string.Empty;
				if (SeitaiTrans(ref Moji3, ref Moji2))
				{
					Moji = Moji3;
					return true;
				}
				else
				{
					Moji2 = Moji2Org;
					return false;
				}
			}
			if (isItaiMoji == true) {
				Moji = SeitaiMoji[kugiri];
				SeitaiTransReturn = true;
			} else {
				SeitaiTransReturn = false;
			}

			return SeitaiTransReturn;
		}

		/// <summary>
		/// 文字列が、サロゲートペアの文字を含んでいるかどうか調べます。
		/// </summary>
		/// <param name="s">調べる文字列</param>
		/// <returns>サロゲートペアの文字を含んでいる場合はtrue</returns>
		public static bool ContainSurrogatePair(string s)
		{
			// Every adjacent pair is tested, so a lone high or low surrogate does not count as a
			// pair.
			if (s == null || s.Length < 2)
				// nullか長さ1以下なら普通の文字列
				return false;

			for (int i = 0; i < s.Length - 1; i++)
			{
				// サロゲートペアなら、U+10000以上
				if (char.IsSurrogatePair(s[i], s[i + 1]))
					return true;
			}

			// サロゲートペアが見つからない
			return false;
		}
		
		/// <summary>
		/// Clears slots and reports an index. A zero hWnd with nullMode 0 clears all MAX_CHILD
		/// slots and returns 0. A zero hWnd with nullMode 1 clears the first slot whose hWnd is
		/// zero and returns its index, or -1 when none is free. A nonzero hWnd clears its bound
		/// slot and returns that index, or 0 when none matches. Lists are cleared, not replaced, so
		/// SetFrame must have allocated them.
		/// </summary>
		private static int InitTransData(IntPtr hWnd, int nullMode = 0)
		{
			for (int idx = 0; idx < MAX_CHILD; idx++)
			{
				if (hWnd == IntPtr.Zero) {
					// A slot loaded by OpenBEST keeps a zero hWnd until OpenMainWnd claims it, so
					// in nullMode 1 a second OpenBEST before that call picks and clears the same
					// slot.
					if(nullMode == 0 || TransData[idx].hWnd == IntPtr.Zero) {
					TransData[idx].hWnd = IntPtr.Zero;
					TransData[idx].BESTFileName = string.Empty;
					TransData[idx].fileInfo = new FileInfo();
					TransData[idx].GenRec.Clear();
					TransData[idx].WakRec.Clear();
					TransData[idx].WakbRec.Clear();
					TransData[idx].lstDanraku.Clear();
					TransData[idx].lstBesPos.Clear();
					TransData[idx].lstGenPos.Clear();
					TransData[idx].lstGenbun.Clear();
					TransData[idx].undoCount = 0;
					TransData[idx].redoCount = 0;
					for (int i = 0; i < MAX_UNDO; i++) {
						TransData[idx].undoData[i].GenRec.Clear();
						TransData[idx].undoData[i].WakRec.Clear();
						TransData[idx].undoData[i].WakbRec.Clear();
						TransData[idx].undoData[i].lstDanraku.Clear();
						TransData[idx].undoData[i].lstBesPos.Clear();
						TransData[idx].undoData[i].lstGenPos.Clear();
						TransData[idx].undoData[i].lstGenbun.Clear();
					}
						if(nullMode == 1) {
							return idx;
						}
					}
				} else if (TransData[idx].hWnd == hWnd) {
					TransData[idx].hWnd = IntPtr.Zero;
					TransData[idx].BESTFileName = string.Empty;
					TransData[idx].fileInfo = new FileInfo();
					TransData[idx].GenRec.Clear();
					TransData[idx].WakRec.Clear();
					TransData[idx].WakbRec.Clear();
					TransData[idx].lstDanraku.Clear();
					TransData[idx].lstBesPos.Clear();
					TransData[idx].lstGenPos.Clear();
					TransData[idx].lstGenbun.Clear();
					TransData[idx].undoCount = 0;
					TransData[idx].redoCount = 0;
					for (int i = 0; i < MAX_UNDO; i++) {
						TransData[idx].undoData[i].GenRec.Clear();
						TransData[idx].undoData[i].WakRec.Clear();
						TransData[idx].undoData[i].WakbRec.Clear();
						TransData[idx].undoData[i].lstDanraku.Clear();
						TransData[idx].undoData[i].lstBesPos.Clear();
						TransData[idx].undoData[i].lstGenPos.Clear();
						TransData[idx].undoData[i].lstGenbun.Clear();
					}
					return idx;
				}
			}
			if(nullMode == 1) {
				return -1;
			}
			return 0;
		}

		/// <summary>
		/// Replaces the text of phrase bunsetu in row danraku of slot index with str; the ttbpipe1
		/// server calls it. It rebuilds WakbRec[danraku] from the four lists, rebuilds the
		/// paragraph text GenRec[n-1] from the rows whose first paragraph number is n, and marks
		/// WakRec[n] with WAK_EDIT_BES. Any index out of range returns false before anything
		/// changes.
		/// </summary>
		public static bool ChangeTransGenbun(int index, int danraku, int bunsetu, string str)
		{
			if (index < 0 || index >= MAX_CHILD) return false;
			
			if (danraku < 0 || bunsetu < 0) return false;
			if (TransData[index].lstGenbun.Count <= danraku) return false;
			if (TransData[index].lstGenbun[danraku].Count <= bunsetu) return false;
			if (TransData[index].lstDanraku.Count <= danraku || TransData[index].lstBesPos.Count <= danraku
				|| TransData[index].lstGenPos.Count <= danraku || TransData[index].WakbRec.Count <= danraku) return false;
			if (TransData[index].lstDanraku[danraku].Count < TransData[index].lstGenbun[danraku].Count
				|| TransData[index].lstBesPos[danraku].Count < TransData[index].lstGenbun[danraku].Count
				|| TransData[index].lstGenPos[danraku].Count < TransData[index].lstGenbun[danraku].Count) return false;

			int curDanraku = TransData[index].lstDanraku[danraku][0];
			// curDanraku is 1-based: paragraph 3 uses GenRec[2] and WakRec[3], which is why GenRec
			// needs at least n entries and WakRec more than n.
			if (curDanraku < 1 || TransData[index].GenRec.Count < curDanraku || TransData[index].WakRec.Count <= curDanraku) return false;
			
			TransData[index].lstGenbun[danraku][bunsetu] = str;
			
			string workGenbun = string.Empty;
			// The rebuilt line joins every four-field group with tabs. Groups (1,0,0,"ab") and
			// (1,9999,5,"") give 1, 0, 0, ab, 1, 9999, 5 and an empty last field, all
			// tab-separated, which OpenBEST's parser reads back as the same groups.
			for (int i = 0; i < TransData[index].lstGenbun[danraku].Count; i++) {
				if (1 <= workGenbun.Length) {
					workGenbun = workGenbun + "\t";
				}
				workGenbun = workGenbun
					+ TransData[index].lstDanraku[danraku][i].ToString()
					+ "\t"
					+ TransData[index].lstBesPos[danraku][i].ToString()
					+ "\t"
					+ TransData[index].lstGenPos[danraku][i].ToString()
					+ "\t"
					+ TransData[index].lstGenbun[danraku][i];
			}

			int count = 0;
			string workGenbun2 = string.Empty;
			string workWakRec2 = WAK_EDIT_BES;
			// Rows sharing the paragraph number are joined in order. In every row after the first
			// of a consecutive run, a first phrase that is empty or only whitespace is skipped;
			// count resets to 0 on any row with another number.
			for (int i = 0; i < TransData[index].lstDanraku.Count; i++) {
				if (TransData[index].lstDanraku[i][0] == curDanraku)
				{
					count++;
					for (int j = 0; j < TransData[index].lstGenbun[i].Count; j++) {
						if (2 <= count) {
							if (0 < j || 0 < TransData[index].lstGenbun[i][j].Trim().Length) {
								workGenbun2 += TransData[index].lstGenbun[i][j];
							}
						} else {
							workGenbun2 += TransData[index].lstGenbun[i][j];
						}
					}
				} else {
					count = 0;
				}
			}

			TransData[index].WakbRec[danraku] = workGenbun;
			TransData[index].GenRec[curDanraku - 1] = workGenbun2;
			TransData[index].WakRec[curDanraku] = workWakRec2;

			return true;
		}

		/// <summary>
		/// Updates the slot bound to hWnd after a line break at BES position curBunsetu in row
		/// curDanraku. crMode 0 collapses the row into a text group and a closing group. crMode 1
		/// does the same and moves the phrases after the cut into a new row below. crMode 2 with
		/// the cut after the first phrase, and crMode 4, insert an empty row above. crMode 3 near
		/// the row's end inserts an empty row below, and the remaining cases insert the tail as a
		/// new row below. Returns false when hWnd has no slot or the position is out of range.
		/// </summary>
		public static bool ChangeTransBesInput(IntPtr hWnd, int curDanraku, int curBunsetu, int crMode)
		{
			// 対象のメインウインドウから、段落数、文節数をもとにして
			// 構造体から 段落、原文位置、原文の 位置を見つける
			int index = -1;
			for (int i = 0; i < MAX_CHILD; i++)
			{
				if (hWnd == TransData[i].hWnd)
				{
					index = i;
					break;
				}
			}
			if (index < 0) return false;

			// 表音文字段落数、位置から段落のみを見つけ出す。
			
			if (curDanraku < 0 || curBunsetu < 0) return false;
			if (TransData[index].lstBesPos.Count <= curDanraku) return false;
			// curBunsetu may not exceed the row's largest BES position; rows rebuilt by these
			// methods end with a 9999 group, which makes that bound 9999 for them.
			if (TransData[index].lstBesPos[curDanraku].Max() < curBunsetu) return false;

			int curBunsetuEnd = 0;
			// curBunsetuEnd counts the phrases before the cut: all of them for crMode 0, otherwise
			// those whose BES position is at most curBunsetu, with a minimum of 1. With positions
			// [0,4,9,9999] and curBunsetu 5 it is 2, so phrases 0 and 1 stay and phrases 2 onward
			// form margin_Genbun.
			if (crMode == 0) {
				curBunsetuEnd = TransData[index].lstBesPos[curDanraku].Count;
			} else {
				foreach (int n in TransData[index].lstBesPos[curDanraku]) {
					if(n > curBunsetu) break;
					curBunsetuEnd++;
				}
				if (1 > curBunsetuEnd) {
					curBunsetuEnd = 1;
				}
			}

			int m_curDanraku = TransData[index].lstDanraku[curDanraku][0];
			int m_BESPos = TransData[index].lstBesPos[curDanraku][0];
			int m_GenPos = TransData[index].lstGenPos[curDanraku][0];
			int m_BESPos2 = 9999;
			
			int m_GenPos2 = 0;
			// For crMode 0 this takes the last phrase's source position; for any other mode the
			// value is replaced below.
			if (0 < curBunsetuEnd || 0 == crMode) {
				m_GenPos2 = TransData[index].lstGenPos[curDanraku][curBunsetuEnd - 1];
			} else {
				m_GenPos2 = TransData[index].lstGenPos[curDanraku][curBunsetuEnd];
			}
			
			string m_Genbun = string.Empty;
			for (int i = 0; i < curBunsetuEnd; i++) {
				m_Genbun += TransData[index].lstGenbun[curDanraku][i];
			}


			// WakbRecが同じ段落番号に再び登場すると、Wakdataの情報量が減っているはずなのに
			// WakRec.AddやWakbRec.Insertが実行されてしまう。
			bool arm_Danraku = false;			// あーむどだんらく　名前は二度と変えない

			// ここから処理 互換性への配慮
			
			//段落1つ目で段落を返さないといけない。
			{ // local var 変数を囲って見えなくする
				// arm_Danraku becomes true when two or more rows carry this paragraph number. In
				// that case GenRec and WakRec are left alone and later rows keep their numbers, so
				// only WakbRec and the four row lists change.
				int j = 0;
				for (int i = 0; i < TransData[index].lstDanraku.Count; i++) {
					if (TransData[index].lstDanraku[i][0] == m_curDanraku ) {
						j++;
						if(2 <= j) {
							arm_Danraku = true;		// WakbRecが操作されて同じ値をもつ段落が後から出てくるか見る
							break;
						}
					}
				}
			}
			
			int margin_BESPos2 = 9999;
			int margin_GenPos2 = 0;
			string margin_Genbun = string.Empty;

			// For every nonzero crMode, m_GenPos2 becomes the source position of the first phrase
			// after the cut, and the closing group written below uses it.
			if (0 != crMode) {
				// margin値を待避
				m_GenPos2 = TransData[index].lstGenPos[curDanraku][curBunsetuEnd ];

				// 次の段落位置が終端位置
				for (int i = curBunsetuEnd ; i < TransData[index].lstGenbun[curDanraku].Count; i++) {
					margin_Genbun  += TransData[index].lstGenbun[curDanraku][i];
				}
			}

			// 順次データを更新する
			if(1 >= crMode) {
				TransData[index].lstDanraku[curDanraku].Clear();
				TransData[index].lstBesPos[curDanraku].Clear();
				TransData[index].lstGenPos[curDanraku].Clear();
				TransData[index].lstGenbun[curDanraku].Clear();
				
				TransData[index].lstDanraku[curDanraku].Add(m_curDanraku);
				TransData[index].lstBesPos[curDanraku].Add(m_BESPos);
				TransData[index].lstGenPos[curDanraku].Add(m_GenPos);
				TransData[index].lstGenbun[curDanraku].Add(m_Genbun);
				
				TransData[index].lstDanraku[curDanraku].Add(m_curDanraku);
				TransData[index].lstBesPos[curDanraku].Add(m_BESPos2);
				TransData[index].lstGenPos[curDanraku].Add(m_GenPos2);
				TransData[index].lstGenbun[curDanraku].Add("");
				
				TransData[index].WakbRec[curDanraku] = string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t", m_curDanraku, m_BESPos, m_GenPos, m_Genbun, m_curDanraku, m_BESPos2, m_GenPos2);
				if (arm_Danraku == false) {
					TransData[index].GenRec[m_curDanraku - 1] = m_Genbun;
					TransData[index].WakRec[m_curDanraku] = WAK_EDIT_BES ;
				}
			}

			if(0 != crMode) {
				List<int> workDanraku = new List<int>();
				List<int> workBESPos = new List<int>();
				List<int> workGenPos = new List<int>();
				List<string> workGenbun =new List<string>();
				
				// Without shared rows the new row takes the next paragraph number. The
				// above-insert branch takes that back, because there the new row takes the current
				// number and the current row moves down.
				if (arm_Danraku == false) {
					m_curDanraku++;
				}
				
				// 残す位置は 4
				if(((2 == crMode) && (1 == curBunsetuEnd))
				|| 4 == crMode){
					if (arm_Danraku == false) {
						m_curDanraku--;
					}
					// In the above-insert case the empty row goes at index curDanraku and
					// curDanraku is not advanced, so the renumbering loop starts at the
					// pushed-down current row. GenRec gets an empty paragraph at n-1 and WakRec
					// gets the marker at n.
					margin_Genbun = "";
					string _workWakRec1 = WAK_EDIT_BES;
					string _workWakbRec1 = string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t", m_curDanraku, 0, 0, margin_Genbun, m_curDanraku, margin_BESPos2, margin_GenPos2);
					for (int i = 0; i < 2; i++) {
						workDanraku.Add(m_curDanraku);
						int tmpBESPos = i == 0 ? 0 : m_BESPos2;
						workBESPos.Add(tmpBESPos);
						workGenPos.Add(0);
						workGenbun.Add("");
					}
					TransData[index].lstDanraku.Insert(curDanraku , workDanraku);
					TransData[index].lstBesPos.Insert(curDanraku, workBESPos);
					TransData[index].lstGenPos.Insert(curDanraku, workGenPos);
					TransData[index].lstGenbun.Insert(curDanraku, workGenbun);
					TransData[index].WakbRec.Insert(curDanraku, _workWakbRec1);
					if (arm_Danraku == false) {
						TransData[index].GenRec.Insert(m_curDanraku - 1, margin_Genbun);	// この位置、WakRecにないので挿入
						TransData[index].WakRec.Insert(m_curDanraku, _workWakRec1);
					}
				}
				else if((3 == crMode) && ((curBunsetuEnd + 1) >= (TransData[index].lstBesPos[curDanraku].Count - 1))) {
					// This below-insert of an empty row is taken when curBunsetuEnd + 1 reaches
					// Count - 1; with four groups it needs a curBunsetuEnd of 2 or more. It
					// appends when the new index is past the end of WakbRec.
					curDanraku++;
					margin_Genbun = "";
					string workWakRec1 = WAK_EDIT_BES;
					string workWakbRec1 = string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t", m_curDanraku, 0, 0, margin_Genbun, m_curDanraku, margin_BESPos2, margin_GenPos2);
					for (int i = 0; i < 2; i++) {
						workDanraku.Add(m_curDanraku);
						int tmpBESPos = i == 0 ? 0 : m_BESPos2;
						workBESPos.Add(tmpBESPos);
						workGenPos.Add(0);
						workGenbun.Add("");
					}
					if (TransData[index].WakbRec.Count > curDanraku) {
						TransData[index].lstDanraku.Insert(curDanraku, workDanraku);
						TransData[index].lstBesPos.Insert(curDanraku, workBESPos);
						TransData[index].lstGenPos.Insert(curDanraku, workGenPos);
						TransData[index].lstGenbun.Insert(curDanraku, workGenbun);
						TransData[index].WakbRec.Insert(curDanraku, workWakbRec1);
						if (arm_Danraku == false) {
							TransData[index].GenRec.Insert(m_curDanraku - 1, margin_Genbun);
							TransData[index].WakRec.Insert(m_curDanraku, workWakRec1);
						}
					} else {
						TransData[index].lstDanraku.Add(workDanraku);
						TransData[index].lstBesPos.Add(workBESPos);
						TransData[index].lstGenPos.Add(workGenPos);
						TransData[index].lstGenbun.Add(workGenbun);
						TransData[index].WakbRec.Add(workWakbRec1);
						if (arm_Danraku == false) {
							TransData[index].GenRec.Add(margin_Genbun);
							TransData[index].WakRec.Add(workWakRec1);
						}
					}
				} else {
					// Otherwise the phrases after the cut become a new row below: a text group at
					// positions 0 and 0, then a closing group at BES 9999 and source position 0.
					curDanraku++;
					string workWakRec1 = WAK_EDIT_BES;
					string workWakbRec1 = string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t", m_curDanraku, 0, 0, margin_Genbun, m_curDanraku, margin_BESPos2, margin_GenPos2);
					workDanraku.Add(m_curDanraku);
					workBESPos.Add(0);
					workGenPos.Add(0);
					workGenbun.Add(margin_Genbun);
					workDanraku.Add(m_curDanraku);
					workBESPos.Add(margin_BESPos2);
					workGenPos.Add(margin_GenPos2);
					workGenbun.Add("");
					if (TransData[index].WakbRec.Count > curDanraku) {
						TransData[index].lstDanraku.Insert(curDanraku, workDanraku);
						TransData[index].lstBesPos.Insert(curDanraku, workBESPos);
						TransData[index].lstGenPos.Insert(curDanraku, workGenPos);
						TransData[index].lstGenbun.Insert(curDanraku, workGenbun);
						TransData[index].WakbRec.Insert(curDanraku, workWakbRec1);
						if (arm_Danraku == false) {
							TransData[index].GenRec.Insert(m_curDanraku - 1, margin_Genbun);
							TransData[index].WakRec.Insert(m_curDanraku, workWakRec1);
						}
					} else {
						TransData[index].lstDanraku.Add(workDanraku);
						TransData[index].lstBesPos.Add(workBESPos);
						TransData[index].lstGenPos.Add(workGenPos);
						TransData[index].lstGenbun.Add(workGenbun);
						TransData[index].WakbRec.Add(workWakbRec1);
						if (arm_Danraku == false) {
							TransData[index].GenRec.Add(margin_Genbun);
							TransData[index].WakRec.Add(workWakRec1);
						}
					}
				}
				// Rows after the new one get their paragraph number raised by one unless
				// arm_Danraku is set, and every WakbRec line from there on is rebuilt; a row for
				// paragraph 4, for example, becomes 5.
				for (int i = curDanraku + 1; i < TransData[index].WakbRec.Count; i++) {
					string _WakbRec = string.Empty;
					for (int j = 0; j < TransData[index].lstBesPos[i].Count; j++) {
						
						if(arm_Danraku == false){
							TransData[index].lstDanraku[i][j]++;
						}
						
						if (1 <= _WakbRec.Length) {
							_WakbRec = _WakbRec + "\t";
						}
						_WakbRec = _WakbRec
							+ TransData[index].lstDanraku[i][j].ToString()
							+ "\t"
							+ TransData[index].lstBesPos[i][j].ToString()
							+ "\t"
							+ TransData[index].lstGenPos[i][j].ToString()
							+ "\t"
							+ TransData[index].lstGenbun[i][j];
					}
					TransData[index].WakbRec[i] = _WakbRec;
				}
			}
			return true;
		}
		
		/// <summary>
		/// Updates the slot bound to hWnd after a delete in row curDanraku. crMode 3 removes the
		/// row below, and any other crMode of 2 or more removes the current row; both renumber
		/// later rows down by one. crMode 0 collapses the row into a text group and a 9999 closing
		/// group. Other values below 2 first append the next row's text and remove that row,
		/// joining the two lines. Returns false when hWnd has no slot or the position is out of
		/// range.
		/// </summary>
		public static bool ChangeTransBesDelete(IntPtr hWnd, int curDanraku, int curBunsetu, int crMode)
		{
			// 対象のメインウインドウから、段落数、文節数をもとにして
			// 構造体から 段落、原文位置、原文の 位置を見つける
			int index = -1;
			int i, j;
			for (i = 0; i < MAX_CHILD; i++)
			{
				if (hWnd == TransData[i].hWnd)
				{
					index = i;
					break;
				}
			}
			if (index < 0) return false;

			// 表音文字段落数、位置から段落のみを見つけ出す。
			
			if (curDanraku < 0 || curBunsetu < 0) return false;
			if (TransData[index].lstBesPos.Count <= curDanraku) return false;
			if (TransData[index].lstBesPos[curDanraku].Max() < curBunsetu) return false;
			
			int m_curDanraku = TransData[index].lstDanraku[curDanraku][0];
			
			bool arm_Danraku = false;

			// 段落1つ目で段落を返さないといけない。
			int j0 = 0;
			
			for (i = 0; i < TransData[index].lstDanraku.Count; i++) {
				if (TransData[index].lstDanraku[i][0] == m_curDanraku ) {
					j0++;
					if(2 <= j0) {
						arm_Danraku = true;		// WakbRecが操作されて同じ値をもつ段落が後から出てくるか見る
						break;
					}
				}
			}
			
			// ここまで互換性用
			
			if (2 <= crMode) {			// 全行に渡る行削除
				// 行全体を削除する
				int curDanrakuC = m_curDanraku - 1;
				// curDanrakuC is the GenRec index of the paragraph to drop: n-1 for the current
				// row or n for the row below. The WakRec index is one further on, so deleting
				// paragraph 3 removes GenRec[2] and WakRec[3].
				if (3 == crMode) {		// 下の行を削除する
					curDanraku++;
					if (TransData[index].lstBesPos.Count <= curDanraku) return false;
					curDanrakuC++;			//段落番号の削除では、curDanraku=減ったあとの配列への添字は維持したいが
				}							// Genbun配列の削除のためにはcurDanraku=残したほうの添字 が必要となる。
				
				TransData[index].lstDanraku.RemoveAt(curDanraku);
				TransData[index].lstBesPos.RemoveAt(curDanraku);
				TransData[index].lstGenPos.RemoveAt(curDanraku);
				TransData[index].lstGenbun.RemoveAt(curDanraku);
				TransData[index].WakbRec.RemoveAt(curDanraku);
				if (arm_Danraku == false) {
					if (0 > curDanrakuC) {
						curDanrakuC = 0;
					}
					TransData[index].GenRec.RemoveAt(curDanrakuC);
					TransData[index].WakRec.RemoveAt(curDanrakuC + 1);
				}
				
				// Every row from the removed index onward has moved up one place. Each gets its
				// paragraph number lowered unless arm_Danraku is set, and its WakbRec line is
				// rebuilt.
				for (i = curDanraku; i < TransData[index].WakbRec.Count; i++) {
					string _WakbRec = string.Empty;
					for (j = 0; j < TransData[index].lstBesPos[i].Count; j++) {
						if (arm_Danraku == false) {
							TransData[index].lstDanraku[i][j]--;
						}

						if (1 <= _WakbRec.Length) {
							_WakbRec = _WakbRec + "\t";
						}
						_WakbRec = _WakbRec
							+ TransData[index].lstDanraku[i][j].ToString()
							+ "\t"
							+ TransData[index].lstBesPos[i][j].ToString()
							+ "\t"
							+ TransData[index].lstGenPos[i][j].ToString()
							+ "\t"
							+ TransData[index].lstGenbun[i][j];
					}
					
					TransData[index].WakbRec[i] = _WakbRec;
				}
				
				return true;
			}
			
			int m_BESPos = TransData[index].lstBesPos[curDanraku][0];
			int m_GenPos = TransData[index].lstGenPos[curDanraku][0];
			int m_BESPos2 = 9999;
			
			int m_GenPos2 = TransData[index].lstGenPos[curDanraku].Last();
			
			string m_Genbun = string.Empty;
			for (i = 0; i < TransData[index].lstGenbun[curDanraku].Count; i++) {
				m_Genbun = m_Genbun + TransData[index].lstGenbun[curDanraku][i];
			}
			
			TransData[index].lstDanraku[curDanraku].Clear();
			TransData[index].lstBesPos[curDanraku].Clear();
			TransData[index].lstGenPos[curDanraku].Clear();
			TransData[index].lstGenbun[curDanraku].Clear();
			
			// これが文節Deleteです 段落が残り1つで文節が消されないようにしないといけない。
			if (0 != crMode) {
				int workCurDanraku = curDanraku + 1;
				if (workCurDanraku < TransData[index].lstBesPos.Count) {
					int j1 = TransData[index].lstBesPos[workCurDanraku].Count;
					string margin_Genbun = string.Empty;
					for (i = 0; i < j1; i++) {
						margin_Genbun = margin_Genbun + TransData[index].lstGenbun[workCurDanraku][i];
					}
					m_Genbun = m_Genbun + margin_Genbun;
					if (0 < margin_Genbun.Length) {
						// m_BESPos2 still equals 9999 here, so only m_GenPos2 changes, growing by
						// the next row's last source position.
						if (9999 > m_BESPos2) {
							m_BESPos2 = m_BESPos2 + TransData[index].lstBesPos[workCurDanraku][j1 - 1];
						}
						m_GenPos2 = m_GenPos2 + TransData[index].lstGenPos[workCurDanraku][j1 - 1];
					}

					TransData[index].lstDanraku.RemoveAt(workCurDanraku);
					TransData[index].lstBesPos.RemoveAt(workCurDanraku);
					TransData[index].lstGenPos.RemoveAt(workCurDanraku);
					TransData[index].lstGenbun.RemoveAt(workCurDanraku);
					TransData[index].WakbRec.RemoveAt(workCurDanraku);
					if (arm_Danraku == false) {
						// GenRec[n] and WakRec[n+1] belong to paragraph n+1, the one merged into
						// this row.
						TransData[index].GenRec.RemoveAt(m_curDanraku);		// idx - 1 + 1が削除Genbun配列よう
						TransData[index].WakRec.RemoveAt(m_curDanraku + 1);
					}
					for (i = workCurDanraku; i < TransData[index].WakbRec.Count; i++) {
						string _WakbRec = string.Empty;
						for (j = 0; j < TransData[index].lstBesPos[i].Count; j++) {
							if(arm_Danraku == false){
								TransData[index].lstDanraku[i][j]--;
							}
							if (1 <= _WakbRec.Length) {
								_WakbRec = _WakbRec + "\t";
							}
							_WakbRec = _WakbRec
								+ TransData[index].lstDanraku[i][j].ToString()
								+ "\t"
								+ TransData[index].lstBesPos[i][j].ToString()
								+ "\t"
								+ TransData[index].lstGenPos[i][j].ToString()
								+ "\t"
								+ TransData[index].lstGenbun[i][j];
						}
						TransData[index].WakbRec[i] = _WakbRec;
					}
				}
			}
			
			// これが文章Deleteです
			TransData[index].lstDanraku[curDanraku].Add(m_curDanraku);
			TransData[index].lstBesPos[curDanraku].Add(m_BESPos);
			TransData[index].lstGenPos[curDanraku].Add(m_GenPos);
			TransData[index].lstGenbun[curDanraku].Add(m_Genbun);
			
			TransData[index].lstDanraku[curDanraku].Add(m_curDanraku);
			TransData[index].lstBesPos[curDanraku].Add(m_BESPos2);
			TransData[index].lstGenPos[curDanraku].Add(m_GenPos2);
			TransData[index].lstGenbun[curDanraku].Add("");
			// The row keeps the same two-group shape that ChangeTransBesInput writes, ending in a
			// tab so that the closing group's text parses as empty.
			TransData[index].WakbRec[curDanraku] = string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t", m_curDanraku, m_BESPos, m_GenPos, m_Genbun, m_curDanraku, m_BESPos2, m_GenPos2);
			if (arm_Danraku == false) {
				TransData[index].GenRec[m_curDanraku - 1] = m_Genbun;
				TransData[index].WakRec[m_curDanraku] = WAK_EDIT_BES ;
			}
			
			return true;
		}

		/// <summary>
		/// Kills every running TTBGenbun process and ignores kill failures. A zero hWnd then
		/// returns false and leaves the table as it was. A nonzero hWnd replaces every slot with
		/// fresh empty lists and undo/redo arrays and starts the ttbpipe1 server; each such call
		/// starts another server task.
		/// </summary>
		public static bool SetFrame(IntPtr hWnd)
		{
			//現在起動されているTTBGenbun.exeのプロセスを全て終了する。
			try {
				Process[] ps = System.Diagnostics.Process.GetProcessesByName("TTBGenbun");
				
				foreach (System.Diagnostics.Process p in ps) {
					p.Kill();
					p.WaitForExit();
				}
			} catch {
			}

			if(IntPtr.Zero == hWnd) {
				return false;
			}

			for (int i = 0; i < MAX_CHILD; i++)
			{
				TransData[i].hWnd = IntPtr.Zero;
				TransData[i].BESTFileName = string.Empty;
				TransData[i].fileInfo = new FileInfo();
				TransData[i].GenRec = new List<string>();
				TransData[i].WakRec = new List<string>();
				TransData[i].WakbRec = new List<string>();
				TransData[i].lstDanraku = new List<List<int>>();
				TransData[i].lstBesPos = new List<List<int>>();
				TransData[i].lstGenPos = new List<List<int>>();
				TransData[i].lstGenbun = new List<List<string>>();
				TransData[i].undoCount = 0;
				TransData[i].redoCount = 0;
				TransData[i].undoData = new TBestData[MAX_UNDO];
				TransData[i].redoData = new TBestData[MAX_UNDO];
				for (int j = 0; j < MAX_UNDO; j++) {
					TransData[i].undoData[j].GenRec = new List<string>();
					TransData[i].undoData[j].WakRec = new List<string>();
					TransData[i].undoData[j].WakbRec = new List<string>();
					TransData[i].undoData[j].lstDanraku = new List<List<int>>();
					TransData[i].undoData[j].lstBesPos = new List<List<int>>();
					TransData[i].undoData[j].lstGenPos = new List<List<int>>();
					TransData[i].undoData[j].lstGenbun = new List<List<string>>();
					TransData[i].redoData[j].GenRec = new List<string>();
					TransData[i].redoData[j].WakRec = new List<string>();
					TransData[i].redoData[j].WakbRec = new List<string>();
					TransData[i].redoData[j].lstDanraku = new List<List<int>>();
					TransData[i].redoData[j].lstBesPos = new List<List<int>>();
					TransData[i].redoData[j].lstGenPos = new List<List<int>>();
					TransData[i].redoData[j].lstGenbun = new List<List<string>>();
				}
			}
			
			//非同期でパイプサーバーを起動
			CreatePipeServerTask("ttbpipe1");

			return true;
		}

		/// <summary>
		/// Returns the slot index plus one for a bound hWnd, so 0 means not found; a window in slot
		/// 0 gives 1.
		/// </summary>
		public static int CheckWnd(IntPtr hWnd) {
			for (int idx = 0; idx < MAX_CHILD; idx++) {
				if (hWnd == TransData[idx].hWnd) {
					return idx + 1;
				}
			}
			return 0;
		}

		/// <summary>
		/// ファイルをBEST形式で保存
		/// VBAからでは配列の処理が煩雑になるのでこちらで処理する
		/// </summary>
		/// <param name="hWnd">メインウインドウのハンドラ</param>
		/// <param name="BESTNamePtr">BESTファイル名</param>
		/// <returns>成功:0、失敗:-1</returns>
		public static int SaveBEST(IntPtr hWnd, IntPtr BESTNamePtr) {
			// Saves the slot bound to hWnd to the given path with its extension changed to .best,
			// taking the version and dates from the slot's fileInfo. When no slot matches, nothing
			// is written and 0 is returned. An exception outside BESTSave clears every slot, not
			// only this window's.
			try {
				// パスから拡張子を.bestにして取得
				string bestPath = Path.ChangeExtension(Marshal.PtrToStringAuto(BESTNamePtr), ExtensionName);

				for (int idx = 0; idx < MAX_CHILD; idx++) {
					if (hWnd == TransData[idx].hWnd) {
						if (0 > BESTSave(null, bestPath, TransData[idx].GenRec, TransData[idx].WakRec, TransData[idx].WakbRec, TransData[idx].fileInfo)) {
							return -1;
						}
						break;
					}
				}
			} catch {
				InitTransData(IntPtr.Zero);
				return -1;
			}
			return 0;
		}

		/// <summary>
		/// ファイルをBEST形式で開く
		/// VBAからでは配列の処理が煩雑になるのでこちらで処理する
		/// </summary>
		/// <param name="BESTNamePtr">BESTファイル名</param>
		/// <returns>成功:一時BESXファイルのパス、失敗:IntPtr.Zero</returns>
		public static IntPtr OpenBEST(IntPtr BESTNamePtr) {
			// Loads a .best file into a free slot, leaving its hWnd zero for OpenMainWnd to claim,
			// and splits each WakbRec line into the four row lists. A full table, or any load or
			// parse failure, clears all slots through InitTransData(IntPtr.Zero), including
			// windows already bound. A missing file returns IntPtr.Zero after clearing only the
			// chosen slot.
			string besxFileName = string.Empty;
			int idx = InitTransData(IntPtr.Zero, 1);
			if (idx < 0)
			{
				InitTransData(IntPtr.Zero);
				return IntPtr.Zero;
			}

			try {
				// パスから拡張子を.bestにして取得
				string bestPath = Path.ChangeExtension(Marshal.PtrToStringAuto(BESTNamePtr), ExtensionName);
				
				// ファイルが無かったらキャンセル
				if (File.Exists(bestPath) == false) {
					return IntPtr.Zero;
				}

				TransData[idx].hWnd = IntPtr.Zero;
				TransData[idx].BESTFileName = bestPath;

				// BESTファイルを解凍して文字列を取得する
				int err = BESTLoad(bestPath, true, ref besxFileName, ref TransData[idx].GenRec, ref TransData[idx].WakRec, ref TransData[idx].WakbRec, ref TransData[idx].fileInfo);
				
				if (0 > err) {
					InitTransData(IntPtr.Zero);
					return IntPtr.Zero;
				}
				
				// Fields go to the lists by position: fields 0, 4, 8 to lstDanraku, 1, 5, 9 to
				// lstBesPos, 2, 6, 10 to lstGenPos, and 3, 7, 11 to lstGenbun. The fields 1, 0, 0,
				// ab, 1, 9999, 5 and an empty one give [1,1], [0,9999], [0,5] and ["ab",""]. A
				// non-number in a numeric position throws and clears all slots.
				foreach (string line in TransData[idx].WakbRec) {
					List<int> tmplstDan = new List<int>();
					List<int> tmplstBesPos = new List<int>();
					List<int> tmplstGenPos = new List<int>();
					List<string> tmplstGenbun = new List<string>();

					string[] arrWak = line.Split('\t');
					for (int i = 0; i < arrWak.Length; i++) {
						if ((i + 1) % 4 == 1) {
							tmplstDan.Add(int.Parse(arrWak[i]));
						}
						else if ((i + 1) % 4 == 2) {
							tmplstBesPos.Add(int.Parse(arrWak[i]));
						}
						else if ((i + 1) % 4 == 3) {
							tmplstGenPos.Add(int.Parse(arrWak[i]));
						}
						else if ((i + 1) % 4 == 0) {
							tmplstGenbun.Add(arrWak[i]);
						}
					}
					TransData[idx].lstGenbun.Add(tmplstGenbun);
					TransData[idx].lstDanraku.Add(tmplstDan);
					TransData[idx].lstBesPos.Add(tmplstBesPos);
					TransData[idx].lstGenPos.Add(tmplstGenPos);
				}
			}
			catch (FileNotFoundException) {
				InitTransData(IntPtr.Zero);
				return IntPtr.Zero;
			}
			catch {
				InitTransData(IntPtr.Zero);
				return IntPtr.Zero;
			}

			// Pinvoke経由でbes情報を取得するためトラブル回避用
			if (besxHandle.IsAllocated) {
				besxHandle.Free();
			}
			besxHandle = GCHandle.Alloc(besxFileName, GCHandleType.Pinned);
			// The string is the temporary .~besx path when the file had a %BESX% section, and
			// empty otherwise. Pinning keeps its address fixed for the caller until the next call.
			return besxHandle.AddrOfPinnedObject();
		}

		/// <summary>
		/// Binds hWnd to the first unclaimed slot whose BESTFileName equals the path with a .best
		/// extension, so the path must match the text OpenBEST stored. Returns -1 when the file is
		/// missing and 0 otherwise, even if no slot matched. On an exception it clears the slot
		/// bound to hWnd and returns -2 or -3.
		/// </summary>
		public static int OpenMainWnd(IntPtr BESNamePtr, IntPtr hWnd) {
			
			try {
				//添付されたファイル名が存在しなかったらおしまい。
				string BESTName = Path.ChangeExtension( Marshal.PtrToStringAuto(BESNamePtr), ExtensionName);
				if (File.Exists(BESTName) == false) {
					return -1;
				}

				// BESファイル名から、メインウインドウを登録
				for (int idx = 0; idx < MAX_CHILD; idx++) {
					if (BESTName == TransData[idx].BESTFileName) {
						if (IntPtr.Zero == TransData[idx].hWnd) {
							TransData[idx].hWnd = hWnd;
							break;
						}
					}
				}

			}
			catch (FileNotFoundException) {
				InitTransData(hWnd);
				return -2;
			}
			catch {
				InitTransData(hWnd);
				return -3;
			}
			return 0;
		}

		/// <summary>
		/// Clears the slot bound to hWnd, or every slot when hWnd is zero. It kills the companion
		/// when that window owns it or hWnd is zero, and the exit raises Proc_Exited, which resets
		/// the companion flags. Returns 1 unless something outside the kill throws.
		/// </summary>
		public static int CloseMainWnd(IntPtr hWnd) {
			InitTransData(hWnd);
			try {
				if (isGenbunShow) {
					if(IntPtr.Zero == hWnd || BesWnd == hWnd) {
						try{
							Process ps = System.Diagnostics.Process.GetProcessById(TTBProcId);
							ps.Kill();
							ps.WaitForExit();
						}catch {
						}
					} 
				}
				return 1;
			}
			catch {
			}
			return 0;
		}

		/// <summary>
		/// While the companion is shown, brings it to the foreground by its process id and returns
		/// 1; otherwise it returns 0.
		/// </summary>
		public static int FocusGenbun() {
			if (isGenbunShow) {
				Microsoft.VisualBasic.Interaction.AppActivate(TTBProcId);
				return 1;
			}
			return 0;
		}

		/// <summary>
		/// Returns 1 when hWnd owns the shown companion. For any other window it sets isGenbunStop,
		/// sends "close" to ttbpipe2 on a background task and returns 0 without waiting. It also
		/// returns 0 when nothing is shown.
		/// </summary>
		public static int CheckMainWnd(IntPtr hWnd) {
			int ret = 0;
			if (isGenbunShow) {
				if (BesWnd != hWnd) { 
					isGenbunStop = true;
					CreatePipeClientTask("ttbpipe2" , "close");
				} else {
					ret = 1;
				}
			}
			return ret;
		}
		
		/// <summary>
		/// Sends "topmost" to ttbpipe2 on a background task while the companion is shown; it always
		/// returns 0.
		/// </summary>
		public static int TopmostWnd() {
			int ret = 0;
			if (isGenbunShow) {
				CreatePipeClientTask("ttbpipe2" , "topmost");
			}
			return ret;	
		}
		
		public static bool IsShowGenbun() {
			return isGenbunShow;
		}
		
		/// <summary>
		/// Lets the caller clear the stop flag that ShowGenbun sets at launch; until it is cleared,
		/// every ShowGenbun call returns -1.
		/// </summary>
		public static void SetStopGenbun(bool stop) {
			isGenbunStop = stop;
		}

		/// <summary>
		/// Finds the source text under a selection and sends it to the companion, starting
		/// TTBGenbun first when it is not running. Returns -1 while stopped or when hWnd has no
		/// slot, -2 when another window owns the companion or the .best file is gone, -3 for a row
		/// out of range, -5 for a start past the row, and -6 or -7 on errors. It returns 0
		/// otherwise, including after launch or pipe errors that were only shown in message boxes.
		/// </summary>
		public static int ShowGenbun(IntPtr hWnd, int bunsetu1, int danraku1, int bunsetu2, int danraku2, int besx, int besy, int font_type, int font_size, int posx, int posy, int width, int height, int itai, int edit, int ai) {
			
			if(isGenbunStop == true) return -1; 
			if(BesWnd != IntPtr.Zero && BesWnd != hWnd) return -2; 
			
			// メインウインドウを特定する
			bool isFindSelf = false;
			int idx = 0;
			int k = 0;
			for (idx = 0; idx < MAX_CHILD; idx++) {
				if (TransData[idx].hWnd == hWnd) {
					isFindSelf = true;
					break;
				}
			}
			
			try {
				// メインウインドウが存在しないならエラー
				if (isFindSelf == false) return -1;
				// 原文BESTファイルがなければエラー
				if (File.Exists(TransData[idx].BESTFileName) == false) return -2;
				// 段落数は同じはず
				if ((danraku1 + 1) > TransData[idx].lstBesPos.Count || (danraku2 + 1) > TransData[idx].lstBesPos.Count) return -3;
				// 始めの段落および終わりの段落番号がが文節数を超えている。
				
				foreach (int n in TransData[idx].lstBesPos[danraku1]) {
					// k becomes the phrase holding BES position bunsetu1: it counts the groups
					// before the first one at or past bunsetu1 and steps back one when that group
					// starts after it. With positions [0,4,9,9999], bunsetu1 5 gives k 1, bunsetu1
					// 4 gives k 1, and bunsetu1 0 gives k 0.
					if(n >= bunsetu1) {
						if (1 <= k && n > bunsetu1) {
							k--;
						}
						break;
					}
					k++;
				}
				
				// k reaches Count only when every position in the row is below bunsetu1.
				if (k >= TransData[idx].lstBesPos[danraku1].Count) return -5;
			} catch {
				return -6;
			}
			
			string strGenbun0 = TransData[idx].lstGenbun[danraku1][k];
			string strGenbun1 = strGenbun0;
			int iDanraku = TransData[idx].lstDanraku[danraku1][k];
			
			
			try {
				// A selection end is used only when bunsetu2 or danraku2 is positive; otherwise
				// only phrase k is sent. l is found in row danraku2 the same way as k.
				if (0 < bunsetu2 || 0 < danraku2) {

					int l = 0;
					foreach (int n in TransData[idx].lstBesPos[danraku2]) {
						if (n >= bunsetu2) {
							if (1 <= l && n > bunsetu2) {
								l--;
							}
							break;
						}
						l++;
					}
					
					// Across rows, the text runs from phrase k+1 to the end of each row before
					// danraku2, with CR LF after each row, then phrases 0 through l of row
					// danraku2. iDanraku is read from group l+1 of that row, or from its last
					// group when l+1 is past the end.
					if (danraku1 != danraku2) {
						int ix = k + 1; 
						for (int iy = danraku1; iy < danraku2; iy++) {
							for (; ix < TransData[idx].lstBesPos[iy].Count; ix++) {
								strGenbun0 += TransData[idx].lstGenbun[iy][ix];		// 選択原文部分で選択できなかった原文を結合
							}
							ix = 0;
							strGenbun0 += "\r\n";
						}
						ix = 0;
						for (; ix <= l; ix++) {
							if (ix < TransData[idx].lstGenbun[danraku2].Count) {
								strGenbun0 += TransData[idx].lstGenbun[danraku2][ix];	
							}
						}
						if (ix >= TransData[idx].lstGenbun[danraku2].Count) {
							ix = TransData[idx].lstGenbun[danraku2].Count - 1;
						}
						iDanraku = TransData[idx].lstDanraku[danraku2][ix];
					}
					else if(k != l) { // 同じ段落で文節が変わる
						int ix = k + 1; 
						// 終わりの文節が見つからない(次の段落に切り替わる前に終わってる)問題は修正しないとだめぽ
						for (; ix <= l; ix++) {
							if (ix < TransData[idx].lstGenbun[danraku1].Count) {
								strGenbun0 += TransData[idx].lstGenbun[danraku1][ix];
							}
						}
						if (ix >= TransData[idx].lstGenbun[danraku1].Count) {
							ix = TransData[idx].lstGenbun[danraku1].Count - 1;
						}
						iDanraku = TransData[idx].lstDanraku[danraku1][ix];
					}
				}
			} catch {
				return -7;
			}
		
			// isChange stays true only when the built text equals phrase k alone, that is, when
			// the selection added no text.
			bool isChange = true;
			if (strGenbun0.CompareTo(strGenbun1) != 0) { 	// 等しくないならば
				isChange = false;
			}
			
			try {
				// A launch sets BesWnd and isGenbunStop before starting the process. This call
				// still sends its data below, but later calls return -1 until SetStopGenbun(false)
				// or Proc_Exited clears the flag.
				if (false == isGenbunShow) {
					// プロセスが起動中になったというグローバル変数をつくり、二重起動を防ぐ。（Process.runningとかはあまり当てにならない）
					// リモートの場合は異常検知の時間を空けてしまうはずなので　最初だけあけないといけない。
					BesWnd = hWnd;
					isGenbunStop = true;

					ProcessStartInfo psInfo = new ProcessStartInfo();
					psInfo.UseShellExecute = true;								// ウィンドウ プロセスの場合は true、コンソール プロセスの場合は false。
					// The companion starts from the host's startup folder with its window
					// rectangle, the ai, itai and edit flags and the owner handle as name:value
					// arguments, for example x:10 y:20 w:300 h:200 ai:0 itai:1 edit:0 hwnd:1234.
					psInfo.FileName = Application.StartupPath + "\\TTBGenbun.exe";
					// 位置指定はピクセルの単位で行うので、必ずWindowsAPIを使うこと。
					psInfo.Arguments 
						= "x:" + posx
						+ " y:" + posy
						+ " w:" + width
						+ " h:" + height
						+ " ai:" + ai.ToString()
						+ " itai:" + itai.ToString()
						+ " edit:" + edit.ToString()
						+ " hwnd:" + BesWnd.ToInt64().ToString();
						
					psInfo.ErrorDialog = true;			// true の場合、コンポーネントによってファイルの起動に失敗した理由を説明しているダイアログ ボックスが表示される
						
					// where records the last step reached and appears in the error box.
					int where = 0;
					try {
						where = 1;
						Process ps = System.Diagnostics.Process.Start(psInfo);
						where = 2;
						// Exited fires only with EnableRaisingEvents set, and Proc_Exited is what
						// clears isGenbunShow and BesWnd when the process ends.
						ps.EnableRaisingEvents = true ;
						ps.Exited += new EventHandler(Proc_Exited);
						where = 3;
						TTBProcId = ps.Id;
						isGenbunShow = true;
					} catch {
						MessageBox.Show("Exception error1 occured." + where.ToString());
					}
				}			
				
				if (isGenbunShow == true) {
					int where = 0;
					try {
						// 見本 https://learn.microsoft.com/ja-jp/dotnet/standard/io/how-to-use-named-pipes-for-network-interprocess-communication
						// 次のミニプロジェクトへ　https://stackoverflow.com/questions/39917871/working-with-named-pipes-in-csharp
						// https://social.msdn.microsoft.com/Forums/vstudio/en-US/9d27c781-ad57-4e26-bfa8-ac11f13d6b5c/how-to-call-named-pipe-tasks-to-do-things-at-the-same-time?forum=csharpgeneral"
						// 「クライアントを待つときスレッドごと待機してしまう問題は見られる。」 スレッド数が可変になってて、未知の領域になってるので遠慮する
						WritePipeLog("[Client] Init: ttbpipe2");
						using(var pipeStream = new NamedPipeClientStream(".", "ttbpipe2", PipeDirection.InOut, PipeOptions.None, TokenImpersonationLevel.Impersonation))
						{
							// A bunsetu1 below -100 sends an empty text and paragraph 0 instead of
							// the selection.
							if(bunsetu1 < -100) {
								strGenbun0 = "";
								iDanraku = 0;
							}
							
							// Connect to the pipe or wait until the pipe is available.
							where = 1;
							WritePipeLog("[Client] Waiting for connection: ttbpipe2");
							// Connect has no timeout, so this call blocks until the companion has
							// a ttbpipe2 server listening.
							pipeStream.Connect();
							WritePipeLog("[Client] Connected: ttbpipe2");
							
							where = 2;
							var ss = new StreamString(pipeStream);
							// ここでの処理はVBAがFrmMainのイベントで、besxは編集箇所位置からフォームの描画範囲を出しているが 
							// C#ツールもBESXWebのJSからデータを内部的につくるため、ここではまだデータを、受け取ったあと内部的に編集する必要がある。
							// 文字列分解を行うのに、以下の順序
							where = 3;
							// Sends ten tab-separated fields: font type, font size, text,
							// paragraph number, isChange as True or False, slot index, row
							// danraku1, phrase k, besx and besy. Text spanning several rows
							// carries CR LF but no tabs, because phrase texts come from tab-split
							// lines.
							ss.WriteString(
								font_type.ToString() + "\t" +
								font_size.ToString() + "\t" +
								strGenbun0 + "\t" +
								iDanraku.ToString() + "\t" +
								isChange.ToString() + "\t" +
								idx.ToString() + "\t" +
								danraku1.ToString() + "\t" +
								k.ToString() + "\t" +
								besx.ToString() + "\t" +
								besy.ToString()
							);
							
							where = 4;
							WritePipeLog("[Client] Writeing Wait");
							string ret = ss.ReadString();
							WritePipeLog("[Client] Writeing Read");
							// A "stop" reply sets isGenbunStop so that further ShowGenbun calls
							// return -1; any other reply is ignored.
							if("stop" == ret) {
								WritePipeLog("[Client] Writeing Stop");
								isGenbunStop = true;
							}
							where = 5;
						}
					} catch {
						MessageBox.Show("Exception error2 occured." + where.ToString());
					}
				}
			} catch {
				MessageBox.Show("Exception error3 occured.");
			}
		
			return 0;
		}
		
		/// <summary>
		/// Builds the same selection text as ShowGenbun, without the paragraph number, and puts it
		/// on the clipboard. Returns -1 when there is no slot, -2 when there is no .best file, -3
		/// for a row out of range, -5 for a start past the row, -6 or -7 on errors, and 0 on
		/// success.
		/// </summary>
		public static int CopyGenbun(IntPtr hWnd, int bunsetu1, int danraku1, int bunsetu2, int danraku2) {
			
			// メインウインドウを特定する
			bool isFindSelf = false;
			int idx = 0;
			int k = 0;
			for (idx = 0; idx < MAX_CHILD; idx++) {
				if (TransData[idx].hWnd == hWnd) {
					isFindSelf = true;
					break;
				}
			}
			
			try {
				// メインウインドウが存在しないならエラー
				if (isFindSelf == false) return -1;
				// 原文BESTファイルがなければエラー
				if (File.Exists(TransData[idx].BESTFileName) == false) return -2;
				// 段落数は同じはず
				if ((danraku1 + 1) > TransData[idx].lstBesPos.Count || (danraku2 + 1) > TransData[idx].lstBesPos.Count) return -3;
				// 始めの段落および終わりの段落番号がが文節数を超えている。
				
				foreach (int n in TransData[idx].lstBesPos[danraku1]) {
					if(n >= bunsetu1) {
						if (1 <= k && n > bunsetu1) {
							k--;
						}
						break;
					}
					k++;
				}
				
				if (k >= TransData[idx].lstBesPos[danraku1].Count) return -5;
			} catch {
				return -6;
			}
			
			string strGenbun0 = TransData[idx].lstGenbun[danraku1][k];
			
			try {
				if (0 < bunsetu2 || 0 < danraku2) {

					int l = 0;
					foreach (int n in TransData[idx].lstBesPos[danraku2]) {
						if (n >= bunsetu2) {
							if (1 <= l && n > bunsetu2) {
								l--;
							}
							break;
						}
						l++;
					}
					
					if (danraku1 != danraku2) {
						int ix = k + 1; 
						for (int iy = danraku1; iy < danraku2; iy++) {
							for (; ix < TransData[idx].lstBesPos[iy].Count; ix++) {
								strGenbun0 += TransData[idx].lstGenbun[iy][ix];		// 選択原文部分で選択できなかった原文を結合
							}
							ix = 0;
							strGenbun0 += "\r\n";
						}
						ix = 0;
						for (; ix <= l; ix++) {
							if (ix < TransData[idx].lstGenbun[danraku2].Count) {
								strGenbun0 += TransData[idx].lstGenbun[danraku2][ix];	
							}
						}
					}
					else if(k != l) { // 同じ段落で文節が変わる
						int ix = k + 1; 
						// 終わりの文節が見つからない(次の段落に切り替わる前に終わってる)問題は修正しないとだめぽ
						for (; ix <= l; ix++) {
							if (ix < TransData[idx].lstGenbun[danraku1].Count) {
								strGenbun0 += TransData[idx].lstGenbun[danraku1][ix];
							}
						}
					}
				}
				
				// Clipboard access needs an STA thread; a failure here returns -7.
				Clipboard.SetText(strGenbun0);
				
				return 0;
				
			} catch {
				return -7;
			}
		}
		
		/// <summary>
		/// Returns a pinned string for row y of hWnd's slot, with k, l, m and l2 found from
		/// bunsetu1, mx1, mx2 and cpl by the same search as ShowGenbun. With mark 0 it holds
		/// phrases k through l2. Otherwise it holds three tab-separated parts: k up to l-1, l
		/// through m, and m+1 through l2. A tab, the text (段落：n), a tab and n follow, where n is
		/// phrase k's paragraph number.
		/// </summary>
		public static IntPtr GetGenbun(IntPtr hWnd, int bunsetu1, int mx1, int mx2, int cpl, int y, int mark) {
			// メインウインドウを特定する
			bool isFindSelf = false;
			int idx = 0;
			
			try {
				for (idx = 0; idx < MAX_CHILD; idx++) {
					if (TransData[idx].hWnd == hWnd) {
						isFindSelf = true;
						break;
					}
				}
				
				// メインウインドウが存在しないならエラー
				if (isFindSelf == false) return IntPtr.Zero;
				// 原文BESTファイルがなければエラー
				if (File.Exists(TransData[idx].BESTFileName) == false) return IntPtr.Zero;
				// 段落数は同じはず
				if ((y + 1) > TransData[idx].lstBesPos.Count) return IntPtr.Zero;

			} catch {
				return IntPtr.Zero;
			}
			
			string strGenbun = string.Empty;
			string strEtc = string.Empty;
			
			try {
				int k = 0;
				int l = 0;
				int m = 0;
				int l2 = 0;
				foreach (int n in TransData[idx].lstBesPos[y]) {
					if(n >= bunsetu1) {
						if (1 <= k && n > bunsetu1) {
							k--;
						}
						break;
					}
					k++;
				}
				// Any position past the row's last group returns IntPtr.Zero before the pinned
				// string is replaced.
				if (k >= TransData[idx].lstBesPos[y].Count) {
					return IntPtr.Zero;
				}
				foreach (int n in TransData[idx].lstBesPos[y]) {
					if(n >= mx1) {
						if (1 <= l && n > mx1) {
							l--;
						}
						break;
					}
					l++;
				}
				if (l >= TransData[idx].lstBesPos[y].Count) {
					return IntPtr.Zero;
				}
				foreach (int n in TransData[idx].lstBesPos[y]) {
					if(n >= mx2) {
						if (1 <= m && n > mx2) {
							m--;
						}
						break;
					}
					m++;
				}
				if (m >= TransData[idx].lstBesPos[y].Count) {
					return IntPtr.Zero;
				}
				foreach (int n in TransData[idx].lstBesPos[y]) {
					if(n >= cpl) {
						if (1 <= l2 && n > cpl) {
							l2--;
						}
						break;
					}
					l2++;
				}
				if (l2 >= TransData[idx].lstBesPos[y].Count) {
					return IntPtr.Zero;
				}
				if(0 == mark) {
					for (int i = k; i <= l2; i++) {
						if (i < TransData[idx].lstGenbun[y].Count) {
							strGenbun += TransData[idx].lstGenbun[y][i];
						}
					}
				} else {
					// With k 0, l 2, m 3 and l2 5, the three parts are phrases 0 to 1, 2 to 3, and
					// 4 to 5.
					for (int i = k; i < l; i++) {
						if (i < TransData[idx].lstGenbun[y].Count) {
							strGenbun += TransData[idx].lstGenbun[y][i];
						}
					}
					strGenbun += "\t";
					for (int i = l; i <= m; i++) {
						if (i < TransData[idx].lstGenbun[y].Count) {
							strGenbun += TransData[idx].lstGenbun[y][i];
						}
					}
					strGenbun += "\t";
					for (int i = m + 1; i <= l2; i++) {
						if (i < TransData[idx].lstGenbun[y].Count) {
							strGenbun += TransData[idx].lstGenbun[y][i];
						}
					}
				}
				// This is reached only when the loops above succeed. An exception anywhere in this
				// block keeps the text gathered so far and leaves strEtc empty, and that partial
				// string is still pinned and returned.
				strEtc = "\t(段落："
					+ TransData[idx].lstDanraku[y][k].ToString()
					+ ")\t"
					+ TransData[idx].lstDanraku[y][k].ToString();
					
			} catch {
			}
			
			// Pinvoke経由でbes情報を取得するためトラブル回避用
			if (genbunHandle.IsAllocated) {
				genbunHandle.Free();
			}
			genbunHandle = GCHandle.Alloc(strGenbun + strEtc, GCHandleType.Pinned);
			return genbunHandle.AddrOfPinnedObject();
		}
		
		/// <summary>
		/// ShowGenbun subscribes this handler, so it also runs after CloseMainWnd kills the
		/// process. With no SynchronizingObject set, Process raises it on a thread-pool thread.
		/// </summary>
		public static void Proc_Exited(object sender, System.EventArgs e) {
			// Clears the companion state so the next ShowGenbun starts a new process.
			// BEST_CLOSEGENBUN is sent to every running Beswin main window.
			BesWnd = IntPtr.Zero;
			isGenbunShow = false;
			isGenbunStop = false;
			// BESを閉じる
			foreach (System.Diagnostics.Process p in Process.GetProcessesByName("Beswin")) {
				// 終了間際に送信する
				WinAPI.SendMessage(p.MainWindowHandle, BEST_CLOSEGENBUN, 0, 0);
			}
		}
		
		// https://social.msdn.microsoft.com/Forums/vstudio/en-US/9d27c781-ad57-4e26-bfa8-ac11f13d6b5c/how-to-call-named-pipe-tasks-to-do-things-at-the-same-time?forum=csharpgeneral"

		// サーバースレッド
		public static async void CreatePipeServerTask(string pipeName) {
            // Runs an endless loop on a pool thread. Each pass opens a single-instance server,
            // waits for one client, reads one message, answers "ok" and disposes the pipe. "close"
            // clears isGenbunShow and BesWnd and sets isGenbunStop; any other message is applied
            // as a phrase edit. The async void method returns to its caller at the await.
            int numThreads = 1;
            await Task.Run(() => {
                while (true) {
                    string ret = string.Empty;
                    try {
                        //サーバーを起動
                        using (var pipeServer = new NamedPipeServerStream(pipeName, PipeDirection.InOut, numThreads)) {
                            //クライアントの接続待ち
                            pipeServer.WaitForConnection();

                            //パイプを利用してのデータ交換を開始
                            var ss = new StreamString(pipeServer);
                            // With the name SetFrame passes, ttbpipe1, the loop condition is false
                            // and exactly one string is read per connection.
                            do { 
                                ret = ss.ReadString();
                            } while ("ttbpipe1" != pipeName);

                            if ("close" == ret) {
								ss.WriteString("ok");
								isGenbunShow = false;
								isGenbunStop = true;
								BesWnd = IntPtr.Zero;
							} else { 
								// 受け取った値を4つに分解して INT INT INT STRING 型に変換を行う。
								// なんか処理が長くなってしまったが、変換ミスが多く出ていたので
								// これがきちんと動けば問題が除去されているはず。
								string[] retArr = (ret ?? string.Empty).Split('\t');
								int index;
								int danraku;
								int bunsetu;
								// The message is a slot index, a row, a phrase index and the new
								// text, tab-separated; 0, 5, 1, abc gives ChangeTransGenbun(0, 5,
								// 1, "abc"). A fifth or later field is ignored, and a malformed
								// message is skipped but still answered with ok.
								if (4 <= retArr.Length
									&& int.TryParse(retArr[0], out index)
									&& int.TryParse(retArr[1], out danraku)
									&& int.TryParse(retArr[2], out bunsetu)) {
									string str = retArr[3];
									
									ChangeTransGenbun(index, danraku, bunsetu, str);
								}
								ss.WriteString("ok");
							}
                        }
                    } catch (OverflowException ex) {
                        // Only overflow and I/O errors, such as a client dropping mid-message, are
                        // caught inside the loop; any other exception ends it.
                        Console.WriteLine(ex.Message);
                    } catch (System.IO.IOException ex) {
                        Console.WriteLine(ex.Message);
                    }
                }
            });
        }

        // クライアントスレッド
        public static async void CreatePipeClientTask(string pipeName, string writeData) {
	        // Connects to pipeName on this machine, waiting without a timeout for a server, then
	        // sends writeData and reads replies every 100 ms until a reply is ok or end. An empty
	        // writeData or "end" connects and then sends nothing. Only overflow and I/O errors are
	        // caught here.
	        await Task.Run(() => {
		        try{
					//サーバーに接続
			        using(var pipeClient = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.None, TokenImpersonationLevel.Impersonation))
			        {
				        pipeClient.Connect();

				        //パイプを利用してのデータ交換を開始
				        var ss = new StreamString(pipeClient);
				        string ret;
				        do {
					        Thread.Sleep(100);
					        if(0 >= writeData.Length || "end" == writeData) break;
					        ss.WriteString(writeData); // VB側制御開始
					        ret = ss.ReadString(); // VB側応答
				        } while (("ok" != ret) && ("end" != ret)); // おわり？
			        }
		        } catch (OverflowException ex) {
			        Console.WriteLine(ex.Message);
		        } catch (System.IO.IOException ex) {
			        Console.WriteLine(ex.Message);
		        }
		        return;
	        });
        }
        
        /// <summary>
        /// Debug.WriteLine is compiled only into DEBUG builds, so these logs are absent from
        /// release builds.
        /// </summary>
        private static void WritePipeLog (string message) {	// VBのデバッグ表示が見る気がしない。
        	Debug.WriteLine(message);
        }
	}
	
}
