<%@ Page Language="C#" AutoEventWireup="true" Inherits="BralaRia.WebSite.novel.ShareAll" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"/><title><%= title %> 全本下载</title></head>
<body>
<h1><%= title %></h1>
<% if (INFO == "UPOK") { %><div class="info">推荐成功！</div>
<% } else if (INFO == "WAITING") { %><div class="error">操作太快了，请<%= KL_CheckIPTime %>秒后再试！</div><% } %>
<% if (ERROR != "") { %><div class="error"><%= ERROR %></div><% } %>
<% if (bookVo != null) { string q = "siteid=" + siteid + "&amp;classid=" + classid + "&amp;bookid=" + bookid + "&amp;sid=" + sid; %>
<div class="info">作者：<%= bookVo.book_author %> 章节：<%= sectionListVo != null ? sectionListVo.Count : 0 %></div>
<div><a href="<%= http_start %>novel/book-ajax.aspx?<%= q %>&amp;action=up">推荐</a>
 <a href="<%= http_start %>novel/book-ajax.aspx?<%= q %>&amp;action=txt">全本txt</a>
<% for (int p = 1; p <= totalPage; p++) { %> <a href="<%= http_start %>novel/book-ajax.aspx?<%= q %>&amp;action=jar&amp;vpage=<%= p %>">jar(<%= p %>)</a><% } %></div>
<ul><% if (sectionListVo != null) foreach (var s in sectionListVo) { %><li><a href="<%= http_start %>novel/book_view.aspx?<%= q %>&amp;id=<%= s.SectionId %>"><%= ToHtm(s.SectionTitle) %></a></li><% } %></ul>
<a href="<%= http_start %>novel/book_listsect.aspx?<%= q %>">返回目录</a>
<% } %>
</body></html>
