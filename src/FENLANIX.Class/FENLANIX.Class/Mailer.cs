/*
 * Builds and sends one e-mail through System.Web.Mail by extending MailMessage with SMTP settings
 * kept in private fields. Callers set recipients and subject on the inherited message, fill the
 * body with BodyAttachment from a string, a local file or a fetched URL, and add files with
 * MailAttachments. SendMail then copies the stored settings into the message's CDO configuration
 * Fields, sets the static SmtpMail.SmtpServer, and sends. An HttpException from sending is kept in
 * HttpError and reported as false rather than thrown.
 */
using System;
using System.IO;
using System.Web;
using System.Net;
using System.Web.Mail;

namespace FENLANIX.Class
{
	public class Mailer:MailMessage
	{
		/// <summary>
		/// These defaults are LocalServer sending, no authentication, port 25, no SSL and a 60
		/// second timeout. None of them reach the message until SendMail copies them into Fields.
		/// </summary>
		private EnumSendUsing _EnumSendUsing = EnumSendUsing.LocalServer;
		private EnumSmtpAuthenticate _EnumSmtpAuthenticate = EnumSmtpAuthenticate.Anonymous; 
		private string _SmtpServer;
		private int _SmtpServerPort = 25;
		private string _SendUserName;
		private string _SendPassword;
		private bool _IsSmtpUseSSL = false ;
		private int _SmtpConnectionTimeout = 60 ;
		/// <summary>
		/// Only SendMail sets this, when SmtpMail.Send throws an HttpException. A later successful
		/// send does not clear it, so check the return value of SendMail first.
		/// </summary>
		public HttpException HttpError;

		#region "Construct Function"
		/// <summary>
		/// Chains to the empty constructor, so the field defaults apply before the sending mode and
		/// server are overwritten.
		/// </summary>
		public Mailer(EnumSendUsing enumSmtpServer , string strSmtpServer):this()
		{
			_EnumSendUsing = enumSmtpServer ;
			_SmtpServer = strSmtpServer ;
		}
		public Mailer()
		{
		}
		#endregion

		#region "Properties Function"
		public EnumSendUsing SendUsing 
		{
			get{ return _EnumSendUsing ; }
			set{ _EnumSendUsing = value ; }
		}
		public string SmtpServer
		{
			get{ return _SmtpServer ; }
			set{ _SmtpServer = value ; }
		}
		public EnumSmtpAuthenticate SmtpAuthenticate 
		{
			get{ return _EnumSmtpAuthenticate ; }
			set{ _EnumSmtpAuthenticate = value ; }
		}
		public int SmtpServerPort
		{
			get{ return _SmtpServerPort ; }
			set{ _SmtpServerPort = value ; }
		}
		public string SendUserName
		{
			get{ return _SendUserName ; }
			set{ _SendUserName = value ; }
		}
		public string SendPassword
		{
			get{ return _SendPassword ; }
			set{ _SendPassword = value ; }
		}
		public bool IsSmtpUseSSL
		{
			get{ return _IsSmtpUseSSL ; }
			set{ _IsSmtpUseSSL = value ; }
		}
		public int SmtpConnectionTimeout
		{
			get{ return _SmtpConnectionTimeout ; }
			set{ _SmtpConnectionTimeout = value ; }
		}
		#endregion

