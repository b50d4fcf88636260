/*
 * Reads all rows of the bCellInfo table from an Access database beside the page, shows them in
 * DataGrid1, and emits a client script that fills aryCell with one CellInfo entry per row.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace ShowData
{
	public class WebForm1 : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.DataGrid DataGrid1;

		private void Page_Load(object sender, System.EventArgs e)
		{
			string strConn,strSql;
			OleDbConnection conn=null;
			OleDbDataAdapter da=null;
			DataSet ds=new DataSet();
			DataTable dt=null;

			// Server.MapPath resolves db.mdb relative to this page's folder.
			strConn="provider=Microsoft.Jet.OLEDB.4.0;data source=" + Server.MapPath("db.mdb");
			conn =new OleDbConnection(strConn);
			strSql="select * from bCellInfo";
			da=new OleDbDataAdapter(strSql,conn);
			// Fill opens the closed connection itself and closes it again afterwards, placing the
			// result in ds.Tables[0].
			da.Fill(ds);

			dt=ds.Tables[0];

			DataGrid1.DataSource = dt.DefaultView;
			DataGrid1.DataBind();   


			string col,row,sheet,val;
			string myscript="<script language=JavaScript>	\n";
			for ( int i=0;i<dt.Rows.Count;i++)
			{
				// Trimmed values are escaped so quotes or backslashes in the data stay inside the
				// single-quoted JavaScript literals built below.
				col=HttpUtility.JavaScriptStringEncode(dt.Rows[i]["col"].ToString().Trim());
				row=HttpUtility.JavaScriptStringEncode(dt.Rows[i]["row"].ToString().Trim());
				sheet=HttpUtility.JavaScriptStringEncode(dt.Rows[i]["sheet"].ToString().Trim());
				val=HttpUtility.JavaScriptStringEncode(dt.Rows[i]["value"].ToString().Trim());

				// The array index follows row order, so the third row becomes aryCell[2].
				myscript=myscript+" aryCell["+i+"]=new CellInfo('"+col+"','"+row+"','"+sheet+"','"+val+"');	\n";
			}

			myscript=myscript+" </script> \n";
			// The key check keeps the block from being registered twice on this page.
			if ( !IsClientScriptBlockRegistered("Startup"))
				RegisterClientScriptBlock("Startup",myscript);
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

	}
}
