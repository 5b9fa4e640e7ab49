<%@ Page Language="C#" AutoEventWireup="true" Inherits="BralaRia.WebSite.novel.Book_View" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"/><title><%= sectionVo != null ? ToHtm(sectionVo.SectionTitle) : "" %></title></head>
<body>
<% if (ERROR != "") { %><div class="error"><%= ERROR %></div><% } %>
<% if (sectionVo != null) {
   string q = "siteid=" + siteid + "&amp;classid=" + classid + "&amp;bookid=" + bookid + "&amp;sid=" + sid; %>
<h1><%= ToHtm(sectionVo.SectionTitle) %></h1>
<div class="info"><a href="<%= http_start %>novel/book_listsect.aspx?<%= q %>&amp;page=<%= lpage %>"><%= ToHtm(bookVo.book_title) %></a><%= volumeName != "" ? " - " + volumeName : "" %> 字数：<%= charnum %></div>
<% if (adVo != null) { %><div class="ad"><%= adVo.threeShowTop %></div><% } %>
<div class="content"><%= content %></div>
<%= linkURL %>
<div class="nav"><a href="<%= http_start %>novel/book_view.aspx?<%= q %>&amp;volumeid=<%= volumeid %>&amp;rank=<%= sectionVo.rank %>&amp;pn=pre&amp;lpage=<%= lpage %>">上一章</a>
 <a href="<%= http_start %>novel/book_view.aspx?<%= q %>&amp;volumeid=<%= volumeid %>&amp;rank=<%= sectionVo.rank %>&amp;pn=next&amp;lpage=<%= lpage %>">下一章</a>
 <a href="<%= http_start %>novel/book_view.aspx?<%= q %>&amp;id=<%= id %>&amp;view=all&amp;lpage=<%= lpage %>">全文</a></div>
<div class="share">下载：<% foreach (string a in new string[] { "txt", "jar", "umd", "pdf", "epub", "chm", "eml" }) { %><a href="<%= http_start %>novel/share.aspx?<%= q %>&amp;id=<%= id %>&amp;action=<%= a %>"><%= a %></a> <% } %>
 <a href="<%= http_start %>novel/share.aspx?<%= q %>&amp;id=<%= id %>&amp;action=fav&amp;vpage=<%= CurrentPage %>&amp;lpage=<%= lpage %>">收藏</a></div>
<% if (adVo != null) { %><div class="ad"><%= adVo.threeShowDown %></div><% } %>
<div class="comments"><h2>本章评论</h2>
<% if (relistVo != null) foreach (var c in relistVo) { %><div class="re"><%= ToHtm(c.nickname) %>：<%= ToHtm(c.book_content) %> (<%= c.addtime.ToString("yyyy-MM-dd HH:mm") %>)</div>
<% } %>
<a href="<%= http_start %>novel/book_re.aspx?<%= q %>&amp;id=<%= id %>&amp;lpage=<%= lpage %>">全部评论</a>
<form method="post" action="<%= http_start %>novel/book_re.aspx">
<input type="hidden" name="action" value="add"/><input type="hidden" name="siteid" value="<%= siteid %>"/><input type="hidden" name="classid" value="<%= classid %>"/>
<input type="hidden" name="bookid" value="<%= bookid %>"/><input type="hidden" name="id" value="<%= id %>"/><input type="hidden" name="lpage" value="<%= lpage %>"/><input type="hidden" name="sid" value="<%= sid %>"/>
<input type="text" name="content" value=""/> <input type="submit" value="发表评论"/></form></div>
<% } %>
</body></html>
