<%@ Page Language="C#" AutoEventWireup="true" Inherits="BralaRia.WebSite.novel.admin_WAPadd4" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"/><title><%= dostate %>评论</title></head>
<body>
<h1><%= dostate %>评论：<%= ToHtm(bookVo.book_title) %></h1>
<% if (INFO == "ADDOK") { %><div class="info">添加成功！</div>
<% } else if (INFO == "UPOK") { %><div class="info">修改成功！</div>
<% } else if (INFO == "NULL") { %><div class="error">内容不能为空！</div>
<% } else if (INFO == "REPEAT") { %><div class="error">请不要重复提交！</div><% } %>
<% if (ERROR != "") { %><div class="error"><%= ERROR %></div><% } %>
<form method="post" action="<%= http_start %>novel/admin_WAPadd4.aspx">
<input type="hidden" name="action" value="gomod"/><input type="hidden" name="siteid" value="<%= siteid %>"/><input type="hidden" name="classid" value="<%= classid %>"/>
<input type="hidden" name="bookid" value="<%= bookid %>"/><input type="hidden" name="id" value="<%= id %>"/><input type="hidden" name="sid" value="<%= sid %>"/>
<div>内容：<textarea name="book_content" rows="4" cols="30"><%= ToHtm(vo.book_content) %></textarea></div>
<input type="submit" value="<%= dostate %>"/>
</form>
<div><a href="<%= http_start %>novel/book_re.aspx?siteid=<%= siteid %>&amp;classid=<%= classid %>&amp;bookid=<%= bookid %>&amp;sid=<%= sid %>">查看评论</a></div>
</body></html>
