<%@ Page Language="C#" AutoEventWireup="true" Inherits="BralaRia.WebSite.novel.admin_WAPadd5" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"/><title>投稿</title></head>
<body>
<h1>投稿</h1>
<% if (INFO == "ADDOK") { %><div class="info">投稿成功！<a href="<%= http_start %>novel/book_listsect.aspx?siteid=<%= siteid %>&amp;classid=<%= classid %>&amp;bookid=<%= bookid %>&amp;sid=<%= sid %>">查看书本</a></div>
<% } else if (INFO == "NULL") { %><div class="error">书名和章节标题不能为空！</div>
<% } else if (INFO == "REPEAT") { %><div class="error">已有同名章节，请不要重复投稿！</div><% } %>
<% if (ERROR != "") { %><div class="error"><%= ERROR %></div><% } %>
<form method="post" action="<%= http_start %>novel/admin_WAPadd5.aspx">
<input type="hidden" name="action" value="gomod"/><input type="hidden" name="siteid" value="<%= siteid %>"/><input type="hidden" name="classid" value="<%= classid %>"/>
<input type="hidden" name="sid" value="<%= sid %>"/>
<input type="hidden" name="book_click" value="0"/><input type="hidden" name="book_re" value="0"/><input type="hidden" name="MonthClick" value="0"/><input type="hidden" name="WeekClick" value="0"/>
<input type="hidden" name="DayClick" value="0"/><input type="hidden" name="FlowerClick" value="0"/><input type="hidden" name="EggClick" value="0"/><input type="hidden" name="FirstIssue" value="0"/>
<div>栏目：<select name="toclassid"><% foreach (var c in classList) { %><option value="<%= c.classid %>"<%= c.classid.ToString() == classid ? " selected=\"selected\"" : "" %>><%= ToHtm(c.classname) %></option><% } %></select></div>
<div>书名：<input type="text" name="book_title" value=""/> (已有此书时投到此书)</div>
<div>作者：<input type="text" name="book_author" value="<%= ToHtm(nickname) %>"/></div>
<div>封面：<input type="text" name="book_img" value=""/></div>
<div>简介：<textarea name="book_info" rows="3" cols="30"></textarea></div>
<div>主角：<input type="text" name="Protagonists" value=""/> 进度：<input type="text" name="Process" value=""/></div>
<div>性质：<input type="text" name="Nature" value=""/> 授权：<input type="text" name="Authorized" value=""/> 星级：<input type="text" name="Star" value=""/></div>
<div>分卷：<input type="text" name="volumename" value=""/> (已有此卷时投到此卷)</div>
<div>章节标题：<input type="text" name="SectionTitle" value=""/></div>
<div>排序号：<input type="text" name="rank" value="0"/> (0 为自动)</div>
<div>收费：<input type="text" name="needMoney" value="0"/></div>
<div>内容：<textarea name="book_content" rows="10" cols="30"></textarea></div>
<input type="submit" value="投稿"/>
</form>
</body></html>