		/// <summary>
		/// The text cases set only Body and leave BodyFormat as it was, so a message switched to
		/// Html by an earlier call stays Html. The URL case also sets UrlContentBase to the same
		/// URL. A value not listed changes nothing.
		/// </summary>
		public void BodyAttachment(EnumMailBodyFrom enumMailBodyFrom , string DataSource)
		{
			switch(enumMailBodyFrom)
			{
				case EnumMailBodyFrom.TextBody:
					this.Body = DataSource ;
					break;
				case EnumMailBodyFrom.HtmlBody:
					this.BodyFormat = MailFormat.Html ;
					this.Body = DataSource ;
					break;
				case EnumMailBodyFrom.TextFileBody:
					this.Body = ReadFile(DataSource) ;
					break;
				case EnumMailBodyFrom.HtmlFileBody:
					this.BodyFormat = MailFormat.Html ;
					this.Body = ReadFile(DataSource) ;
					break;
				case EnumMailBodyFrom.URLBody:
					this.BodyFormat = MailFormat.Html ;
					this.Body = GetHttpContent(DataSource) ;
					this.UrlContentBase = DataSource ;
					break;
			}
		}
		/// <summary>
		/// Empty entries are skipped. Every other path goes through the single-path overload, so
		/// files that do not exist are dropped silently.
		/// </summary>
		public void MailAttachments(string[] FilePhyPath)
		{
			for(int idx = 0 ; idx < FilePhyPath.GetLength(0) ; idx++)
				if(FilePhyPath.GetValue(idx).ToString() != "") this.MailAttachments(FilePhyPath.GetValue(idx).ToString()) ;
		}
		public void MailAttachments(string FilePhyPath)
		{
			// A missing file is ignored without error. The path is trimmed only when the
			// attachment is built.
			if (File.Exists(FilePhyPath))
				base.Attachments.Add(new MailAttachment(FilePhyPath.Trim()));
		}
		/// <summary>
		/// Reads the file with the system default encoding and appends CRLF after every line,
		/// including the last, so a two-line file "a","b" yields "a\r\nb\r\n". A missing file does
		/// not throw; the body becomes a fixed message text instead.
		/// </summary>
		private string ReadFile(string FilePhyPath)
		{
			StreamReader objStream ;
			string vOutput = "";

			if (File.Exists(FilePhyPath))
			{
				objStream = new StreamReader(File.OpenRead(FilePhyPath), System.Text.Encoding.Default);
				while(objStream.Peek() > -1) 
					vOutput += objStream.ReadLine() + "\r\n" ;
				objStream.Close();
			}
			else
				vOutput	= "找不到檔案!!!";

			return vOutput;
		}
		/// <summary>
		/// Requests the URL and reads the whole response with the default encoding. A network or
		/// HTTP failure propagates to the caller of BodyAttachment.
		/// </summary>
		private string GetHttpContent(string url)
		{  
			WebRequest myWebRequest = WebRequest.Create(url); 
			StreamReader sr = new StreamReader(myWebRequest.GetResponse().GetResponseStream(),System.Text.Encoding.Default); 
			string myWebContent = sr.ReadToEnd(); 
			sr.Close(); 

			return myWebContent; 
		}
		public bool SendMail()
		{
			bool IsSendSuccessfull = true ;
			// BodyEncoding is forced to the system default encoding, the same encoding that
			// ReadFile and GetHttpContent use to decode text.
			this.BodyEncoding = System.Text.Encoding.Default ;
			// Enum values are written as their integers, so the numbering of EnumSendUsing and
			// EnumSmtpAuthenticate is what actually configures sending.
			this.Fields["http://schemas.microsoft.com/cdo/configuration/sendusing"] = (int) _EnumSendUsing;
			// User name and password are set only for Basic or NTLM. With Anonymous, no
			// authentication fields are written at all.
			if(_EnumSmtpAuthenticate != EnumSmtpAuthenticate.Anonymous)
			{
				this.Fields["http://schemas.microsoft.com/cdo/configuration/smtpauthenticate"] = (int) _EnumSmtpAuthenticate;
				this.Fields["http://schemas.microsoft.com/cdo/configuration/sendusername"] = _SendUserName;
				this.Fields["http://schemas.microsoft.com/cdo/configuration/sendpassword"] = _SendPassword;
			}
			this.Fields["http://schemas.microsoft.com/cdo/configuration/languagecode"] = 1028;
			this.Fields["http://schemas.microsoft.com/cdo/configuration/smtpserverport"] = _SmtpServerPort;
			this.Fields["http://schemas.microsoft.com/cdo/configuration/smtpusessl"] = _IsSmtpUseSSL ;
			this.Fields["http://schemas.microsoft.com/cdo/configuration/smtpconnectiontimeout"] = _SmtpConnectionTimeout;
			// SmtpMail.SmtpServer is static. A server set here stays in effect for later sends
			// from any instance whose SmtpServer is null.
			if (_SmtpServer != null)
				SmtpMail.SmtpServer = this._SmtpServer;
			try
			{
				// Only an HttpException is turned into false. Other exception types propagate to
				// the caller.
				SmtpMail.Send(this);
			}
			catch (HttpException e)
			{
				HttpError = e ;
				IsSendSuccessfull = false;
			}
			return IsSendSuccessfull;
		}
		
	}

	/// <summary>
	/// SendMail casts these values to int and stores them in the smtpauthenticate field, so their
	/// numbers matter.
	/// </summary>
	public enum EnumSmtpAuthenticate
	{
		Anonymous = 0 ,		//不需設定帳號密碼 Anonymous 匿名的
		Basic = 1 ,			//需設定帳號密碼
		NTLM = 2
	}
	/// <summary>
	/// SendMail casts these values to int for the sendusing field, so the numbers are what gets
	/// sent, not the names.
	/// </summary>
	public enum EnumSendUsing
	{
		LocalServer = 1 , 
		RemoteServer = 2
	}
	public enum EnumMailBodyFrom
	{
		TextBody = 0 ,		// 使用文字寄送 Mailer.Body = "Hello Body"
		HtmlBody = 1 ,		// 使用HTML寄送 Mailer.Body = "<BR><B>Hello Body</B><BR>"
		TextFileBody = 2 ,	// 使用檔案做為文字类型寄送，傳入其實體路徑
		HtmlFileBody = 3 ,	// 使用檔案做為HTML類型寄送，傳入其實體路徑
		URLBody = 4 		// 使用URL路徑中所夾帶的HTML內容寄送，傳入其URL路徑
	}
}
