<%@ Page Language="C#" AutoEventWireup="true" Inherits="BralaRia.WebSite.novel.userlist003" %>
<%@ Register Assembly="AspNetPager" Namespace="Wuqi.Webdiyer" TagPrefix="webdiyer" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"/><title>章节管理（全部网站）</title>
<script type="text/javascript">
// Posts the command with the ids of the ticked rows, comma separated (saverank: with their ranks in myrank, in the same order).
function doCommand(type) {
  var ids = [], boxes = document.getElementsByName("chk");
  for (var i = 0; i < boxes.length; i++) if (boxes[i].checked) ids.push(boxes[i].value);
  if (ids.length == 0) { alert("请选择记录！"); return; }
  if (type == "del" && !confirm("确定删除？")) return;
  document.getElementById("CommandType").value = type;
  document.getElementById("hidHangBiaoShis").value = ids.join(",");
  if (type == "saverank") {
    var ranks = [];
    for (var j = 0; j < ids.length; j++) ranks.push(document.getElementById("rank_" + ids[j]).value);
    document.getElementById("myrank").value = ranks.join(",");
  }
  document.getElementById("form1").submit();
}
</script></head>
<body>
<form id="form1" runat="server">
<input type="hidden" name="CommandType" id="CommandType" value="" />
<input type="hidden" name="hidHangBiaoShis" id="hidHangBiaoShis" value="" />
<input type="hidden" name="myrank" id="myrank" value="" />
<div>书本ID <asp:TextBox ID="TextBox1" runat="server" Columns="6" /> 状态 <asp:DropDownList ID="DropDownList1" runat="server"><asp:ListItem Value="">全部</asp:ListItem><asp:ListItem Value="0">已审核</asp:ListItem><asp:ListItem Value="1">待审核</asp:ListItem></asp:DropDownList>
 本书 <asp:TextBox ID="TextBox4" runat="server" Columns="6" /> 章节名 <asp:TextBox ID="TextBox5" runat="server" />
 <asp:Button ID="bt_DoSearch" runat="server" Text="搜索" OnClick="bt_DoSearch_Click" /></div>
<asp:DataGrid ID="DataGrid1" runat="server" AutoGenerateColumns="false" AllowSorting="true" OnSortCommand="DataGrid1_SortCommand">
<Columns>
<asp:TemplateColumn HeaderText="选"><ItemTemplate><input type="checkbox" name="chk" value="<%# Eval("SectionId") %>" /></ItemTemplate></asp:TemplateColumn>
<asp:BoundColumn DataField="SectionId" HeaderText="ID" SortExpression="SectionId" />
<asp:BoundColumn DataField="BookId" HeaderText="书本" SortExpression="BookId" />
<asp:BoundColumn DataField="VolumeId" HeaderText="卷" SortExpression="VolumeId" />
<asp:TemplateColumn HeaderText="章节名" SortExpression="SectionTitle"><ItemTemplate><%# Server.HtmlEncode(Convert.ToString(Eval("SectionTitle"))) %></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn HeaderText="排序" SortExpression="rank"><ItemTemplate><input type="text" size="4" id="rank_<%# Eval("SectionId") %>" value="<%# Eval("rank") %>" /></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn HeaderText="审核" SortExpression="ischeck"><ItemTemplate><%# Convert.ToString(Eval("ischeck")) == "0" ? "已审核" : "待审核" %></ItemTemplate></asp:TemplateColumn>
<asp:BoundColumn DataField="needMoney" HeaderText="价格" SortExpression="needMoney" />
<asp:BoundColumn DataField="AddTime" HeaderText="添加时间" SortExpression="AddTime" DataFormatString="{0:yyyy-MM-dd HH:mm}" />
</Columns>
</asp:DataGrid>
<webdiyer:AspNetPager ID="AspNetPager1" runat="server" OnPageChanged="AspNetPager1_PageChanged" />
<div>转到第 <asp:TextBox ID="tb_page" runat="server" Columns="3" /> 页，每页 <asp:TextBox ID="tb_pagecount" runat="server" Columns="3" /> 条
 <asp:Button ID="bt_go" runat="server" Text="GO" OnClick="bt_go_Click" /></div>
<div><input type="button" value="审核" onclick="doCommand('check')" /> <input type="button" value="取消审核" onclick="doCommand('uncheck')" />
 <input type="button" value="删除" onclick="doCommand('del')" />
 <input type="button" value="保存排序" onclick="doCommand('saverank')" /></div>
</form>
</body></html>
