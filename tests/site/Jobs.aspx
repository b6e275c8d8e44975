<%@ Page Language="C#" Inherits="FENLANIX.Class.DefaultPage" %>
<%@ Import Namespace="System.Data" %>
<%@ Import Namespace="System.Data.SqlClient" %>
<script runat="server">
	// 測試頁: 依 job 執行 DefaultPage, XmlExpress 與 SQLExpress 的工作, 以純文字一行一項回報
	DataTable Sample()
	{
		DataTable ObjDataTable = new DataSet().Tables.Add("Sample");
		ObjDataTable.Columns.Add("Cle_No");
		ObjDataTable.Columns.Add("Cle_Date", typeof(DateTime));
		ObjDataTable.Rows.Add("A001", new DateTime(2026, 12, 10, 8, 5, 9));
		ObjDataTable.Rows.Add("A002", new DateTime(2026, 1, 2, 23, 0, 0));
		return ObjDataTable;
	}
	void WriteRows(DataView ObjView)
	{
		foreach (DataRowView Row in ObjView)
			Response.Write(string.Join("|", Array.ConvertAll(Row.Row.ItemArray, v => v is DateTime ? ((DateTime)v).ToString("yyyy/MM/dd HH:mm:ss") : v is DBNull ? "NULL" : v.ToString())) + "\n");
	}
	void Page_Load(object sender, EventArgs e)
	{
		Response.ContentType = "text/plain";
		FENLANIX.Class.SQLExpress ObjSQL = null;
		switch (Request["job"])
		{
			case "config":
				Response.Write(GetFENLANIXConfig("ChinaFieldName", string.Empty) + "\n" + GetFENLANIXConfig("NoSuchKey", "預設值") + "\n" + GetAppSetting("SiteTitle", string.Empty) + "\n" + GetAppSetting("NoSuchSetting", "預設值"));
				break;
			case "excel":
				if (Request["readrow"] != null) GenerateExcelReadRow += delegate(object Value) { return Value is string ? "*" + Value + "*" : Value.ToString(); };
				DataTable ObjExcelTable = Sample();
				ObjExcelTable.Columns.Add("Date");
				GenerateExcel(ObjExcelTable);
				Response.Write(GetDownLoadFileName);
				break;
			case "xmlwrite":
				WebWriteXmlFile(Sample());
				break;
			case "xmlread":
				WriteRows(WebReadXmlFile().DefaultView);
				Response.Write(WebReadXmlFile("NoSuchFile") == null ? "null\n" : "table\n");
				try { FENLANIX.Class.XmlExpress.ReadPhyXml(FENLANIX.Class.ini.Globals.ApplicationPhyPath, "NoSuchFile"); }
				catch (FENLANIX.Class.FENLANIXException Ex) { Response.Write("FENLANIXException " + Ex.Message); }
				break;
			case "message":
				WebShowMessage("It's <b>\"OK\"</b>");
				break;
			case "area":
				DropDownList ObjList = new DropDownList();
				BindArea(ObjList, Request["get"], Request["sel"]);
				foreach (ListItem Item in ObjList.Items) Response.Write(Item.Value + (Item.Selected ? " selected" : "") + "\n");
				Response.Write("error:" + GetDefaultPageError);
				break;
			case "sqlexec":
				ObjSQL = new FENLANIX.Class.SQLExpress();
				int Raised = 0;
				ObjSQL.GetDataViewReadDataSet += delegate(DataSet ObjDataSet) { Raised++; };
				Response.Write(ObjSQL.ExecSqlCmd("CREATE TABLE Cle (Cle_No TEXT, Cle_Qty INTEGER, Cle_Memo TEXT); INSERT INTO Cle VALUES ('A001', 3, NULL), ('A002', 5, '甲')") + "\n");
				WriteRows(ObjSQL.GetDataView("SELECT * FROM Cle ORDER BY Cle_No", "Cle"));
				ObjSQL.ExecSqlCmd("INSERT INTO Cle VALUES ('A003', 7, NULL)");
				Response.Write("cached:" + ObjSQL.GetDataView("SELECT * FROM Cle", "Cle").Count + " raised:" + Raised);
				break;
			case "sqlerror":
				ObjSQL = new FENLANIX.Class.SQLExpress();
				ObjSQL.ExecSqlCmd("CREATE TABLE Bad (Id INTEGER)");
				Response.Write(ObjSQL.ExecSqlCmd("INSERT INTO Bad VALUES (1); INSERT INTO NoSuchTable VALUES (1)") + "\n" + ObjSQL.GetErrorMessage + "\n" + (ObjSQL.SQLException != null) + "\n");
				Response.Write("rows:" + ObjSQL.GetDataView("SELECT COUNT(*) FROM Bad", "Bad")[0][0] + "\n");
				try { ObjSQL.GetDataView("", "Empty"); }
				catch (FENLANIX.Class.FENLANIXException Ex) { Response.Write("FENLANIXException " + Ex.Message); }
				break;
			case "sqlreader":
				ObjSQL = new FENLANIX.Class.SQLExpress("ClosedConnSQL");
				ObjSQL.OpenSQLDB();
				SqlConnection ObjConn = ObjSQL.OpenSQLDB("DefaultConnSQL");
				ObjConn.Open();
				string[,] Rows = (string[,])ObjSQL.DataReaderToArray(new SqlCommand("SELECT 'A|001', 3, NULL UNION ALL SELECT 'A002', NULL, 'x'", ObjConn).ExecuteReader());
				ObjConn.Close();
				for (int i = 0; i < Rows.GetLength(0); i++) Response.Write(Rows[i, 0] + "|" + Rows[i, 1] + "|" + Rows[i, 2] + "\n");
				break;
		}
	}
</script>