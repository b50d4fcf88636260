/*
 * Compares the ShowData page with its database, read directly through SQLite. Every row of
 * bCellInfo must appear in table order both as a four-cell grid row and as an aryCell assignment
 * with JavaScript-escaped values, and no entry may follow the last row.
 */
using System.Data;
using System.Web;
using Mono.Data.Sqlite;
using Xunit;

namespace Tests
{
	[Collection("host")]
	public class ShowDataHostTests
	{
		[Fact]
		public void PageListsEveryRowInGridAndScript()
		{
			string page=Host.Text(Host.Request("/002_ShowData/WebForm1.aspx"));
			DataTable dt=new DataTable();
			using(SqliteConnection conn=new SqliteConnection("Data Source="+Host.Root+"/002_ShowData/db.mdb"))
				new SqliteDataAdapter("select * from bCellInfo",conn).Fill(dt);
			Assert.NotEqual(0,dt.Rows.Count);
			int grid=0,script=0;
			for(int i=0;i<dt.Rows.Count;i++)
			{
				object[] v=dt.Rows[i].ItemArray;
				// Each search starts at the previous match, so rows must appear in table order.
				grid=page.IndexOf("<td>"+v[0]+"</td><td>"+v[1]+"</td><td>"+v[2]+"</td><td>"+v[3]+"</td>",grid);
				Assert.True(grid>0,"grid row "+i);
				string js=string.Join("','",System.Array.ConvertAll(v,o=>HttpUtility.JavaScriptStringEncode(o.ToString())));
				script=page.IndexOf("aryCell["+i+"]=new CellInfo('"+js+"');",script);
				Assert.True(script>0,"script row "+i);
			}
			Assert.DoesNotContain("aryCell["+dt.Rows.Count+"]",page);
		}
	}
}
