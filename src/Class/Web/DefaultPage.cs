/*
 * Base page for web forms, with shared helpers built on HttpContext and the FENLANIX config
 * lookup. The calendar helpers rebuild the host and virtual directory from server variables on
 * each call to form script URLs. BindArea fills a DropDownList from the pipe-separated Area
 * setting. GenerateExcel writes a DataTable as an HTML table file under DownLoadPath, and an
 * optional event can rewrite cell text. WebWriteXmlFile and WebReadXmlFile pass a DataTable
 * between requests through XmlExpress, keeping the file name in Session under the session ID. The
 * remaining helpers write alert scripts and turn values into SQL literal text.
 */
using System;
using System.Data;
using System.Web.UI;

namespace FENLANIX.Class {
	/// <summary>
	/// DefaultPage 的摘要描述。
	/// </summary>
	[System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
	public class DefaultPage : System.Web.UI.Page {
		#region 類別專用變數
			/// <summary>
			/// HostName, W3CROOT and VirName are refilled from request server variables by
			/// setVarValue on every calendar call.
			/// </summary>
			private string HostName;
			private string W3CROOT; 
			private string VirName;
			private string _DefaultPageError; 
			/// <summary>
			/// Name, with the .XLS extension, of the file last written by _GenerateExcel; callers
			/// use it to find the download under DownLoadPath.
			/// </summary>
			private string _DownLoadFileName;
			#endregion
		#region 基本類別或結構
			/// <summary>
			/// While empty, WebWriteXmlFile lets XmlExpress choose the file name, and
			/// WebReadXmlFile falls back to the name kept in Session.
			/// </summary>
			private string _WebXmlFileName=string.Empty;
		#endregion
		public DefaultPage() {
		}
		/// <summary>
		/// 取得最後發生的錯誤訊息
		/// </summary>
		public string GetDefaultPageError {
			get { return _DefaultPageError; }
		}
		/// <summary>
		/// 取得最後產生的下載檔案名稱
		/// </summary>
		public string GetDownLoadFileName {
			get { return _DownLoadFileName; }
		}
		#region 取得設定檔資料

		/// <summary>
		/// 取得設定檔資料(config.xml)
		/// </summary>
		/// <param name="configKey">設定檔xml名稱(給予key 檔)</param>
		/// <param name="defaultValue">設定檔xml值(給予value 值)</param>
		/// <returns></returns>
		public string GetFENLANIXConfig(string configKey, string defaultValue) {
			// Reads from the FENLANIX config file in bin, not from web.config; GetAppSetting
			// covers web.config.
			return ini.Globals.SafeConfigString(configKey,defaultValue);
		}

		public string GetAppSetting(string configKey,string defaultValue)
		{

			// AppSettings gives null for a missing key, which selects defaultValue; a key that is
			// present with an empty value returns the empty string.
			string AppValue = System.Configuration.ConfigurationManager.AppSettings[configKey];
			if (AppValue!=null) return AppValue;
			else			return defaultValue;
		}

		#endregion
		#region 設定檔多筆weborhttp的寫入名稱

		/// <summary>
		/// 給予虛擬路徑名稱
		/// </summary>
		public string _VirName {
			// setVarValue overwrites this on every calendar call, so a value set here does not
			// reach the generated URLs.
			set { VirName = value; }
		}
		#endregion
		#region 行事曆的設定
		/// <summary>
		/// 套用行事曆 javascript 程式
		/// </summary>
		public void jsCalendar(){
			// 取出電腦目前的名稱和虛擬目錄在哪
			setVarValue();
			System.Web.HttpContext Context = System.Web.HttpContext.Current;
			// Writes the script tag straight into the response output at the point of the call;
			// the URL always uses http and the host the browser sent.
			Context.Response.Write("<script LANGUAGE='Javascript' SRC='http://" + HostName + "/" + VirName + "/OCX/Calendar.js'></script>"); 
		}
		/// <summary>
		/// 行事曆(特別設定顯示日期)
		/// </summary>
		/// <param name="objName">設定顯示日期的Object名稱</param>
		/// <returns></returns>
		public string GetCal(string objName)
		{
			// 取出電腦目前的名稱和虛擬目錄在哪
			setVarValue(); 
			// objName is inserted as raw JavaScript, so it must be an expression that names the
			// element, not a quoted string.
			return "javascript:calendar("+objName+",'http://"+HostName+"/"+VirName+"/OCX/Calendar1.htm');";
		}
		/// <summary>
		/// 行事曆(特別設定顯示日期)
		/// </summary>
		/// <returns></returns>
		public string GetCal()
		{
			// 取出電腦目前的名稱和虛擬目錄在哪
			setVarValue(); 
			return "javascript:calendar(this,'http://"+HostName+"/"+VirName+"/OCX/Calendar1.htm');";
		}
		/// <summary>
		/// 行事曆(特別設定顯示日期)
		/// </summary>
		/// <param name="txbCalendar">設定顯示日期的Object名稱</param>
		/// <returns></returns>
		public void GetCal(System.Web.UI.WebControls.TextBox txbCalendar)
		{
			// 取出電腦目前的名稱和虛擬目錄在哪
			setVarValue(); 
			// Attaches the same calendar call to the text box's client click, passing the box
			// itself as this.
			txbCalendar.Attributes.Add("OnClick","javascript:calendar(this,'http://"+HostName+"/"+VirName+"/OCX/Calendar1.htm');");
		}


		private void setVarValue()
		{
			// HTTP_HOST is the Host header, so a port the browser sent stays in the URLs. The last
			// segment of the IIS metabase path APPL_MD_PATH is taken as the virtual directory
			// name; for example, /LM/W3SVC/1/ROOT/app gives app.
			HostName=System.Web.HttpContext.Current.Request.ServerVariables["HTTP_HOST"]; 
			W3CROOT=System.Web.HttpContext.Current.Request.ServerVariables["APPL_MD_PATH"];
			_VirName=W3CROOT.Substring(W3CROOT.LastIndexOf("/")+1); 
		}
		#endregion
		#region 縣市變數值
		/// <summary>
		/// 綁定地區
		/// </summary>
		/// <param name="BindObj">DropDownList 物件</param>
		/// <param name="GetArea">給予指示顯示的地區(不給予則為全部)</param>
		/// <param name="SetSelected">給予預先設定被選到的地區</param>
		public void BindArea(System.Web.UI.WebControls.DropDownList BindObj, string GetArea, string SetSelected){
			// 建立記憶體裡的表格
			System.Data.DataTable DataTable = new System.Data.DataTable();
			System.Data.DataRow NewRow; 
			System.Data.DataColumn KeyColumn = new System.Data.DataColumn("text", typeof(System.String)); 
			System.Data.DataColumn ValueColumn = new System.Data.DataColumn("value", typeof(System.String));
			DataTable.Columns.Add(KeyColumn);
			DataTable.Columns.Add(ValueColumn);

			// Area entries are pipe-separated code,name pairs such as A,台北市. Each row shows the
			// text after the first two characters and keeps the whole entry as its value.
			string Area_data = GetFENLANIXConfig("Area",string.Empty);
			string [] Area = Area_data.Split('|');
			try
			{	
				string cmdAreaFlag = null;
				// A non-empty GetArea is a string of one-letter codes, upper-cased so it matches
				// the codes in the list.
				if (GetArea != null && GetArea != string.Empty) 
				{
					cmdAreaFlag = "1";
					GetArea = GetArea.ToUpper();
				}

				switch (cmdAreaFlag)
				{
					case "1":
						int i = 0;
						// Codes are matched in one pass over the list: the method moves to the
						// next code only on a match and stops once all codes are used. Codes must
						// therefore follow the list order. For GetArea BA, B is found, and A is
						// then looked for only among later entries, so only B is bound.
						foreach (string loopArea in Area) 
							if (GetArea.Substring(i, 1) == loopArea.Substring(0, 1))
							{
								NewRow = DataTable.NewRow();
								NewRow[0] = loopArea.Substring(2, loopArea.Length - 2); NewRow[1] = loopArea;
								DataTable.Rows.Add(NewRow);
								i = i + 1;
								if (GetArea.Length - 1 < i)	break;
							}
						break;
					default: 
						foreach (string loopArea in Area)
						{
							NewRow = DataTable.NewRow();
							NewRow[0] = loopArea.Substring(2, loopArea.Length - 2); NewRow[1] = loopArea;
							DataTable.Rows.Add(NewRow);
						}
						break;
				}
				
				BindObj.DataSource = DataTable;
				BindObj.DataTextField = "text"; BindObj.DataValueField = "value";
				BindObj.DataBind();

				if(SetSelected != null && SetSelected != string.Empty)
				{   
					// An item is selected when its value contains SetSelected anywhere, so a code
					// letter or a full name can both select it; all other items are cleared.
					for(int i=0;i<BindObj.Items.Count;i++)
					{
						BindObj.Items[i].Selected = false;
						if (BindObj.Items[i].Value.IndexOf(SetSelected) >= 0) BindObj.Items[i].Selected = true; 
					}
				}			
				BindObj.Dispose();
			}
			catch(System.ArgumentOutOfRangeException Ex)
			{
				// Substring throws this for entries shorter than two characters, for example when
				// the Area setting is missing and the split yields one empty string. The list is
				// then left unbound and the message is kept for GetDefaultPageError.
				_DefaultPageError = Ex.Message;
			}
			DataTable.Dispose();
		}
		#endregion
		#region 製造Excel檔案(以DataTable所搜尋出來

		//設定格式的把握,需注意!!

		#region Event

		public delegate string GenerateExcelHandler(object objDataRow);

		/// <summary>
		/// When subscribed, it receives each raw cell value, and its return value replaces the
		/// trimmed text written to the cell.
		/// </summary>
		public event GenerateExcelHandler GenerateExcelReadRow; 

		#endregion
		#region Method(產生Windows Excel)
		/// <summary>
		/// 製造Excel檔案(以DataTable所搜尋出來)
		/// </summary>
		/// <param name="ObjDataTable">搜尋的資料已DataTable的型態</param>
		public void GenerateExcel(DataTable ObjDataTable){
			// The default file name is the current local time formatted down to millionths of a
			// second.
			_GenerateExcel(ObjDataTable,DateTime.Now.ToString("yyyyMMddHHmmssffffff"));
		}
		/// <summary>
		/// 製造Excel檔案(以DataTable所搜尋出來)
		/// </summary>
		/// <param name="ObjDataTable">搜尋的資料已DataTable的型態</param>
		/// <param name="FileName">設定下載時檔案名稱</param>
		public void GenerateExcel(DataTable ObjDataTable,string FileName){
			_GenerateExcel(ObjDataTable,FileName);
		}
		/// <summary>
		/// 製造Excel檔案(以DataTable所搜尋出來)
		/// </summary>
		/// <param name="ObjDataTable">搜尋的資料已DataTable的型態</param>
		/// <param name="FileName">設定下載時檔案名稱</param>
		private void _GenerateExcel(DataTable ObjDataTable,string FileName){
			string HTMLBody_TB,HTMLEnd_TR,HTMLEnd_TD,HTMLBody_TD;
			string HTMLBody_TR = string.Empty;
			string DownLoadPhyPath; 
			string _SetTempText;

			// 設定輸出的實際位置從設定檔裡讀取
			
			string TempFileLocation = GetFENLANIXConfig("DownLoadPath",string.Empty); 
   
			// A path containing a colon, such as one with a drive letter, is used as given;
			// otherwise it is appended to the application's physical folder.
			if (TempFileLocation.IndexOf(":") != -1) DownLoadPhyPath = TempFileLocation;
			else DownLoadPhyPath= ini.Globals.ApplicationPhyPath + TempFileLocation;
			
			// 開啟暫存檔，將 Excel Source 寫入暫存檔

			//檔名
			_DownLoadFileName = FileName + ".XLS";
			//建立檔案Stream
			System.IO.StreamWriter sw = new System.IO.StreamWriter(ini.Globals.ChkPhyPathExists(DownLoadPhyPath) + _DownLoadFileName);

			sw.WriteLine("<html>");
			sw.WriteLine("<head>");
			// The file is an HTML table saved under an .XLS name. The content-type meta and the
			// mso-number-format style let Excel open it and show DateTime cells in that format.
			sw.WriteLine("<meta http-equiv=\"Content-Type\" content=\"application/vnd.ms-excel\">");
			sw.WriteLine("<title>"+_DownLoadFileName+"</title>");
			sw.WriteLine("<Style>"); 
 			sw.WriteLine(".DateTime {mso-number-format:\"yyyy/mm/dd hh:mm:ss\";}");
			sw.WriteLine("</Style>");
			sw.WriteLine("</head>");
 
			sw.WriteLine("<body>");
			sw.WriteLine("<table border=\"1\">");

			HTMLBody_TB = "<TR>";          //row start tag
			HTMLEnd_TR = "</TR>";        //row end tag
			HTMLBody_TD = "<TD>";         //cell start tag
			HTMLEnd_TD = "</TD>";       //cell end tag
            
			//寫欄位資料
			HTMLBody_TR = HTMLBody_TB;

			string TempChinaFieldName = GetFENLANIXConfig("ChinaFieldName",string.Empty); 
            // ChinaFieldName entries are column names followed directly by a display caption,
            // separated by pipes; GetChinaFieldName does the lookup.
            string [] ChinaFieldName = TempChinaFieldName.Split('|');

			//印出欄位 
			foreach (System.Data.DataColumn DataColumn in ObjDataTable.Columns)
				HTMLBody_TR = HTMLBody_TR + HTMLBody_TD + GetChinaFieldName(ChinaFieldName,DataColumn.ToString().ToUpper()) + HTMLEnd_TD;

			HTMLBody_TR = HTMLBody_TR + HTMLEnd_TR;
			sw.WriteLine(HTMLBody_TR); 

			//印出資料                    
			foreach (System.Data.DataRow DataRow in ObjDataTable.Rows)
			{
				HTMLBody_TR = HTMLBody_TB;
				foreach (System.Data.DataColumn DataColumn in ObjDataTable.Columns)
				{
					//此兩行文字僅增加客製化外部可引用的函式
					_SetTempText = DataRow[DataColumn].ToString().Trim();
 
					// When a handler is present, its text is written instead. For DateTime values
					// that text must still parse as a date, or DateTime.Parse below throws.
					if (GenerateExcelReadRow != null) _SetTempText = GenerateExcelReadRow(DataRow[DataColumn]);
 
					// DateTime values get the DateTime class and are reformatted as yyyy/MM/dd
					// HH:mm:ss to match the style in the head; all other values are written as
					// text.
					HTMLBody_TR = HTMLBody_TR + (DataRow[DataColumn].GetType() == typeof(DateTime) ?  HTMLBody_TD.Replace("<TD>", "<TD Class=\"DateTime\">"): HTMLBody_TD) + (DataRow[DataColumn].GetType() == typeof(DateTime) ?  DateTime.Parse(_SetTempText).ToString("yyyy/MM/dd HH:mm:ss") : _SetTempText) + HTMLEnd_TD;
				}
				HTMLBody_TR = HTMLBody_TR + HTMLEnd_TR;
				sw.WriteLine(HTMLBody_TR); 
			}
			sw.WriteLine("</TABLE>");
			sw.WriteLine("</BODY>");
			sw.WriteLine("</HTML>");
			sw.Close(); 
		}
		#region GetChinaFieldName(取得中文欄位名稱)
		private string GetChinaFieldName(string [] SourceText,string FindText)
		{
			// An entry matches when its upper-cased text starts with the column name, and the rest
			// of the entry is the caption. For column cle_no and entry Cle_No清除機構代碼 the result is
			// 清除機構代碼. The first matching entry wins; with no match, the upper-cased column name is
			// returned.
			foreach(string _SourceText in SourceText) if (_SourceText.ToUpper().IndexOf(FindText) == 0) { FindText=_SourceText.Substring(FindText.Length); break; }
			return FindText;
		}
		#endregion
		#endregion
		#endregion
		#region 資料寫入方式(檔案)
		/// <summary>
		/// 讀取或寫入XML方法(Cache Source Csutomer)
		/// </summary>
		public string WebXmlFileName {
			get {return _WebXmlFileName;}
			set {_WebXmlFileName=value;}
		}
		/// <summary>
		/// 寫入XML方法(Cache Source Csutomer)
		/// </summary>
		public void WebWriteXmlFile(System.Data.DataTable ObjDataTable)
		{
			// With no name set, the name returned by XmlExpress.WritePhyXml is kept, so later
			// reads on this page object find the same file.
			if (_WebXmlFileName==string.Empty)	_WebXmlFileName = XmlExpress.WritePhyXml(ini.Globals.ApplicationPhyPath + GetFENLANIXConfig("XMLFilePath",string.Empty) ,ObjDataTable); 
			else								XmlExpress.WritePhyXml(ini.Globals.ApplicationPhyPath + GetFENLANIXConfig("XMLFilePath",string.Empty) ,ObjDataTable,_WebXmlFileName);
			
			//将Session[Session.SessionID]值设置为此次产生的文件名称.

			Session[Session.SessionID] = _WebXmlFileName; 
		}
		/// <summary>
		/// 寫入XML方法(Cache Source Csutomer)
		/// </summary>
		public void WebWriteXmlFile(System.Data.DataTable ObjDataTable,string SetFileName)
		{
			_WebXmlFileName = SetFileName;
			// The name also goes into Session under the session ID, so a later request in the same
			// session can read the file back with WebReadXmlFile() without setting WebXmlFileName.
			XmlExpress.WritePhyXml(ini.Globals.ApplicationPhyPath + GetFENLANIXConfig("XMLFilePath",string.Empty) ,ObjDataTable,_WebXmlFileName); 
			
			//将Session[Session.SessionID]值设置为指定的文件名称.

			Session[Session.SessionID] = _WebXmlFileName; 
		}
		/// <summary>
		/// 讀入XML方法(Dis. Cache Source Csutomer)
		/// </summary>
		public System.Data.DataTable WebReadXmlFile()
		{
			string XmlFileName=string.Empty;
			// The name set on this page object comes first, then the one stored in Session by
			// WebWriteXmlFile; with neither, null is returned without reading anything.
			if (_WebXmlFileName!=string.Empty)							XmlFileName=_WebXmlFileName;
			else if (Session[Session.SessionID]!=null)					XmlFileName=Session[Session.SessionID].ToString(); 
			if (XmlFileName!=string.Empty)	return XmlExpress.ReadPhyXml(ini.Globals.ApplicationPhyPath + GetFENLANIXConfig("XMLFilePath",string.Empty) ,XmlFileName);
			else							return null; 
		}

		/// <summary>
		/// 讀入XML方式(設定檔名)
		/// </summary>
		public System.Data.DataTable WebReadXmlFile(string SetFileName)
		{
			_WebXmlFileName = SetFileName;
			// The existence check appends .xml, so SetFileName is given without an extension; a
			// missing file returns null instead of being read.
			if (System.IO.File.Exists(ini.Globals.ApplicationPhyPath + GetFENLANIXConfig("XMLFilePath",string.Empty) + _WebXmlFileName + ".xml")) 
				return XmlExpress.ReadPhyXml(ini.Globals.ApplicationPhyPath + GetFENLANIXConfig("XMLFilePath",string.Empty) ,_WebXmlFileName); 
			else 
				return null; 
		}

		#endregion
		#region 訊息提示

		/// <summary>
		/// 簡單的訊息提示視窗
		/// </summary>
		/// <param name="ShowMessage"></param>
		public void WebShowMessage(string ShowMessage){
			// JsStringEncode escapes the text before it is placed inside the single-quoted alert
			// argument.
			this.Response.Write("<script>alert('"+JsStringEncode(ShowMessage)+"');</script>");
		} 
		public void WebShowMessage(string ShowMessage,int ReturnStep){
			// After the alert the browser goes back ReturnStep pages; for example, 1 returns to
			// the previous page.
			this.Response.Write("<script>alert('"+JsStringEncode(ShowMessage)+"');history.go(-"+ ReturnStep +");</script>");
		}  

		private static string JsStringEncode(string Text)
		{
			if (Text == null) return string.Empty;
			System.Text.StringBuilder sb = new System.Text.StringBuilder(Text.Length);
			foreach (char c in Text)
			{
				if (c < 0x20 || c == '\'' || c == '"' || c == '\\' || c == '<' || c == '>' || c == '&' || c == '\u2028' || c == '\u2029')
					sb.Append("\\u" + ((int)c).ToString("x4"));
				else
					sb.Append(c);
			}
			return sb.ToString();
		}
		#endregion



		/// <summary>
		/// Turns a value into SQL literal text for the given type. Null or empty gives NULL. Text
		/// types are single-quoted with inner quotes doubled, so O'Neil becomes 'O''Neil', and any
		/// unlisted type is handled as text.
		/// </summary>
		public string ValidSqlData(string SqlCommandData,System.Data.SqlDbType DbType)
		{
			if (SqlCommandData!=null && SqlCommandData != string.Empty)
			{ 
				switch (DbType)
				{
					case System.Data.SqlDbType.DateTime:  
						try { 
							// Parsing only validates the value; the quoted result keeps the
							// caller's original text, not a normalized date.
							System.DateTime ChkDateTime = System.DateTime.Parse(SqlCommandData);
							SqlCommandData = "'"+ SqlCommandData +"'";
						}
						catch
						{
							throw new FENLANIXException("日期格式有問題!!!");
						}
						break;
					case System.Data.SqlDbType.SmallDateTime:  
						try { 
							System.DateTime ChkDateTime = System.DateTime.Parse(SqlCommandData);
							SqlCommandData = "'"+ SqlCommandData +"'";
						}
						catch
						{
							throw new FENLANIXException("日期格式有問題!!!");
						}
						break;
					
					case System.Data.SqlDbType.Char: 
						SqlCommandData = "'" + SqlCommandData.Replace("'","''") + "'";
						break;
					case System.Data.SqlDbType.VarChar: 
						SqlCommandData = "'" + SqlCommandData.Replace("'","''") + "'";
						break;
					case System.Data.SqlDbType.NVarChar: 
						SqlCommandData = "'" + SqlCommandData.Replace("'","''") + "'";
						break;

					case System.Data.SqlDbType.Decimal: 
						// Quotes are stripped before validation, so 1'2 becomes 12 and passes;
						// numbers are returned without quotes.
						SqlCommandData = SqlCommandData.Replace("'","");
						decimal ChkDecimal;
						if (!decimal.TryParse(SqlCommandData, out ChkDecimal)) throw new FENLANIXException("數值格式有問題!!!");
						break;
					case System.Data.SqlDbType.Int:  
						SqlCommandData = SqlCommandData.Replace("'",""); 
						int ChkInt;
						if (!int.TryParse(SqlCommandData, out ChkInt)) throw new FENLANIXException("數值格式有問題!!!");
						break;  
					default: 
						SqlCommandData = "'" + SqlCommandData.Replace("'","''") + "'";
						break;
				}
				return SqlCommandData;
			}
			else return "NULL"; 
		}
	  
	} 
}
