/*
 * Builds a throwaway site folder from the example pages, the test pages and the library built with
 * these tests. It then starts the Python TDS server and the example start script, and blocks until
 * all four ports answer. Through the site collection one instance is shared by every class marked
 * with it, and those classes run one after another. Dispose kills the processes listed in
 * .run/pids and the TDS server, then deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace FENLANIX.Class.Tests
{
	/// <summary>
	/// 測試網站: example/ 加上 tests/site/ 的測試頁, 以 example/start.sh 於 http://127.0.0.1:18080/ 服務,
	/// 另啟動 SQL Server 替身 (stubs/tds_server.py, 127.0.0.1:1433, 即設定檔 DefaultConnSQL 的 (local))
	/// </summary>
	public class SiteFixture : IDisposable
	{
		public const string Url = "http://127.0.0.1:18080/";
		/// <summary>
		/// Found by walking up from the test output folder until a directory containing example
		/// appears.
		/// </summary>
		public static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);
		public readonly string SitePath = Path.Combine(Path.GetTempPath(), "fenlanix-site-" + Guid.NewGuid().ToString("N"));
		private readonly Process Tds;

		public SiteFixture()
		{
			Directory.CreateDirectory(Path.Combine(SitePath, "bin"));
			foreach (string file in new[] { "Default.aspx", "web.config", "bin/FENLANIX.Class.Config" })
				File.Copy(Path.Combine(Root, "example", file), Path.Combine(SitePath, file));
			foreach (string file in Directory.GetFiles(Path.Combine(Root, "tests", "site")))
				File.Copy(file, Path.Combine(SitePath, Path.GetFileName(file)));
			// The library is copied from the assembly this test project loaded, so the site runs
			// the same build the tests reference.
			File.Copy(typeof(DefaultPage).Assembly.Location, Path.Combine(SitePath, "bin", "FENLANIX.Class.dll"));
			Tds = Start("python3", "\"" + Path.Combine(Root, "stubs", "tds_server.py") + "\" 1433 \"" + Path.Combine(SitePath, "tds.sqlite") + "\"");
			// WaitForExit only waits for the shell script itself; readiness of the servers it
			// launches comes from the WaitPort loop below.
			Start("sh", "-c \"SITE='" + SitePath + "' PORT=18080 NOBUILD=1 sh '" + Path.Combine(Root, "example", "start.sh") + "'\"").WaitForExit();
			foreach (int port in new[] { 1433, 18080, 18081, 18082 }) WaitPort(port);
		}

		public static Process Start(string file, string arguments)
		{
			return Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false });
		}

		public static void WaitPort(int port)
		{
			// Retries a loopback connection every 100 ms and rethrows the socket error on the
			// 301st failure, so it gives up after about 30 seconds.
			for (int i = 0; ; i++)
			{
				try { using (new TcpClient("127.0.0.1", port)) return; }
				catch (SocketException) { if (i == 300) throw; Thread.Sleep(100); }
			}
		}

		/// <summary>取得網站上的頁面 (form 不為 null 時以 POST 送出)</summary>
		public static string Fetch(string path, CookieContainer cookies = null, string form = null)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url + path);
			// Without a caller's container each call gets a fresh one, so no session carries over
			// between calls.
			request.CookieContainer = cookies ?? new CookieContainer();
			request.Timeout = 120000;
			if (form != null)
			{
				request.Method = "POST";
				request.ContentType = "application/x-www-form-urlencoded";
				// The form is encoded as ASCII, so callers must URL-encode anything else first, as
				// the ASP test does with BIG5.
				byte[] data = Encoding.ASCII.GetBytes(form);
				using (Stream stream = request.GetRequestStream()) stream.Write(data, 0, data.Length);
			}
			using (WebResponse response = request.GetResponse())
			using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
				return reader.ReadToEnd();
		}

		private static string FindRoot(string folder)
		{
			while (!Directory.Exists(Path.Combine(folder, "example"))) folder = Path.GetDirectoryName(folder.TrimEnd('/'));
			return folder;
		}

		public void Dispose()
		{
			Start("sh", "-c \"kill $(cat '" + Path.Combine(SitePath, ".run", "pids") + "')\"").WaitForExit();
			Tds.Kill();
			Directory.Delete(SitePath, true);
		}
	}

	[CollectionDefinition("site")]
	public class SiteCollection : ICollectionFixture<SiteFixture> { }
}
