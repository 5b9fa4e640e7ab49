<%@ Page Language="C#" AutoEventWireup="true" Inherits="BralaRia.WebSite.novel.admin_WAPadd2" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"/><title><%= dostate %>分卷</title></head>
<body>
<h1><%= dostate %>分卷：<%= ToHtm(bookVo.book_title) %></h1>
<% if (INFO == "ADDOK") { %><div class="info">添加成功！</div>
<% } else if (INFO == "UPOK") { %><div class="info">修改成功！</div>
<% } else if (INFO == "NULL") { %><div class="error">分卷名不能为空！</div>
<% } else if (INFO == "REPEAT") { %><div class="error">请不要重复提交！</div><% } %>
<% if (ERROR != "") { %><div class="error"><%= ERROR %></div><% } %>
<form method="post" action="<%= http_start %>novel/admin_WAPadd2.aspx">
<input type="hidden" name="action" value="gomod"/><input type="hidden" name="siteid" value="<%= siteid %>"/><input type="hidden" name="classid" value="<%= classid %>"/>
<input type="hidden" name="bookid" value="<%= bookid %>"/><input type="hidden" name="id" value="<%= id %>"/><input type="hidden" name="sid" value="<%= sid %>"/>
<div>分卷名：<input type="text" name="VolumeName" value="<%= ToHtm(vo.VolumeName) %>"/></div>
<div>排序号：<input type="text" name="OrderNum" value="<%= vo.OrderNum %>"/></div>
<input type="submit" value="<%= dostate %>"/>
</form>
<div><a href="<%= http_start %>novel/book_listsect.aspx?siteid=<%= siteid %>&amp;classid=<%= classid %>&amp;bookid=<%= bookid %>&amp;sid=<%= sid %>">返回目录</a>
 <a href="<%= http_start %>novel/admin_WAPadd3.aspx?siteid=<%= siteid %>&amp;classid=<%= classid %>&amp;bookid=<%= bookid %>&amp;sid=<%= sid %>">添加章节</a></div>
</body></html>
