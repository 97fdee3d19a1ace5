/*
 * Checks BestBridge's string helpers, the variant-character dictionary and the reading of the
 * first record of a contents file.
 */
using System;
using System.IO;
using qualalor;
using Xunit;

[Collection("host")]
public class TextTests
{
	[Fact]
	public void SplitsTabFields() {
		// Indexes are 0-based, and a search starting past the only tab gives -1.
		Assert.Equal(2, BestBridge.InStr(0, "ab\tcd", "\t"));
		Assert.Equal(-1, BestBridge.InStr(3, "ab\tcd", "\t"));
		// Too long a length stops at the end of the string, and a start at the end gives "".
		Assert.Equal("de", BestBridge.InSubstring("abcde", 3, 10));
		Assert.Equal("", BestBridge.InSubstring("abcde", 5, 1));

		int pos = 0;
		Assert.Equal("a", BestBridge.GetItem("a\tbb\tc", ref pos, "\t"));
		Assert.Equal("bb", BestBridge.GetItem("a\tbb\tc", ref pos, "\t"));
		Assert.Equal("c", BestBridge.GetItem("a\tbb\tc", ref pos, "\t"));
		// Each call moves pos past the field and its delimiter; after the last field, pos equals
		// the string's length of 6.
		Assert.Equal(6, pos);
	}

	[Fact]
	public void TurnsVariantsIntoTheirStandardForm() {
		string home = Path.Combine(Host.Dir, "config");
		// Points ApplicationData at the test folder where .NET reads XDG_CONFIG_HOME.
		Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
		string dict = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\fentato\\TxtToBrl\\dict\\異体字.txt";
		Directory.CreateDirectory(Path.GetDirectoryName(dict.Replace('\\', '/')));
		File.WriteAllText(dict, "辺\t邊\n高\t髙\n吉\t𠮷\n斉\t齊\n沢\t澤\n");
		BestBridge.ItaiDictLoad();

		// Each pair is the standard form followed by its variant; the variant must come back as
		// the standard form.
		foreach (string pair in new[] { "辺邊", "高髙", "斉齊", "沢澤" }) {
			string moji = pair.Substring(1), moji2 = "";
			Assert.True(BestBridge.SeitaiTrans(ref moji, ref moji2));
			Assert.Equal(pair.Substring(0, 1), moji);
		}
		// A variant outside the BMP arrives as its two surrogate halves, one in each argument.
		string high = "\uD842", low = "\uDFB7";
		Assert.True(BestBridge.SeitaiTrans(ref high, ref low));
		Assert.Equal("吉", high);
		string plain = "a", none = "";
		Assert.False(BestBridge.SeitaiTrans(ref plain, ref none));
		Assert.True(BestBridge.ContainSurrogatePair("x𠮷"));
		Assert.False(BestBridge.ContainSurrogatePair("ab"));
	}

	[Fact]
	public void ReadsATableOfContentsEntry() {
		string path = Host.Write("mokuroku");
		string text = File.ReadAllText(path);
		// Keeps only what follows the nine-character "%BEST%02\n" header, so the first record,
		// "head", is read.
		File.WriteAllText(path, text.Substring(text.IndexOf("%BEST%02\n") + 9));
		string rec = "";
		Assert.Equal(0, BestBridge.MokurokuLoad(path, ref rec));
		Assert.Equal("head", rec);
		// A missing file gives -2.
		Assert.Equal(-2, BestBridge.MokurokuLoad(path + ".none", ref rec));
	}
}
