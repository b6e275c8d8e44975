using System;
using System.Net;
using System.Web;
using System.IO; 
using System.Text;

namespace FENLANIX.Class {
	/// <summary>
	/// ASP 的摘要描述。
	/// 
	/// Sample : 
	/// <![CDATA[
	///   FENLANIX.Class.ASP ObjASP = new FENLANIX.Class.ASP(HttpContext.Current, "log_in.asp"); 
	///   Label1.Text = "$" + ObjASP.GetASPSessionVar("acc_no") + "$"; 
	///   Label2.Text = "$" + ObjASP.GetASPSessionVar("u_password") + "$"; 
	///   Label3.Text = "$" + ObjASP.GetASPSessionVar("acc_name") + "$"; 
	///   Label4.Text = "$" + ObjASP.GetASPSessionVar("COOCKIE") + "$"; 				
	/// ]]>
	/// </summary>
	public class ASP
	{
		private string ASPPathCode = "";
		// ConText
		private HttpContext oContext = null;
		/// <summary>
		/// 
		/// </summary>
		/// <param name="oInContext">HttpContext</param>
		/// <param name="ASPVirtualPathCode">虛擬目錄之後的
		/// HttpContext.Current.Request.Url.AbsolutePath;
		/// </param>
		public ASP(HttpContext oInContext, string ASPVirtualPathCode)
		{
			oContext = oInContext;
			ASPPathCode = ASPVirtualPathCode;
			Uri uri = oInContext.Request.Url;
			this.ASPPathCode = uri.Scheme + "://" + uri.Host + ":" + uri.Port + "/" + ASPPathCode;
		} 
		/// <summary>
		/// 取得ASP SessionVar的值
		/// </summary>
		/// <param name="ASPSessionVar">要取回的ASP SessionVar</param>
		/// <returns>ASP SessionVar的值，如果無效的話會傳回 空白字串</returns>
		public string GetASPSessionVar(string ASPSessionVar)
		{
			string ASPCookieName = "", ASPCookieValue = "";
			// Without an ASP session cookie on the incoming request there is nothing to forward,
			// so an empty string is returned and no request is made.
			if(!GetASPSessionCookie(out ASPCookieName, out ASPCookieValue)) 
			{
				return ""; 
			}
			else
			{
				HttpWebRequest HTW = (HttpWebRequest)WebRequest.Create(ASPPathCode + "?SessionVar=" + ASPSessionVar); 
				// The browser's ASP session cookie is passed on so that the ASP page reads the
				// same session as the caller.
				HTW.Headers.Add( "Cookie:" + ASPCookieName + "=" + ASPCookieValue); 
				HttpWebResponse HTWR = (HttpWebResponse)HTW.GetResponse(); 
				Stream stm = HTWR.GetResponseStream();  
				// The response body is always decoded as BIG5, whatever charset the ASP page
				// declares.
				StreamReader sr = new StreamReader(stm, Encoding.GetEncoding("BIG5"));  
				string sASPString = sr.ReadToEnd(); 
				HTWR.Close(); 
				sr.Close(); 
				return sASPString; 
			}
		}
		/// <summary>
		/// 取得ASP Cookie
		/// </summary>
		/// <param name="ASPCookieName">要取得的ASP Cookie名稱</param>
		/// <param name="ASPCookieValue">要取得的ASP Cookie值</param>
		/// <returns>成功則回傳 true 否則回傳 false</returns>
		private bool GetASPSessionCookie(out string ASPCookieName, out string ASPCookieValue)
		{
			ASPCookieName = "";
			ASPCookieValue = "";
			HttpCookie cookieTemp;
			String [] keys = oContext.Request.Cookies.AllKeys;
			for(int i = 0; i < keys.Length; i++) 
			{  
				cookieTemp = oContext.Request.Cookies[keys[i]];
				// Only the first cookie whose name starts with "ASPSESSION" is used, and the
				// prefix match is case-sensitive.
				if(cookieTemp.Name.StartsWith("ASPSESSION"))
				{
					ASPCookieName = cookieTemp.Name;
					ASPCookieValue = cookieTemp.Value;
					return true;
				}
			}
			return false;
		}
	}
}
