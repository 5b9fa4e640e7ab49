<%@ Page Language="C#" AutoEventWireup="true" Inherits="BralaRia.WebSite.novel.ClassConfigAll" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"/><title>栏目设置：<%= ToHtm(classVo.classname) %></title></head>
<body>
<h1>栏目设置：<%= ToHtm(classVo.classname) %></h1>
<% if (INFO == "OK") { %><div class="info">保存成功！</div><% } %>
<% if (ERROR != "") { %><div class="error"><%= ERROR %></div><% } %>
<form method="post" action="<%= http_start %>novel/ClassConfigAll.aspx">
<input type="hidden" name="action" value="gomod"/><input type="hidden" name="siteid" value="<%= siteid %>"/><input type="hidden" name="classid" value="<%= classid %>"/>
<input type="hidden" name="sid" value="<%= sid %>"/>
<div>允许游客评论<%= KL_NOVRE_Anonymous_Open == "1" ? "" : "（本站未开放）" %>：<select name="par0"><option value="0">否</option><option value="1"<%= par0 == "1" ? " selected=\"selected\"" : "" %>>是</option></select></div>
<div>允许下载电子书：<select name="par1"><option value="0">否</option><option value="1"<%= par1 == "1" ? " selected=\"selected\"" : "" %>>是</option></select></div>
<div>允许浏览的用户级别ID（用_分隔，留空为不限）：<input type="text" name="par2" value="<%= ToHtm(par2) %>"/></div>
<div>开放会员投稿：<select name="par3"><option value="0">否</option><option value="1"<%= par3 == "1" ? " selected=\"selected\"" : "" %>>是</option></select></div>
<div>允许重复标题：<select name="par4"><option value="0">否</option><option value="1"<%= par4 == "1" ? " selected=\"selected\"" : "" %>>是</option></select></div>
<div>分页样式：<input type="text" name="par5" value="<%= ToHtm(par5) %>"/></div>
<div><input type="checkbox" name="chkall" value="yes"/> 应用到本站所有小说栏目（站长、副站长）</div>
<input type="submit" value="保存"/>
</form>
</body></html>
