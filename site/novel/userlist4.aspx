<%@ Page Language="C#" AutoEventWireup="true" Inherits="BralaRia.WebSite.novel.userlist4" %>
<%@ Register Assembly="AspNetPager" Namespace="Wuqi.Webdiyer" TagPrefix="webdiyer" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"/><title>评论管理</title>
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
<div>状态 <asp:DropDownList ID="DropDownList1" runat="server"><asp:ListItem Value="">全部</asp:ListItem><asp:ListItem Value="0">已审核</asp:ListItem><asp:ListItem Value="1">待审核</asp:ListItem></asp:DropDownList>
 本书 <asp:TextBox ID="TextBox4" runat="server" Columns="6" /> 内容 <asp:TextBox ID="TextBox5" runat="server" />
 <asp:Button ID="bt_DoSearch" runat="server" Text="搜索" OnClick="bt_DoSearch_Click" /></div>
<asp:DataGrid ID="DataGrid1" runat="server" AutoGenerateColumns="false" AllowSorting="true" OnSortCommand="DataGrid1_SortCommand">
<Columns>
<asp:TemplateColumn HeaderText="选"><ItemTemplate><input type="checkbox" name="chk" value="<%# Eval("id") %>" /></ItemTemplate></asp:TemplateColumn>
<asp:BoundColumn DataField="id" HeaderText="ID" SortExpression="id" />
<asp:BoundColumn DataField="bookid" HeaderText="书本" SortExpression="bookid" />
<asp:BoundColumn DataField="sectionid" HeaderText="章节" SortExpression="sectionid" />
<asp:TemplateColumn HeaderText="昵称" SortExpression="nickname"><ItemTemplate><%# Server.HtmlEncode(Convert.ToString(Eval("nickname"))) %></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn HeaderText="内容" SortExpression="book_content"><ItemTemplate><%# Server.HtmlEncode(Convert.ToString(Eval("book_content"))) %></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn HeaderText="审核" SortExpression="ischeck"><ItemTemplate><%# Convert.ToString(Eval("ischeck")) == "0" ? "已审核" : "待审核" %></ItemTemplate></asp:TemplateColumn>
<asp:BoundColumn DataField="addtime" HeaderText="时间" SortExpression="addtime" DataFormatString="{0:yyyy-MM-dd HH:mm}" />
</Columns>
</asp:DataGrid>
<webdiyer:AspNetPager ID="AspNetPager1" runat="server" OnPageChanged="AspNetPager1_PageChanged" />
<div>转到第 <asp:TextBox ID="tb_page" runat="server" Columns="3" /> 页，每页 <asp:TextBox ID="tb_pagecount" runat="server" Columns="3" /> 条
 <asp:Button ID="bt_go" runat="server" Text="GO" OnClick="bt_go_Click" /></div>
<div><input type="button" value="审核" onclick="doCommand('check')" /> <input type="button" value="取消审核" onclick="doCommand('uncheck')" />
 <input type="button" value="删除" onclick="doCommand('del')" /></div>
</form>
</body></html>
