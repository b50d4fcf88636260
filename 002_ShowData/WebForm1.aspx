<%@ Page Language="C#" Inherits="ShowData.WebForm1" AutoEventWireup="false" %>
<html>
<head>
<title>WebForm1</title>
<script language="JavaScript">
var aryCell=new Array();
function CellInfo(col,row,sheet,value)
{
	this.col=col;
	this.row=row;
	this.sheet=sheet;
	this.value=value;
}
</script>
</head>
<body>
<form id="Form1" method="post" runat="server">
<asp:Label id="Label1" runat="server"></asp:Label>
<asp:DataGrid id="DataGrid1" runat="server"></asp:DataGrid>
</form>
</body>
</html>
