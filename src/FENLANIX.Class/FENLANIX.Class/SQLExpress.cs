/*
 * Wraps one lazily created SqlConnection whose connection string is looked up in configuration by
 * a key, defaulting to "DefaultConnSQL". ExecSqlCmd runs a non-query inside its own ReadCommitted
 * transaction. GetDataView fills a shared DataSet table by name and serves later calls for that
 * name from the cache without querying. The connection, command, adapter and DataSet are reused
 * across calls, each operation closes the connection afterwards, and Dispose releases all of them.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;

namespace FENLANIX.Class
{
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class SQLExpress
	{  
		private string _KeySetting ;
		private string ConnectionString ;
		private string ExecSqlCmdErrMsg ;
		private string ConnOpenErrMsg ;
		private string ErrorMsg ;

		public SqlException SQLException ;
		
		public delegate void GetDataViewHandler (System.Data.DataSet ObjDataSet) ;
		public event GetDataViewHandler GetDataViewReadDataSet ;
		#region 宣告
		/// <summary>
		/// These objects are shared across calls. ds caches every table filled by GetDataView, and
		/// the connection, adapter and command are created once and then reused with new command
		/// text.
		/// </summary>
		DataSet ds = null; 
		SqlDataAdapter ObjAdp = null;
		SqlConnection ObjConn = null ;
		SqlCommand ObjCmd = null ;
		#endregion
		
		#region "Construct Function"
		public SQLExpress(string KeySetting)
		{
			_KeySetting = KeySetting;
			// A key with no configured value yields an empty string. OpenSQLDB then tries to
			// reload it on each call.
			ConnectionString = ini.Globals.SafeConfigString(_KeySetting,String.Empty);
		}
		public SQLExpress()
		{
			_KeySetting = "DefaultConnSQL";
			ConnectionString = ini.Globals.SafeConfigString(_KeySetting,String.Empty);
		}
		#endregion

		#region "Properties Function"
		public string KeySetting 
		{
			get { return _KeySetting ; }
			set { _KeySetting = value ; }
		}
		public string GetConnString 
		{
			get { return ConnectionString ; }
		}
		public string GetExecSqlCmdErrMsg 
		{
			get { return ErrorMsg  ; }
		}
		public string GetConnOpenErrMsg 
		{
			get { return ErrorMsg ; }
		}
		public string GetErrorMessage 
		{
			get { return ErrorMsg ; }
		}
		#endregion

		private void SetConnString()
		{
			ConnectionString = ini.Globals.SafeConfigString(_KeySetting,String.Empty);
		}

		/// <summary>
		/// This does not open the connection. It reloads an empty connection string, creates the
		/// SqlConnection the first time, and returns that same object afterwards.
		/// </summary>
		public SqlConnection OpenSQLDB()
		{
			if(ConnectionString.Length == 0) SetConnString();
			if(ObjConn == null) ObjConn = new SqlConnection(ConnectionString);
			return ObjConn ;
		}
		/// <summary>
		/// Switching keys clears the stored string so it is reloaded for the new key. An existing
		/// connection takes the new string only while it is Closed; an open one keeps its old
		/// string.
		/// </summary>
		public SqlConnection OpenSQLDB(string KeySetting)
		{
			if(KeySetting != _KeySetting) ConnectionString = String.Empty;
			_KeySetting = KeySetting;
			if(ConnectionString.Length == 0) SetConnString();
			if(ObjConn == null) ObjConn = new SqlConnection(ConnectionString);
			else if(ObjConn.State == ConnectionState.Closed) ObjConn.ConnectionString = ConnectionString;
			return ObjConn ;
		}
		public bool ExecSqlCmd(string SqlCmd)
		{
			if(ObjConn == null)	OpenSQLDB();
			// The command is bound to ObjConn only when first created. Later calls reuse it and
			// change only its text.
			if(ObjCmd == null) ObjCmd = new SqlCommand(SqlCmd,ObjConn) ; 
			else ObjCmd.CommandText = SqlCmd ;
			if(ObjCmd.Connection.State != ConnectionState.Open) ObjCmd.Connection.Open();
			bool result  ;
			// Every statement runs in its own transaction. On success it commits; on a
			// SqlException it rolls back and records both the message and the exception. The
			// finally block closes the connection even when a non-SQL exception escapes.
			SqlTransaction trans = ObjCmd.Connection.BeginTransaction(IsolationLevel.ReadCommitted);
			ObjCmd.Transaction = trans ;
			try
			{
				ObjCmd.ExecuteNonQuery();
				trans.Commit();
				result = true ;
			}
			catch (SqlException ex)
			{
				trans.Rollback();
				ErrorMsg = ex.Message		;
				SQLException = ex ;
				result	= false  ;
			} 
			finally
			{
				ObjCmd.Connection.Close();
				trans.Dispose() ;
			}
			return result ;
		}
		public DataView GetDataView(string SqlCmd , string TableName)
		{
			// A table already in ds under this name is returned as it is, and SqlCmd is ignored.
			// To query again, use a different TableName or call Dispose first.
			if(GetCacheDataView(TableName) == null)
			{
				if(SqlCmd == null || SqlCmd == "") throw(new FENLANIXException("請檢查SQL Command是否正確!!!")) ;
				if(ObjConn == null)	OpenSQLDB();
				if (ObjConn.State != ConnectionState.Open)
				{
					try
					{
						ObjConn.Open();
					}
					catch  
					{
						// Any failure to open is replaced by a fixed configuration message, and
						// the original exception is not kept.
						throw(new FENLANIXException("請檢查 FENLANIX.Class.Config 的資料庫連結是否正確!!!")) ;
					}
				}

				if(ds == null) ds = new DataSet();
				if(ObjAdp==null) ObjAdp = new SqlDataAdapter(SqlCmd , ObjConn);
				else ObjAdp.SelectCommand.CommandText = SqlCmd ;
				// The 120 second timeout is applied on every fill, including fills through a
				// reused adapter.
				ObjAdp.SelectCommand.CommandTimeout =120 ;
				try
				{
					ObjAdp.Fill(ds, TableName);
				}
				catch (Exception e)
				{
					throw(new FENLANIXException("請檢查 SQL Command 是否正確!!!，錯誤資訊:" + e.Message)) ;
				}
				finally
				{
					ObjConn.Close(); 
				}
			}
			// The event fires with the whole DataSet on both the cached path and the freshly
			// filled path.
			if(GetDataViewReadDataSet != null) GetDataViewReadDataSet(ds) ;
			return ds.Tables[TableName].DefaultView;
		}
		public DataView GetCacheDataView(string TableName)
		{
			if(ds != null)
				if(ds.Tables[TableName] != null) 
					return ds.Tables[TableName].DefaultView;
			return null;
		}
		public DataView GetCacheDataView(int index)
		{
			if(ds != null)
				if(ds.Tables[index].DefaultView != null) 
					return ds.Tables[index].DefaultView;
			return null;
		}
		public DataSet GetCacheDataViewToDataSet()
		{
			if(ds != null) return ds ;
			return null;
		}

		/// <summary>
		/// Reads all remaining rows, storing DBNull as "" and other values through ToString, then
		/// copies them into a rows-by-columns array. A reader with 3 rows and 2 columns gives
		/// string[3,2]; an empty reader gives string[0,FieldCount]. The reader is left open.
		/// </summary>
		public Array DataReaderToArray(SqlDataReader DataReader)
		{
			System.Collections.ArrayList ObjArrayL = new System.Collections.ArrayList();
			string[] vC;
			while(DataReader.Read())
			{
				vC = new string[DataReader.FieldCount] ;
				for(int i=0; i < DataReader.FieldCount ;i++)
				{
					if(!DataReader.IsDBNull(i)) 
						vC[i] = DataReader.GetValue(i).ToString();	
					else 
						vC[i] = "";
				}
				ObjArrayL.Add(vC);
			}
			string[,] vA = new string[ObjArrayL.Count,DataReader.FieldCount] ;
			for(int y=0 ; y < ObjArrayL.Count ; y++)
			{
				vC = (string[])ObjArrayL[y] ; 
				for (int x=0 ; x < vC.Length ; x++)
					vA[y,x] = vC[x] ;
			}
			vC = null;
			ObjArrayL = null ;
			return vA;
		}
		~SQLExpress() 
		{
		}

		/// <summary>
		/// Releases the cached tables, adapter, connection and command and sets them to null. Later
		/// calls recreate each of them lazily.
		/// </summary>
		public void Dispose()  
		{
			if(ds != null) 
			{
				ds.Dispose();
				ds = null;
			}
			if(ObjAdp != null) 
			{
				ObjAdp.Dispose();
				ObjAdp = null ;
			}
			if(ObjConn != null) 
			{
				ObjConn.Close();
				ObjConn.Dispose();
				ObjConn = null ;
			}
			if(ObjCmd != null) 
			{
				ObjCmd.Dispose();
				ObjCmd = null ;
			}
			GC.SuppressFinalize(this);
		}
	}
	
	
}
