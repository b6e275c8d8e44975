/*
 * Wraps one OleDb connection whose string is read from the FENLANIX config file by key,
 * DefaultConnDB when none is given, through ini.Globals.SafeConfigString. ExecSqlCmd runs
 * statements that return no rows, and GetDataView fills a named table of a shared DataSet. Both
 * create the connection lazily through OpenDB, open it for that one call and close it afterwards.
 * Failures are caught, the message is kept in ErrorMsg and the call returns false or null instead
 * of throwing. The DataSet, adapter, connection and command stay in fields across calls until
 * Dispose releases them.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Collections;


namespace FENLANIX.Class {
	/// <summary>
	/// DBExpress 的摘要描述。
	/// Sample : 
	///	using FENLANIX.Class;
	///	DBExpress ObjDB = new DBExpress("DefaultConn");
	///	ObjDB.ExecSqlCmd("");
	///  
	/// </summary>
	public class DBExpress
	{   
		//----- Variable section start ----- 
		private string _KeySetting,ConnectionString,ExecSqlCmdErrMsg,ConnOpenErrMsg,ErrorMsg;

		#region ADO的基本類別

		/// <summary>
		/// Shared across GetDataView calls: each fill lands in a table of this DataSet named by the
		/// caller, and GetCacheDataView later reads that table back without querying.
		/// </summary>
		private System.Data.DataSet ds=null;
		private System.Data.OleDb.OleDbDataAdapter ObjAdp=null;
		/// <summary>
		/// Created by OpenDB and reused by ExecSqlCmd and GetDataView, which open and close it
		/// around each operation; Dispose releases it.
		/// </summary>
		private System.Data.OleDb.OleDbConnection ObjConn=null;
		private System.Data.OleDb.OleDbCommand ObjCmd=null;

		#endregion
		//----- Variable section end ----- 

		/// <summary>
		/// 給予事先設定的連線位置(建構子)
		/// </summary>
		//	<param name="KeySetting">於Config檔裡的Key</param>
		public DBExpress(string KeySetting)
		{
			_KeySetting = KeySetting;
			// An empty result here, as when the key is missing from the config, makes OpenDB
			// repeat the lookup later.
			ConnectionString=ini.Globals.SafeConfigString(_KeySetting,string.Empty); 
		}

		/// <summary>
		/// 設定預設連線位置(建構子)
		/// </summary>
		public DBExpress()
		{
			_KeySetting="DefaultConnDB";
			ConnectionString=ini.Globals.SafeConfigString(_KeySetting,string.Empty); 
		}
	
		/// <summary>
		/// 設定取得Config裡的資料
		/// </summary>
		public string KeySetting
		{
			// Changing this alone does not reload ConnectionString; the new key takes effect
			// through OpenDB(string), or through OpenDB only while the string is still empty.
			get
			{
				return _KeySetting;
			}
			set
			{
				_KeySetting=value;
			}
		}
				 	

		/// <summary>
		/// 取得目前設定連線的字串
		/// </summary>
		public string GetConnString
		{
			get
			{ 
				return ConnectionString;
			} 
		}

		/// <summary>
		/// 執行SQL指令時,假如發生錯誤所出現的錯誤訊息
		/// </summary>
		public string GetExecSqlCmdErrMsg { 
			get{ 
				// GetExecSqlCmdErrMsg, GetConnOpenErrMsg and GetErrorMsg all return this one
				// field, which holds the message of the last failure in ExecSqlCmd or GetDataView
				// and is not cleared by a later success.
				return ErrorMsg; 
			} 
		}

		/// <summary>
		/// 開啟資料庫連線時,假如發生錯誤所出現的錯誤訊息
		/// </summary>
		public string GetConnOpenErrMsg { 
			get{ 
				return ErrorMsg; 
			} 
		} 

		/// <summary>
		/// 執行SQL指令時和資料庫連線相關時,假如發生錯誤所出現的錯誤訊息
		/// </summary>
		public string GetErrorMsg { 
			get{ 
				return ErrorMsg; 
			} 
		}

		/// <summary>   
		/// 設定預設連線位置
		/// </summary>
		private void SetConnString()
		{   
			ConnectionString=ini.Globals.SafeConfigString(_KeySetting,string.Empty); 
		} 

		/// <summary>
		/// 開啟資料庫連線
		/// </summary> 
		/// <returns>回傳System.Data.OleDb.OleDbConnection</returns> 
		public System.Data.OleDb.OleDbConnection OpenDB()
		{ 
			// The connection object is only built here, not opened; callers open and close it per
			// operation.
			if (ConnectionString.Length==0)	SetConnString();
			ObjConn = new OleDbConnection(ConnectionString); 
			return ObjConn;
		}

		/// <summary>
		/// 重設連線位置
		/// </summary>
		/// <param name="KeySetting">於Config檔裡的Key</param>
		public System.Data.OleDb.OleDbConnection OpenDB(string KeySetting)
		{   
			// Replaces the key, rereads the connection string and builds a new connection object
			// in ObjConn.
			_KeySetting = KeySetting;
			SetConnString();
			ObjConn = new OleDbConnection(ConnectionString); 
			return ObjConn; 
		}
		/// <summary>
		/// 執行SQL指令(Insert or Update or Delete)
		/// </summary>
		/// <param name="SqlCmd">要執行的Sql指令</param>
		public bool ExecSqlCmd(string SqlCmd)
		{
			// An existing ObjConn, including one made by OpenDB(string), is reused as it is.
			if(ObjConn == null) OpenDB();
			try 
			{
				ObjCmd = new OleDbCommand(SqlCmd,ObjConn); 
				// The command's connection is ObjConn; the finally block closes it whether the
				// statement succeeded or threw.
				ObjCmd.Connection.Open(); 
				ObjCmd.ExecuteNonQuery(); 
				return true;
			} 
			catch (System.Exception ex) 
			{
				// Any failure, such as a SQL error or a bad connection string, becomes false with
				// the message kept in ErrorMsg.
				ErrorMsg = ex.Message;
				return false;
			}
			finally
			{   
				ObjCmd.Connection.Close(); 
				ObjCmd.Dispose();
			}
		}

		/// <summary>
		/// 搜尋資料回傳成 System.Data.DataView 型態
		/// </summary>
		/// <param name="SqlCmd">要執行的Sql指令</param>
		/// <param name="TableName">DataView名稱(將傳回此名稱的DataView)</param>
		/// <returns></returns>
		public System.Data.DataView GetDataView(string SqlCmd,string TableName)
		{    
			bool IsFill=false; 
			if(ObjConn == null) OpenDB();
			if (ds==null) ds = new System.Data.DataSet(); 
			// The adapter is made once; later calls only swap its command text and reattach
			// ObjConn.
			if (ObjAdp==null) ObjAdp = new OleDbDataAdapter(SqlCmd,ObjConn);
			else ObjAdp.SelectCommand.CommandText=SqlCmd; 
			ObjAdp.SelectCommand.Connection=ObjConn;
			try 
			{   
				ObjConn.Open();
				// Clearing first makes a repeated call with the same TableName replace the earlier
				// rows instead of appending to them.
				if (ds.Tables[TableName]!=null) ds.Tables[TableName].Clear();
				ObjAdp.Fill(ds,TableName);
				ObjConn.Close(); 
				IsFill=true;
			} 
			catch (System.Exception ex) 
			{
				ErrorMsg = ex.Message;
				// The table may still hold rows from an earlier call, but null is returned so the
				// caller sees the failure.
				ObjConn.Close();
			}
			if (IsFill == true)
				return ds.Tables[TableName].DefaultView;
			else
				return null;
		} 
		
		/// <summary>
		/// 由 GetDataView 執行後的快取控制
		/// </summary>
		/// <param name="TableName">已執行 GetDataView 方法的TableName</param>
		public System.Data.DataView GetCacheDataView(string TableName)
		{    
			// Returns the view from the last successful GetDataView for this TableName, or null if
			// there is none, without touching the database.
			if (ds != null && ds.Tables[TableName] !=null) 
				return ds.Tables[TableName].DefaultView; 
			else
				return null; 
		}
		
		/// <summary>
		/// 將 System.Data.OleDb.OleDbDataReader 型態轉成Array
		/// </summary>
		///	<param name="DataReader">OleDbDataReader</param> 
		public System.Array DataReaderToArray(System.Data.OleDb.OleDbDataReader DataReader)
		{
			// Rows are gathered as string arrays first because the row count is unknown until the
			// reader is exhausted.
			System.Collections.ArrayList arrData = new System.Collections.ArrayList();
			int m,n;
			string[] celData;
			while (DataReader.Read()) //循環讀取數據到數組列表中
			{
				celData = new string[DataReader.FieldCount];
				//將一行數據逐欄放入字串陣列
				for (n = 0; n < DataReader.FieldCount; n++)
				{                  
					// Database nulls become empty strings; other values become their ToString
					// text.
					if (DataReader.IsDBNull(n))
						celData[n] = "";
					else
						celData[n] = DataReader.GetValue(n).ToString();
				}
				arrData.Add(celData);
			}
			// For example, 3 rows of 4 fields give a 3 by 4 array, and an empty reader gives 0
			// rows of FieldCount columns. The reader is only read here, not closed.
			string[,] Return_Str = new string[arrData.Count, DataReader.FieldCount];
			for (m = 0; m <arrData.Count; m++)
			{ 
				celData = (string[])arrData[m]; 
				for (n = 0; n <celData.Length; n++)
				{
					Return_Str[m, n] =celData[n];
				}
			}
			
			celData=null; 
			arrData = null;
			return Return_Str;
		}
		
		/// <summary>
		/// 解構子(可能不會執行,請手動執行 Dispose 方法 )
		/// </summary>
		~DBExpress(){ }
		
		/// <summary>
		/// 釋放資源
		/// </summary>
		public void Dispose() {  
			// Each member is released and set to null, so a later ExecSqlCmd or GetDataView builds
			// fresh objects through OpenDB.
			if(ds != null){ ds.Dispose(); ds=null; }
			if(ObjAdp != null){ ObjAdp.Dispose(); ObjAdp=null; }
			if(ObjConn != null){ ObjConn.Close(); ObjConn.Dispose(); ObjConn=null; }
			if(ObjCmd != null){ ObjCmd.Dispose(); ObjCmd=null; }
			 // 由系統回收
			System.GC.SuppressFinalize(this);
		}	

	}

}
