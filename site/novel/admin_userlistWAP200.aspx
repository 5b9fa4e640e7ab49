<%@ Page Language="C#" AutoEventWireup="true" Inherits="BralaRia.WebSite.novel.admin_userlistWAP200" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"/><title><%= classVo.classname %></title></head>
<body>
<h1><%= classVo.classname %></h1>
<% if (ERROR != "") { %><div class="error"><%= ERROR %></div><% } %>
<form action="<%= http_start %>novel/admin_userlistWAP200.aspx" method="get">
<input type="hidden" name="action" value="class"/><input type="hidden" name="siteid" value="<%= siteid %>"/>
<input type="hidden" name="classid" value="<%= classid %>"/><input type="hidden" name="bookid" value="<%= bookid %>"/>
<input type="hidden" name="sid" value="<%= sid %>"/>
<input type="text" name="key" value="<%= ToHtm(key) %>"/> <input type="submit" value="搜索"/>
</form>
<%= linkTOP.Replace("&amp;page=", "&amp;sid=" + sid + "&amp;page=") %>
<ul class="list">
<% if (listVo != null) foreach (var v in listVo) { index++; %><li><%= index %>. <%= ToHtm(v.VolumeName) %>
 <a href="<%= http_start %>novel/admin_WAPdel200.aspx?siteid=<%= siteid %>&amp;classid=<%= classid %>&amp;bookid=<%= v.BookId %>&amp;id=<%= v.VolumeId %>&amp;page=<%= CurrentPage %>&amp;sid=<%= sid %>">删除</a></li>
<% } %>
</ul>
<%= linkURL.Replace("&amp;page=", "&amp;sid=" + sid + "&amp;page=") %>
</body></html>
