/*
 * Writes a two-row DataTable with a string column and an int column through XmlExpress into a
 * fresh temporary folder, reads it back by the returned name, and checks that the int type, the
 * values and DBNull survive the round trip.
 */
using System;
using System.Data;
using System.IO;
using Xunit;

namespace FENLANIX.Class.Tests
{
	public class XmlExpressTests
	{
		[Fact]
		public void WritePhyXml_ThenReadPhyXml_GivesTheSameRows()
		{
			string folder = Path.Combine(Path.GetTempPath(), "fenlanix-xml-" + Guid.NewGuid().ToString("N")) + "/";
			DataTable ObjDataTable = new DataSet().Tables.Add("Cle");
			ObjDataTable.Columns.Add("Cle_No");
			ObjDataTable.Columns.Add("Cle_Qty", typeof(int));
			ObjDataTable.Rows.Add("A001", 3);
			ObjDataTable.Rows.Add("清除機構", DBNull.Value);

			DataTable read = XmlExpress.ReadPhyXml(folder, XmlExpress.WritePhyXml(folder, ObjDataTable));
			Directory.Delete(folder, true);
			Assert.Equal(typeof(int), read.Columns["Cle_Qty"].DataType);
			Assert.Equal(new object[] { "A001", 3 }, read.Rows[0].ItemArray);
			Assert.Equal(new object[] { "清除機構", DBNull.Value }, read.Rows[1].ItemArray);
		}
	}
}
