<%@ Page Language="C#" AutoEventWireup="true" Inherits="BralaRia.WebSite.novel.admin_WAPadd3_add" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"/><title><%= dostate %>章节</title></head>
<body>
<h1><%= dostate %>章节：<%= ToHtm(bookVo.book_title) %></h1>
<% if (INFO == "UPOK") { %><div class="info">续传成功！</div>
<% } else if (INFO == "NULL") { %><div class="error">内容不能为空！</div><% } %>
<% if (ERROR != "") { %><div class="error"><%= ERROR %></div><% } %>
<form method="post" action="<%= http_start %>novel/admin_WAPadd3_add.aspx">
<input type="hidden" name="action" value="gomod"/><input type="hidden" name="siteid" value="<%= siteid %>"/><input type="hidden" name="classid" value="<%= classid %>"/>
<input type="hidden" name="bookid" value="<%= bookid %>"/><input type="hidden" name="id" value="<%= id %>"/><input type="hidden" name="sid" value="<%= sid %>"/>
<div>接着写：<textarea name="book_content" rows="10" cols="30"></textarea></div>
<input type="submit" value="<%= dostate %>"/>
</form>
<div><a href="<%= http_start %>novel/book_view.aspx?siteid=<%= siteid %>&amp;classid=<%= classid %>&amp;bookid=<%= bookid %>&amp;id=<%= id %>&amp;sid=<%= sid %>">查看章节</a></div>
</body></html>
