<%@ Page Language="C#" AutoEventWireup="true" Inherits="BralaRia.WebSite.novel.admin_WAPadvertise" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"/><title>小说广告</title></head>
<body>
<h1>小说广告</h1>
<% if (INFO == "OK") { %><div class="info">保存成功！</div><% } %>
<% if (ERROR != "") { %><div class="error"><%= ToHtm(ERROR) %></div><% } %>
<form method="post" action="<%= http_start %>novel/admin_WAPadvertise.aspx">
<input type="hidden" name="action" value="gomod"/><input type="hidden" name="siteid" value="<%= siteid %>"/><input type="hidden" name="classid" value="<%= classid %>"/>
<input type="hidden" name="page" value="<%= page %>"/><input type="hidden" name="sid" value="<%= sid %>"/>
<div>目录页顶部：<textarea name="secondShowTop" rows="3" cols="30"><%= ToHtm(adVo.secondShowTop) %></textarea></div>
<div>目录页底部：<textarea name="secondShowDown" rows="3" cols="30"><%= ToHtm(adVo.secondShowDown) %></textarea></div>
<div>内容页顶部：<textarea name="threeShowTop" rows="3" cols="30"><%= ToHtm(adVo.threeShowTop) %></textarea></div>
<div>内容页底部：<textarea name="threeShowDown" rows="3" cols="30"><%= ToHtm(adVo.threeShowDown) %></textarea></div>
<input type="submit" value="保存"/>
</form>
</body></html>
