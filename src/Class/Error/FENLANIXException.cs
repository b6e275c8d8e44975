using System;

namespace FENLANIX.Class {
	/// <summary>
	/// FENLANIXException 的摘要描述。
	/// 
	/// 說明:	錯誤擴充模組
	/// </summary>
	public class FENLANIXException : Exception
	{ 
		/// <summary>
		/// Thrown by ValidSqlData when a value does not parse as its declared type. The message is
		/// passed through unchanged.
		/// </summary>
		public FENLANIXException(string error) : base(error)
		{
		} 
	}
}
