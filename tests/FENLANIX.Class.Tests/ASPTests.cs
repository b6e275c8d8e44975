/*
 * Logs in through the ASP page by POSTing an account number and a BIG5-encoded name. It then hands
 * the resulting ASPSESSIONID cookie to ASP inside a hand-built HttpContext and checks that the
 * session values read back, with an empty string expected when no cookie is sent.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using Xunit;

namespace FENLANIX.Class.Tests
{
	/// <summary>ASP 向網站的 log_in.asp (classic ASP 替身 stubs/asp_session.py) 取 Session 變數</summary>
	[Collection("site")]
	public class ASPTests
	{
		public ASPTests(SiteFixture site) { }

		private static HttpContext Context(Cookie cookie)
		{
			// The request carries only the given cookie's name and value, because ASP reads the
			// session through Request.Cookies; a null cookie leaves the request with no cookies at
			// all.
			HttpContext context = new HttpContext(new HttpRequest("", SiteFixture.Url + "Default.aspx", ""), new HttpResponse(TextWriter.Null));
			if (cookie != null) context.Request.Cookies.Add(new HttpCookie(cookie.Name, cookie.Value));
			return context;
		}

		[Fact]
		public void GetASPSessionVar_ReadsTheLoginOfTheASPSessionCookie()
		{
			CookieContainer cookies = new CookieContainer();
			SiteFixture.Fetch("log_in.asp", cookies, "acc_no=A123&acc_name=" + HttpUtility.UrlEncode("王小明", Encoding.GetEncoding("BIG5")));
			Cookie session = cookies.GetCookies(new Uri(SiteFixture.Url))[0];
			Assert.StartsWith("ASPSESSIONID", session.Name);

			ASP ObjASP = new ASP(Context(session), "log_in.asp");
			Assert.Equal("A123", ObjASP.GetASPSessionVar("acc_no"));
			Assert.Equal("王小明", ObjASP.GetASPSessionVar("acc_name"));
			Assert.Equal("", new ASP(Context(null), "log_in.asp").GetASPSessionVar("acc_no"));
		}
	}
}
