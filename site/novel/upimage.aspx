<%@ Page Language="C#" AutoEventWireup="true" Inherits="BralaRia.WebSite.novel.upimage" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"/><title>上传封面</title></head>
<body>
<h1>上传封面</h1>
<% string back = http_start + "novel/admin_WAPadd.aspx?siteid=" + siteid + "&amp;classid=" + classid + "&amp;id=" + id + "&amp;sid=" + sid; %>
<% if (INFO == "OK" && showimg != "") { %><div class="info">上传成功！<img src="<%= http_start %>novel/<%= ToHtm(showimg) %>" alt=""/>
 <a href="<%= back %>&amp;showimg=<%= HttpUtility.UrlEncode(showimg) %>">返回书本，使用此封面</a></div>
<% } else if (INFO == "OK") { %><div class="error">请选择要上传的图片！</div>
<% } else if (INFO == "EXTERR") { %><div class="error">不允许上传此类型的文件！</div>
<% } else if (INFO == "NOTSPACE") { %><div class="error">网站空间不足！</div>
<% } else if (INFO == "MAXFILE") { %><div class="error">文件超过网站允许的大小（<%= siteVo.MaxFileSize %>KB）！</div><% } %>
<% if (ERROR != "") { %><div class="error"><%= ERROR %></div><% } %>
<form method="post" enctype="multipart/form-data" action="<%= http_start %>novel/upimage.aspx">
<input type="hidden" name="action" value="gomod"/><input type="hidden" name="siteid" value="<%= siteid %>"/><input type="hidden" name="classid" value="<%= classid %>"/>
<input type="hidden" name="id" value="<%= id %>"/><input type="hidden" name="page" value="<%= page %>"/><input type="hidden" name="sid" value="<%= sid %>"/>
<div>图片：<input type="file" name="file1"/> (<%= siteVo.UpFileType %>，不超过<%= siteVo.MaxFileSize %>KB)</div>
<div>缩略宽：<input type="text" name="swidth" value="<%= swidth %>"/> 高：<input type="text" name="sheight" value="<%= sheight %>"/> (留空不缩放)</div>
<input type="submit" value="上传"/>
</form>
<div><a href="<%= back %>">返回书本</a></div>
</body></html>
