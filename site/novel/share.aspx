<%@ Page Language="C#" AutoEventWireup="true" Inherits="BralaRia.WebSite.novel.Share" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"/><title><%= title %> 下载</title></head>
<body>
<h1><%= title %></h1>
<% if (INFO == "WAITING") { %><div class="error">操作太快了，请<%= KL_CheckIPTime %>秒后再试！</div><% } %>
<% if (ERROR != "") { %><div class="error"><%= ERROR %></div><% } %>
<% string q = "siteid=" + siteid + "&amp;classid=" + classid + "&amp;bookid=" + bookid + "&amp;id=" + id + "&amp;lpage=" + lpage + "&amp;vpage=" + vpage + "&amp;sid=" + sid; %>
<div class="info">作者：<%= bookVo.book_author %></div>
<% if (sectionVo != null) { %><div class="share">下载本章：<% foreach (string a in new string[] { "txt", "jar", "umd", "pdf", "epub", "chm", "eml" }) { %><a href="<%= http_start %>novel/share.aspx?<%= q %>&amp;action=<%= a %>"><%= a %></a> <% } %></div><% } %>
<div><a href="<%= http_start %>novel/share.aspx?<%= q %>&amp;action=fav">收藏</a></div>
<div class="content"><%= content.Replace("\n", "<br/>") %></div>
<div><% if (sectionVo != null) { %><a href="<%= http_start %>novel/book_view.aspx?<%= q %>">返回章节</a> <% } %>
<a href="<%= http_start %>novel/book_listsect.aspx?siteid=<%= siteid %>&amp;classid=<%= classid %>&amp;bookid=<%= bookid %>&amp;sid=<%= sid %>">返回目录</a></div>
</body></html>
