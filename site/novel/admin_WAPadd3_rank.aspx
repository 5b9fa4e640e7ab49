<%@ Page Language="C#" AutoEventWireup="true" Inherits="BralaRia.WebSite.novel.admin_WAPadd3_rank" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"/><title><%= dostate %></title></head>
<body>
<h1><%= dostate %>：<%= ToHtm(vo.SectionTitle) %></h1>
<% if (INFO == "UPOK") { %><div class="info">修改成功！</div><% } %>
<% if (ERROR != "") { %><div class="error"><%= ERROR %></div><% } %>
<form method="post" action="<%= http_start %>novel/admin_WAPadd3_rank.aspx">
<input type="hidden" name="action" value="gomod"/><input type="hidden" name="siteid" value="<%= siteid %>"/><input type="hidden" name="classid" value="<%= classid %>"/>
<input type="hidden" name="bookid" value="<%= bookid %>"/><input type="hidden" name="id" value="<%= id %>"/><input type="hidden" name="sid" value="<%= sid %>"/>
<div>排序号：<input type="text" name="rank" value="<%= vo.rank %>"/></div>
<input type="submit" value="<%= dostate %>"/>
</form>
<div><a href="<%= http_start %>novel/book_listsect.aspx?siteid=<%= siteid %>&amp;classid=<%= classid %>&amp;bookid=<%= bookid %>&amp;sid=<%= sid %>">返回目录</a></div>
</body></html>
