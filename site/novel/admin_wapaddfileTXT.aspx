<%@ Page Language="C#" AutoEventWireup="true" Inherits="BralaRia.WebSite.novel.admin_wapaddfileTXT" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"/><title>导入TXT章节</title></head>
<body>
<h1>导入TXT章节：<%= ToHtm(bookVo.book_title) %></h1>
<% if (INFO == "OK") { %><div class="info">导入成功！<a href="<%= http_start %>novel/book_listsect.aspx?siteid=<%= siteid %>&amp;classid=<%= classid %>&amp;bookid=<%= bookid %>&amp;sid=<%= sid %>">查看目录</a></div>
<% } else if (INFO == "EXTERR") { %><div class="error">第<%= filecount %>个文件不是.txt文件！</div>
<% } else if (INFO == "NOTSPACE") { %><div class="error">网站空间不足！</div>
<% } else if (INFO == "MAXFILE") { %><div class="error">文件超过网站允许的大小（<%= siteVo.MaxFileSize %>KB）！</div>
<% } else if (INFO == "NULL") { %><div class="error">文件名（章节标题）不能为空！</div><% } %>
<% if (ERROR != "") { %><div class="error"><%= ToHtm(ERROR) %></div><% } %>
<form method="post" enctype="multipart/form-data" action="<%= http_start %>novel/admin_wapaddfileTXT.aspx">
<input type="hidden" name="action" value="gomod"/><input type="hidden" name="siteid" value="<%= siteid %>"/><input type="hidden" name="classid" value="<%= classid %>"/>
<input type="hidden" name="bookid" value="<%= bookid %>"/><input type="hidden" name="num" value="<%= num %>"/><input type="hidden" name="sid" value="<%= sid %>"/>
<div>分卷：<select name="VolumeId"><option value="0">不分卷</option><% foreach (var v in listVo) { %><option value="<%= v.VolumeId %>"><%= ToHtm(v.VolumeName) %></option><% } %></select></div>
<div>编码：<select name="encodetxt"><option value="GB2312">GB2312</option><option value="UTF-8">UTF-8</option><option value="Big5">Big5</option></select></div>
<div>收费：<input type="text" name="needMoney" value="0"/></div>
<% for (int i = 1; i <= num; i++) { %><div>文件<%= i %>：<input type="file" name="file<%= i %>"/></div>
<% } %><div>(文件名为章节标题，只能是.txt，每个不超过<%= siteVo.MaxFileSize %>KB) <a href="<%= http_start %>novel/admin_wapaddfileTXT.aspx?siteid=<%= siteid %>&amp;classid=<%= classid %>&amp;bookid=<%= bookid %>&amp;num=<%= num + 1 %>&amp;sid=<%= sid %>">多传一个</a></div>
<input type="submit" value="导入"/>
</form>
</body></html>
