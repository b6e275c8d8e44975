/*
 * Saves a DataTable's DataSet, schema included, to an XML file in a given folder, and reads such a
 * file back as a DataTable. WritePhyXml can generate a timestamp file name and returns it as the
 * key for ReadPhyXml. Both methods append ".xml" themselves, and failures are rethrown as
 * FENLANIXException.
 */
using System;
using System.Data;
using FENLANIX.Class.ini ;

namespace FENLANIX.Class
{
	public class XmlExpress
	{
		public XmlExpress()
		{
		}
		public static string WritePhyXml(string XmlPhyPath , System.Data.DataTable ObjDataTable)
		{
			// Year through six fractional-second digits gives a 20-digit file name.
			string SetFileName = DateTime.Now.ToString("yyyyMMddHHmmssffffff") ;
			CreateXmlFile(XmlPhyPath, ObjDataTable , SetFileName );
			return SetFileName ;
		}
		public static void WritePhyXml(string XmlPhyPath , System.Data.DataTable ObjDataTable , string SetFileName )
		{
			CreateXmlFile(XmlPhyPath, ObjDataTable , SetFileName );
		}
		public static void CreateXmlFile(string XmlPhyPath , System.Data.DataTable ObjDataTable , string SetFileName )
		{
			SetFileName = SetFileName + ".xml" ;
			// The path is the value ChkPhyPathExists returns for the folder, followed by the name
			// plus ".xml".
			System.Xml.XmlTextWriter ObjXmlWriter=new System.Xml.XmlTextWriter(Globals.ChkPhyPathExists(XmlPhyPath) + SetFileName , null);
			try 
			{
				// The whole DataSet that owns the table is written with its schema, so any other
				// tables in that DataSet end up in the file too.
				ObjDataTable.DataSet.WriteXml(ObjXmlWriter , XmlWriteMode.WriteSchema);
			}
			catch (Exception ex)
			{
				throw new FENLANIXException("寫入到 "+ Globals.SafeConfigString("DownLoadPath",string.Empty) + " 資料夾發生錯誤，請檢查是否有寫入之權限!!!<BR>原因：" + ex.Message) ;
			}
			ObjXmlWriter.Close() ;
		}
		public static System.Data.DataTable ReadPhyXml(string XmlPhyPath, string SetFileName)
		{
			SetFileName = SetFileName + ".xml" ;
			System.Data.DataSet ObjDataSet = new DataSet() ;
			Globals.ChkPhyPathExists(XmlPhyPath);
			try 
			{
				System.Xml.XmlReaderSettings ObjSettings = new System.Xml.XmlReaderSettings();
				ObjSettings.DtdProcessing = System.Xml.DtdProcessing.Prohibit;
				ObjSettings.XmlResolver = null;
				// The path here is XmlPhyPath joined directly with the name. DTDs are prohibited
				// and no resolver is used.
				using (System.Xml.XmlReader ObjSafeReader = System.Xml.XmlReader.Create(XmlPhyPath + SetFileName, ObjSettings))
				{
					ObjDataSet.ReadXml(ObjSafeReader , XmlReadMode.ReadSchema);
				}
			}
			catch 
			{
				throw new FENLANIXException( "開啟 "+ Globals.SafeConfigString("DownLoadPath",string.Empty) + SetFileName +" 檔案發生錯誤，檔案可能不存在!!!") ;
			}
			// Only the first table is returned, even if the file holds several.
			return ObjDataSet.Tables[0] ;
		}
	}
}
