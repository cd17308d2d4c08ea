using System;
using System.Data;
using System.IO;
using System.Text;

namespace Ixletra
{
	public class utt
	{
		/// <summary>
		/// All errors are swallowed, so logging never throws to the caller.
		/// </summary>
		public static void TrcLog(string sAction, string sMessage)
		{
			try
			{
				using (StreamWriter sw = File.AppendText("C:\\1XSERVIS\\IXLETRA.TRC"))
				{
					sw.WriteLine("{0} {1} {2}", DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"), sAction, sMessage);
				}
			}
			catch
			{
			}
		}
		/// <summary>
		/// Each UTF-8 byte becomes two uppercase hex digits, so "A" gives "41"; null is treated as
		/// empty.
		/// </summary>
		public static string StrToHex(string sValue)
		{
			StringBuilder sb = new StringBuilder();
			foreach (byte b in Encoding.UTF8.GetBytes(sValue ?? ""))
			{
				sb.Append(b.ToString("X2"));
			}
			return sb.ToString();
		}
		public static string HexToStr(string sHex)
		{
			// Length/2 truncates, so an odd trailing digit is ignored.
			byte[] buffer = new byte[sHex.Length / 2];
			for (int i = 0; i < buffer.Length; i++)
			{
				buffer[i] = Convert.ToByte(sHex.Substring(i * 2, 2), 16);
			}
			return Encoding.UTF8.GetString(buffer);
		}
		public static string EncodeTo(string sValue)
		{
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(sValue));
		}
		public static string DecodeFrom(string sValue)
		{
			return Encoding.UTF8.GetString(Convert.FromBase64String(sValue));
		}
		/// <summary>
		/// For "a=1, b" this gives columns "a" and "b", both of type string; a duplicate name
		/// throws.
		/// </summary>
		public static DataTable strToDataTable(string sColumns)
		{
			DataTable dataTable = new DataTable();
			foreach (string sColumn in sColumns.Split(','))
			{
				dataTable.Columns.Add(sColumn.Split('=')[0].Trim(), typeof(string));
			}
			return dataTable;
		}
	}
}
