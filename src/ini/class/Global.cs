/*
 * Static helpers used by DBExpress and DefaultPage. They supply the application's physical root
 * from the current request, create a folder when it is missing, and look up key and value
 * settings. SafeConfigString reads add elements from an XML file in the application's bin folder.
 * When that file does not exist, it writes a template of defaults there before returning the
 * caller's default.
 */
using System;  
namespace FENLANIX.Class.ini {
	/// <summary>
	/// Global 的摘要描述。
	/// </summary>
	public class Globals {  

		#region Config變數
		public static string ApplicationPhyPath {
			get {
				// This needs an active HTTP request; outside one, HttpContext.Current is null.
				return System.Web.HttpContext.Current.Request.PhysicalApplicationPath;  
			}			 
		}
		#endregion
	 
		#region 實際路徑

		/// <summary>
		/// 檢查實際路徑
		/// </summary>
		/// <param name="PhyPath">據對路徑</param>
		/// <returns></returns>
		public static string ChkPhyPathExists(string PhyPath)
		{
			// Returns its argument unchanged so callers can append a file name directly.
			if (!System.IO.Directory.Exists(PhyPath)) System.IO.Directory.CreateDirectory(PhyPath);
			return PhyPath;
		}
		#endregion
		#region 設定檔內容
		/// <summary>
		/// 取得設定檔資料(設定檔不存在時重新建立; 存在但無法讀取時不覆寫, 回傳預設值)
		/// </summary>
		/// <param name="configKey">設定檔的key</param>
		/// <param name="defaultValue">找不到時的預設值</param>
		/// <returns>回傳值</returns>
		public static string SafeConfigString(string configKey, string defaultValue){
			System.Xml.XmlTextReader Reader=null;
			System.Xml.XmlTextWriter Writer=null; 

			System.Type BaseType = typeof(FENLANIX.Class.DBExpress); 
			// The file is named after DBExpress's namespace, which gives bin\FENLANIX.Class.Config
			// under the application root.
			string configPath=System.IO.Path.Combine(ini.Globals.ApplicationPhyPath, "bin", BaseType.Namespace + ".Config");			
			string configValue="";
			try 
			{
				Reader=new System.Xml.XmlTextReader(configPath); 
				// A null resolver stops the reader from fetching external DTDs or entities that
				// the file refers to.
				Reader.XmlResolver=null;
				// Every node is checked, however deeply nested; when several carry the same key,
				// the last value wins. A missing key or an empty value yields defaultValue.
				while (Reader.Read()) 
					if (configKey == Reader.GetAttribute("key")) configValue=Reader.GetAttribute("value"); 
				Reader.Close();
				if	(configValue =="")	configValue=defaultValue;
			} 
			catch 
			{
				// Any read failure on an existing file, such as malformed XML, returns the default
				// and leaves the file untouched; the template is written only when the file is
				// missing.
				if (System.IO.File.Exists(configPath)) return defaultValue;
				Writer = new System.Xml.XmlTextWriter(configPath,null);
				Writer.Formatting= System.Xml.Formatting.Indented;
				Writer.WriteStartDocument();
				Writer.WriteComment("FENLANIX.Class.DLL Must Use FENLANIX.Class.Config, The file is XML format");
				Writer.WriteStartElement("Configuration");
				Writer.WriteStartElement("ConfigFENLANIXClass");
								
				Writer.WriteStartElement("ConfigConnectionString");
						WriteXMLConfig(Writer,"DefaultConnDB",@"Provider=SQLOLEDB.1;Persist Security Info=False;Initial Catalog=WASTE;Data Source=(local);UID=sa;PWD=");
						WriteXMLConfig(Writer,"DefaultConnSQL","Initial Catalog=WASTE;Data Source=(local);UID=sa;PWD=");

						// A custom key is written twice, first with a Provider string and then
						// with one without a Provider part. Under the last-wins rule above, later
						// reads return the second.
						if (configKey!="DefaultConnDB" && configKey!="DefaultConnSQL") 
						{
							WriteXMLConfig(Writer,configKey,@"Provider=SQLOLEDB.1;Persist Security Info=False;UID=sa;PWD=;Initial Catalog=WASTE;Data Source=(local)");
							WriteXMLConfig(Writer,configKey,"Initial Catalog=WASTE;Data Source=(local);Integrated Security=SSPI");
						}
				Writer.WriteEndElement();
				
				Writer.WriteStartElement("ConfigMailerBlock");
						WriteXMLConfig(Writer,"SmtpServer","127.0.0.1");
						WriteXMLConfig(Writer,"MailAccount","FENLANIX");
						WriteXMLConfig(Writer,"MailTo","MailTo@mail.example");
						WriteXMLConfig(Writer,"MailFrom","MailFrom@mail.example");
						WriteXMLConfig(Writer,"MailSubject","Subject");
				Writer.WriteEndElement();

				Writer.WriteStartElement("ConfigVariableBlock");
						WriteXMLConfig(Writer,"Area","0,全國|A,台北市|B,台中市|C,基隆市|D,台南市|E,高雄市|F,台北縣|G,宜蘭縣|H,桃園縣|I,嘉義市|J,新竹縣|K,苗栗縣|L,台中縣|M,南投縣|N,彰化縣|O,新竹市|P,雲林縣|Q,嘉義縣|R,台南縣|S,高雄縣|T,屏東縣|U,花蓮縣|V,台東縣|W,金門縣|X,澎湖縣|Z,連江縣");
						WriteXMLConfig(Writer,"DownLoadPath",@"\TEMP\");
						WriteXMLConfig(Writer,"XMLFilePath",@"\tmpXMLFile\");
						
						Writer.WriteComment("If Use GenerateExcel Method, Pls add tag <add key=\"ChinaFieldName\" value=\"Cle_No清除機構代碼|Cle_Name清除機構名稱...\"");
				Writer.WriteEndElement();
				Writer.WriteEndElement();
				Writer.WriteEndElement();
				Writer.Flush();
				Writer.Close();
				// The caller still gets its own default on this call; the template's values apply
				// from the next read on.
				configValue=defaultValue;
			} 
			finally
			{
				if (Reader!=null) Reader.Close();
				if (Writer!=null) Writer.Close();
			} 
			return configValue; 
		}
	  
		/// <summary>
		/// Writes one add element with key and value attributes, the shape the reader above looks
		/// for.
		/// </summary>
		private static void WriteXMLConfig(System.Xml.XmlTextWriter Writer,string SetKey,string KeyValue)
		{
			Writer.WriteStartElement("add");
			Writer.WriteAttributeString("key",SetKey);
			Writer.WriteAttributeString("value",KeyValue);
			Writer.WriteEndElement();
		}
	 
		#endregion
	}
}
