/*
 * Runs SQLExpress inside pages of the shared site against the TDS server the fixture started, and
 * checks the newline-separated reports of three jobs.
 */
using System.IO;
using Xunit;

namespace FENLANIX.Class.Tests
{
	/// <summary>SQLExpress 在網站的頁面裡, 經 SQL Server 替身 (stubs/tds_server.py) 執行</summary>
	[Collection("site")]
	public class SQLExpressTests
	{
		private readonly SiteFixture Site;
		public SQLExpressTests(SiteFixture site) { Site = site; }

		[Fact]
		public void ExecSqlCmd_ThenGetDataView_ReturnsTheRows_ThenTheCache()
		{
			// The report expects success first, then two rows with a missing value printed as
			// NULL, then a line of counts.
			Assert.Equal(new[] { "True", "A001|3|NULL", "A002|5|甲", "cached:2 raised:2" }, SiteFixture.Fetch("Jobs.aspx?job=sqlexec").Split('\n'));
		}

		[Fact]
		public void ABadStatement_RollsBackAndSetsTheError_AndAnEmptyCommandThrows()
		{
			string report = SiteFixture.Fetch("Jobs.aspx?job=sqlerror");
			Assert.StartsWith("False\n", report);
			Assert.Contains("no such table: NoSuchTable", report);
			// After the failed statement the report is expected to end with success, zero rows and
			// the exception raised by an empty command.
			Assert.EndsWith("\nTrue\nrows:0\nFENLANIXException 請檢查SQL Command是否正確!!!", report);
		}

		[Fact]
		public void DataReaderToArray_GivesTheRows_NullAsEmpty_OnTheConnectionOfTheKeyGivenToOpenSQLDB()
		{
			string config = Path.Combine(Site.SitePath, "bin", "FENLANIX.Class.Config");
			string kept = File.ReadAllText(config);
			// Inserts an extra connection key at the start of the connection section; the original
			// text is put back in finally.
			File.WriteAllText(config, kept.Replace("<ConfigConnectionString>", "<ConfigConnectionString><add key=\"ClosedConnSQL\" value=\"Data Source=127.0.0.1,1;UID=sa;PWD=\" />"));
			// Null columns are expected as empty strings between the bars.
			try { Assert.Equal("A|001|3|\nA002||x\n", SiteFixture.Fetch("Jobs.aspx?job=sqlreader")); }
			finally { File.WriteAllText(config, kept); }
		}
	}
}
