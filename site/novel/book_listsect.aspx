<%@ Page Language="C#" AutoEventWireup="true" Inherits="BralaRia.WebSite.novel.Book_ListSect" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"/><title><%= ToHtm(bookVo.book_title) %></title></head>
<body>
<h1><%= ToHtm(bookVo.book_title) %><%= volumeName != "" ? " - " + volumeName : "" %></h1>
<div class="info">作者：<%= bookVo.book_author %> 点击：<%= GetChanrNum(bookVo.book_click) %> 日：<%= bookVo.DayClick %> 周：<%= bookVo.WeekClick %> 月：<%= bookVo.MonthClick %>
 鲜花：<%= bookVo.FlowerClick %> 鸡蛋：<%= bookVo.EggClick %></div>
<div class="vote"><a href="<%= http_start %>novel/book_listsect.aspx?siteid=<%= siteid %>&amp;classid=<%= classid %>&amp;bookid=<%= bookid %>&amp;flower=1&amp;sid=<%= sid %>">献花</a>
 <a href="<%= http_start %>novel/book_listsect.aspx?siteid=<%= siteid %>&amp;classid=<%= classid %>&amp;bookid=<%= bookid %>&amp;flower=2&amp;sid=<%= sid %>">扔鸡蛋</a></div>
<% if (ERROR != "") { %><div class="error"><%= ERROR %></div><% } %>
<% if (adVo != null) { %><div class="ad"><%= adVo.secondShowTop %></div><% } %>
<% if (showindex && listVolumeVo != null) { %><div class="volumes">
<% foreach (var v in listVolumeVo) { %><a href="<%= http_start %>novel/book_listsect.aspx?siteid=<%= siteid %>&amp;classid=<%= classid %>&amp;bookid=<%= bookid %>&amp;volumeid=<%= v.VolumeId %>&amp;sid=<%= sid %>"><%= v.VolumeName %></a> <% } %>
</div><% } %>
<div class="order">排序：<a href="<%= http_start %>novel/book_listsect.aspx?siteid=<%= siteid %>&amp;classid=<%= classid %>&amp;bookid=<%= bookid %>&amp;volumeid=<%= volumeid %>&amp;ordertype=0&amp;sid=<%= sid %>">正序</a>
 <a href="<%= http_start %>novel/book_listsect.aspx?siteid=<%= siteid %>&amp;classid=<%= classid %>&amp;bookid=<%= bookid %>&amp;volumeid=<%= volumeid %>&amp;ordertype=1&amp;sid=<%= sid %>">倒序</a></div>
<%= linkTOP %>
<ul class="sections">
<% if (listVo != null) foreach (var s in listVo) { index++; %><li><%= index %>. <a href="<%= http_start %>novel/book_view.aspx?siteid=<%= siteid %>&amp;classid=<%= classid %>&amp;bookid=<%= bookid %>&amp;id=<%= s.SectionId %>&amp;lpage=<%= CurrentPage %>&amp;sid=<%= sid %>"><%= ToHtm(s.SectionTitle) %></a></li>
<% } %>
</ul>
<%= linkURL %>
<% if (adVo != null) { %><div class="ad"><%= adVo.secondShowDown %></div><% } %>
<div><a href="<%= http_start %>novel/book_re.aspx?siteid=<%= siteid %>&amp;classid=<%= classid %>&amp;bookid=<%= bookid %>&amp;sid=<%= sid %>">书评</a></div>
</body></html>
