<%@ Page Language="C#" AutoEventWireup="true" Inherits="BralaRia.WebSite.novel.admin_userlistWAP00" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"/><title><%= classVo.classname %></title></head>
<body>
<h1><%= classVo.classname %></h1>
<% string here = http_start + "novel/admin_userlistWAP00.aspx?siteid=" + siteid + "&amp;classid=" + classid + "&amp;key=" + HttpUtility.UrlEncode(key) + "&amp;page=" + CurrentPage + "&amp;sid=" + sid; %>
<% if (ERROR != "") { %><div class="error"><%= ERROR %></div><% } %>
<form action="<%= http_start %>novel/admin_userlistWAP00.aspx" method="get">
<input type="hidden" name="action" value="class"/><input type="hidden" name="siteid" value="<%= siteid %>"/>
<input type="hidden" name="classid" value="<%= classid %>"/><input type="hidden" name="sid" value="<%= sid %>"/>
<input type="text" name="key" value="<%= ToHtm(key) %>"/> <input type="submit" value="搜索"/>
</form>
<div class="checkall"><a href="<%= here %>&amp;action=gocheckall&amp;state=0">全部审核通过</a> <a href="<%= here %>&amp;action=gocheckall&amp;state=1">全部设为待审</a></div>
<%= linkTOP.Replace("&amp;page=", "&amp;sid=" + sid + "&amp;page=") %>
<ul class="list">
<% if (listVo != null) foreach (var b in listVo) { index++;
   string sub = "?siteid=" + b.siteid + "&amp;classid=" + classid + "&amp;bookid=" + b.id + "&amp;sid=" + sid; %><li><%= index %>. <%= ToHtm(b.book_title) %> (站<%= b.siteid %>)
 [<%= b.ischeck == 0 ? "已审核" : "待审核" %>] <a href="<%= here %>&amp;action=gocheck&amp;id=<%= b.id %>&amp;state=<%= b.ischeck == 0 ? 1 : 0 %>"><%= b.ischeck == 0 ? "设为待审" : "审核通过" %></a>
 <a href="<%= http_start %>novel/admin_userlistWAP200.aspx<%= sub %>">分卷</a>
 <a href="<%= http_start %>novel/admin_userlistWAP300.aspx<%= sub %>">章节</a>
 <a href="<%= http_start %>novel/admin_userlistWAP400.aspx<%= sub %>">回复</a>
 <a href="<%= http_start %>novel/admin_WAPdel00.aspx?siteid=<%= siteid %>&amp;classid=<%= classid %>&amp;id=<%= b.id %>&amp;page=<%= CurrentPage %>&amp;sid=<%= sid %>">删除</a></li>
<% } %>
</ul>
<%= linkURL.Replace("&amp;page=", "&amp;sid=" + sid + "&amp;page=") %>
</body></html>
