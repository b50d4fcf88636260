// Stand-in for the Jet OLE DB provider (a Windows component, not available here): the page's
// OleDbConnection and OleDbDataAdapter, handing on to Mono.Data.Sqlite. The file that the
// connection string's "data source" names is opened as a SQLite database.
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	public class OleDbConnection
	{
		internal SqliteConnection conn;

		public OleDbConnection(string connectionString)
		{
			DbConnectionStringBuilder csb=new DbConnectionStringBuilder();
			csb.ConnectionString=connectionString;
			conn=new SqliteConnection("Data Source="+csb["data source"]);
		}
	}

	public class OleDbDataAdapter
	{
		private SqliteDataAdapter da;

		public OleDbDataAdapter(string selectCommandText,OleDbConnection selectConnection)
		{
			da=new SqliteDataAdapter(selectCommandText,selectConnection.conn);
		}

		public int Fill(DataSet dataSet)
		{
			return da.Fill(dataSet);
		}
	}
}
