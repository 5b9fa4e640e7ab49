<%@ Page Language="C#" AutoEventWireup="true" Inherits="BralaRia.WebSite.novel.admin_WAPdel3" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"/><title>删除章节</title></head>
<body>
<h1>删除章节</h1>
<% if (action != "godel") { %><div class="confirm">确定要删除此章节吗？
 <a href="<%= http_start %>novel/admin_WAPdel3.aspx?action=godel&amp;siteid=<%= siteid %>&amp;classid=<%= classid %>&amp;bookid=<%= ToHtm(bookid) %>&amp;id=<%= ToHtm(id) %>&amp;page=<%= ToHtm(page) %>&amp;sid=<%= sid %>">确定删除</a></div>
<% } else if (INFO == "OK") { %><div class="ok">删除成功！</div>
<% } else { %><div class="error">删除失败：<%= ToHtm(INFO) %></div><% } %>
<div><a href="<%= http_start %>novel/admin_userlistWAP3.aspx?siteid=<%= siteid %>&amp;classid=<%= classid %>&amp;bookid=<%= ToHtm(bookid) %>&amp;page=<%= ToHtm(page) %>&amp;sid=<%= sid %>">返回</a></div>
</body></html>
