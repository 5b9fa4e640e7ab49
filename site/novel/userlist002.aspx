<%@ Page Language="C#" AutoEventWireup="true" Inherits="BralaRia.WebSite.novel.userlist002" %>
<%@ Register Assembly="AspNetPager" Namespace="Wuqi.Webdiyer" TagPrefix="webdiyer" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"/><title>分卷管理（全部网站）</title>
<script type="text/javascript">
// Posts the command with the ids of the ticked rows, comma separated.
function doCommand(type) {
  var ids = [], boxes = document.getElementsByName("chk");
  for (var i = 0; i < boxes.length; i++) if (boxes[i].checked) ids.push(boxes[i].value);
  if (ids.length == 0) { alert("请选择记录！"); return; }
  if (type == "del" && !confirm("确定删除？")) return;
  document.getElementById("CommandType").value = type;
  document.getElementById("hidHangBiaoShis").value = ids.join(",");
  document.getElementById("form1").submit();
}
</script></head>
<body>
<form id="form1" runat="server">
<input type="hidden" name="CommandType" id="CommandType" value="" />
<input type="hidden" name="hidHangBiaoShis" id="hidHangBiaoShis" value="" />
<div>网站ID <asp:TextBox ID="TextBox1" runat="server" Columns="6" /> 本书 <asp:TextBox ID="TextBox4" runat="server" Columns="6" /> 卷名 <asp:TextBox ID="TextBox5" runat="server" />
 <asp:Button ID="bt_DoSearch" runat="server" Text="搜索" OnClick="bt_DoSearch_Click" /></div>
<asp:DataGrid ID="DataGrid1" runat="server" AutoGenerateColumns="false" AllowSorting="true" OnSortCommand="DataGrid1_SortCommand">
<Columns>
<asp:TemplateColumn HeaderText="选"><ItemTemplate><input type="checkbox" name="chk" value="<%# Eval("VolumeId") %>" /></ItemTemplate></asp:TemplateColumn>
<asp:BoundColumn DataField="VolumeId" HeaderText="ID" SortExpression="VolumeId" />
<asp:BoundColumn DataField="SiteId" HeaderText="网站" SortExpression="SiteId" />
<asp:BoundColumn DataField="BookId" HeaderText="书本" SortExpression="BookId" />
<asp:TemplateColumn HeaderText="卷名" SortExpression="VolumeName"><ItemTemplate><%# Server.HtmlEncode(Convert.ToString(Eval("VolumeName"))) %></ItemTemplate></asp:TemplateColumn>
<asp:BoundColumn DataField="OrderNum" HeaderText="排序" SortExpression="OrderNum" />
<asp:TemplateColumn HeaderText="审核" SortExpression="ischeck"><ItemTemplate><%# Convert.ToString(Eval("ischeck")) == "0" ? "已审核" : "待审核" %></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn HeaderText="管理"><ItemTemplate><a href="userlist003.aspx?bookid=<%# Eval("BookId") %>&amp;sid=<%# Server.UrlEncode(Request.QueryString["sid"]) %>">本书章节</a></ItemTemplate></asp:TemplateColumn>
</Columns>
</asp:DataGrid>
<webdiyer:AspNetPager ID="AspNetPager1" runat="server" OnPageChanged="AspNetPager1_PageChanged" />
<div>转到第 <asp:TextBox ID="tb_page" runat="server" Columns="3" /> 页，每页 <asp:TextBox ID="tb_pagecount" runat="server" Columns="3" /> 条
 <asp:Button ID="bt_go" runat="server" Text="GO" OnClick="bt_go_Click" /></div>
<div><input type="button" value="审核" onclick="doCommand('check')" /> <input type="button" value="取消审核" onclick="doCommand('uncheck')" />
 <input type="button" value="删除" onclick="doCommand('del')" /></div>
</form>
</body></html>
