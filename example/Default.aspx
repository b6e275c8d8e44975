<%@ Page Language="C#" Inherits="FENLANIX.Class.DefaultPage" %>
<script runat="server">
	void Page_Load(object sender, EventArgs e)
	{
		GetCal(txbDate);
		if (!IsPostBack) BindArea(ddlArea, "", "B");
	}
	void btnExcel_Click(object sender, EventArgs e)
	{
		System.Data.DataTable ObjDataTable = new System.Data.DataTable();
		ObjDataTable.Columns.Add("Cle_No");
		ObjDataTable.Columns.Add("Cle_Name");
		ObjDataTable.Columns.Add("Cle_Date", typeof(DateTime));
		ObjDataTable.Rows.Add("A001", "清除機構甲", DateTime.Now);
		ObjDataTable.Rows.Add("A002", "清除機構乙", DateTime.Now.AddDays(-1));
		GenerateExcel(ObjDataTable);
		lnkExcel.NavigateUrl = GetFENLANIXConfig("DownLoadPath", string.Empty) + GetDownLoadFileName;
		lnkExcel.Text = GetDownLoadFileName;
		WebShowMessage("已產生 " + GetDownLoadFileName + " (" + ddlArea.SelectedItem.Text + " " + txbDate.Text + ")");
	}
</script>
<html>
<head>
	<meta http-equiv="Content-Type" content="text/html; charset=utf-8">
	<title><%= GetAppSetting("SiteTitle", string.Empty) %></title>
	<% jsCalendar(); %>
</head>
<body>
	<form runat="server">
		日期 <asp:TextBox id="txbDate" runat="server" />
		地區 <asp:DropDownList id="ddlArea" runat="server" />
		<asp:Button id="btnExcel" runat="server" Text="匯出 Excel" OnClick="btnExcel_Click" />
		<asp:HyperLink id="lnkExcel" runat="server" />
	</form>
</body>
</html>
