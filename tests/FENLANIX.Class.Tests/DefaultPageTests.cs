/*
 * Drives DefaultPage mostly through the Jobs.aspx test page on the shared site and compares the
 * newline-separated text each job prints. The jobs cover config reading, Excel and XML export,
 * script encoding, area binding and calendar links, while SQL value quoting is checked by calling
 * DefaultPage directly. Tests that alter bin/FENLANIX.Class.Config restore the saved text in
 * finally, so later tests in the same collection see the original file.
 */
using System;
using System.Data;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace FENLANIX.Class.Tests
{
	[Collection("site")]
	public class DefaultPageTests
	{
		private readonly SiteFixture Site;
		public DefaultPageTests(SiteFixture site) { Site = site; }

		[Fact]
		public void GetFENLANIXConfig_ReadsTheSiteConfig_AndGetAppSetting_ReadsWebConfig()
		{
			Assert.Equal(new[] { "Cle_No清除機構代碼|Cle_Name清除機構名稱|Cle_Date申報日期", "預設值", "FENLANIX.Class 範例", "預設值" },
				SiteFixture.Fetch("Jobs.aspx?job=config").Split('\n'));
		}

		[Fact]
		public void GetFENLANIXConfig_WritesTheDefaultsToBinWhenTheFileIsMissing_AndKeepsAMalformedOne()
		{
			// The site's own copy of the config is saved first; deleting it makes the page fall
			// back to defaults, which it is expected to write back to this path.
			string config = Path.Combine(Site.SitePath, "bin", "FENLANIX.Class.Config");
			string kept = File.ReadAllText(config);
			File.Delete(config);
			try
			{
				Assert.StartsWith("\n預設值\n", SiteFixture.Fetch("Jobs.aspx?job=config"));
				Assert.Contains("<add key=\"Area\" value=\"0,全國|A,台北市|B,台中市|C,基隆市|", File.ReadAllText(config));
				// The rewritten defaults still filter: get=BC keeps two entries, sel=C marks the
				// second, and the job always ends with an error: line.
				Assert.Equal(new[] { "B,台中市", "C,基隆市 selected", "error:" }, SiteFixture.Fetch("Jobs.aspx?job=area&get=BC&sel=C").Split('\n'));
				// A truncated XML file should again yield the defaults, and the following
				// assertion expects the broken text to be left as it was.
				File.WriteAllText(config, "<Configuration><add key=\"Area\"");
				Assert.StartsWith("\n預設值\n", SiteFixture.Fetch("Jobs.aspx?job=config"));
				Assert.Equal("<Configuration><add key=\"Area\"", File.ReadAllText(config));
			}
			finally { File.WriteAllText(config, kept); }
		}

		[Fact]
		public void GenerateExcel_WritesChinaFieldNamesAndDates_UnderDownLoadPath()
		{
			// The excel job answers with a file name relative to the site's TEMP folder, and the
			// generated table is read straight from disk.
			string xls = File.ReadAllText(Path.Combine(Site.SitePath, "TEMP", SiteFixture.Fetch("Jobs.aspx?job=excel")));
			Assert.Contains("<TR><TD>清除機構代碼</TD><TD>申報日期</TD><TD>DATE</TD></TR>", xls);
			Assert.Contains("<TR><TD>A001</TD><TD Class=\"DateTime\">2026/12/10 08:05:09</TD><TD></TD></TR>", xls);

			// With readrow=1 the row for the second code is expected with that code wrapped in
			// asterisks.
			xls = File.ReadAllText(Path.Combine(Site.SitePath, "TEMP", SiteFixture.Fetch("Jobs.aspx?job=excel&readrow=1")));
			Assert.Contains("<TR><TD>*A002*</TD><TD Class=\"DateTime\">2026/01/02 23:00:00</TD><TD></TD></TR>", xls);
		}

		[Fact]
		public void WebWriteXmlFile_ThenWebReadXmlFile_BringsTheRowsBackThroughTheSession()
		{
			// One cookie container shared by both requests keeps a single ASP.NET session, which
			// is how rows written by xmlwrite reach xmlread.
			CookieContainer session = new CookieContainer();
			SiteFixture.Fetch("Jobs.aspx?job=xmlwrite", session);
			// After the two rows, the read job is expected to print null and then the exception
			// message for a file name that does not exist under TEMP.
			Assert.Equal(new[] { "A001|2026/12/10 08:05:09", "A002|2026/01/02 23:00:00", "null", "FENLANIXException 開啟 TEMP/NoSuchFile.xml 檔案發生錯誤，檔案可能不存在!!!" },
				SiteFixture.Fetch("Jobs.aspx?job=xmlread", session).Split('\n'));
		}

		[Fact]
		public void WebShowMessage_EncodesQuotesAndAngleBrackets()
		{
			Assert.Equal(@"<script>alert('It\u0027s \u003cb\u003e\u0022OK\u0022\u003c/b\u003e');</script>",
				SiteFixture.Fetch("Jobs.aspx?job=message"));
		}

		[Fact]
		public void BindArea_SelectsTheItemOfAFilteredList()
		{
			Assert.Equal(new[] { "B,台中市", "C,基隆市 selected", "error:" }, SiteFixture.Fetch("Jobs.aspx?job=area&get=BC&sel=C").Split('\n'));
			string all = SiteFixture.Fetch("Jobs.aspx?job=area&get=&sel=B");
			// An empty get lists every area: 27 lines, counting the trailing error: line, with B
			// marked selected somewhere in the middle.
			Assert.Equal(27, all.Split('\n').Length);
			Assert.Contains("\nB,台中市 selected\n", all);
			Assert.EndsWith("error:", all);
		}

		[Fact]
		public void CalendarScriptAndLinks_PointAtFilesTheSiteServes()
		{
			string page = SiteFixture.Fetch("Default.aspx");
			// Pulls the script URL and the picker URL from the rendered page; the picker argument
			// is HTML-encoded, hence the &#39; quotes in the pattern.
			string script = Regex.Match(page, "SRC='(http://[^']*/OCX/Calendar.js)'").Groups[1].Value;
			string picker = Regex.Match(page, @"calendar\(this,&#39;(http://[^&]*/OCX/Calendar1.htm)&#39;\)").Groups[1].Value;
			Assert.StartsWith(SiteFixture.Url, script);
			// Downloading both URLs shows they point at files the site really serves, not just
			// well-formed links.
			Assert.Contains("function calendar(box, url)", new WebClient().DownloadString(script));
			Assert.Contains("PickDay", new WebClient().DownloadString(picker));
		}

		[Fact]
		public void ValidSqlData_QuotesText_ChecksDatesAndNumbers_NullForEmpty()
		{
			// Called directly without the site. Text gets its single quotes doubled and is wrapped
			// in quotes, Int strips the quotes from '12', and empty input gives NULL. An
			// impossible date, injected SQL or a malformed decimal each throw FENLANIXException.
			DefaultPage page = new DefaultPage();
			Assert.Equal("'O''Neil'", page.ValidSqlData("O'Neil", SqlDbType.NVarChar));
			Assert.Equal("'O''Neil'", page.ValidSqlData("O'Neil", SqlDbType.NChar));
			Assert.Equal("'2026/12/10'", page.ValidSqlData("2026/12/10", SqlDbType.DateTime));
			Assert.Equal("12", page.ValidSqlData("'12'", SqlDbType.Int));
			Assert.Equal("3.5", page.ValidSqlData("3.5", SqlDbType.Decimal));
			Assert.Equal("NULL", page.ValidSqlData("", SqlDbType.VarChar));
			Assert.Throws<FENLANIXException>(() => page.ValidSqlData("2026/13/40", SqlDbType.SmallDateTime));
			Assert.Throws<FENLANIXException>(() => page.ValidSqlData("1; DROP TABLE Cle", SqlDbType.Int));
			Assert.Throws<FENLANIXException>(() => page.ValidSqlData("3,5x", SqlDbType.Decimal));
		}
	}
}
