using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace Ixletra
{
	public class SqlHelper
	{
		/// <summary>
		/// The connection string is read on construction, and a missing "Ixletra" entry throws
		/// there.
		/// </summary>
		private SqlConnection sqlConnection = new SqlConnection(ConfigurationManager.ConnectionStrings["Ixletra"].ConnectionString);

		public void OpenConnection()
		{
			sqlConnection.Open();
		}
		public void CloseConnection()
		{
			sqlConnection.Close();
		}
		public DataTable ExecuteDataTable(string sCommand, CommandType commandType)
		{
			DataTable dataTable = new DataTable();
			using (SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(CreateCommand(sCommand, commandType)))
			{
				sqlDataAdapter.Fill(dataTable);
			}
			return dataTable;
		}
		/// <summary>
		/// An empty result and a DBNull value both come back as an empty string.
		/// </summary>
		public string ExecuteToString(string sCommand, CommandType commandType)
		{
			object oRet = CreateCommand(sCommand, commandType).ExecuteScalar();
			return (oRet == null) ? string.Empty : oRet.ToString();
		}
		/// <summary>
		/// Unlike ExecuteDataTable, which lets the adapter open the connection, this method and
		/// ExecuteToString need OpenConnection called first.
		/// </summary>
		public int ExecuteNonQuery(string sCommand, CommandType commandType)
		{
			return CreateCommand(sCommand, commandType).ExecuteNonQuery();
		}
		private SqlCommand CreateCommand(string sCommand, CommandType commandType)
		{
			return new SqlCommand(sCommand, sqlConnection) { CommandType = commandType };
		}
	}
}
