<%@ Page Language="C#" AutoEventWireup="true" Inherits="BralaRia.WebSite.novel.admin_WAPadd" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"/><title><%= dostate %>书本</title></head>
<body>
<h1><%= dostate %>书本</h1>
<% if (INFO == "ADDOK") { %><div class="info">添加成功！</div>
<% } else if (INFO == "UPOK") { %><div class="info">修改成功！</div>
<% } else if (INFO == "NULL") { %><div class="error">书名和简介不能为空！</div>
<% } else if (INFO == "REPEAT") { %><div class="error">请不要重复提交！</div><% } %>
<% if (ERROR != "") { %><div class="error"><%= ERROR %></div><% } %>
<form method="post" action="<%= http_start %>novel/admin_WAPadd.aspx">
<input type="hidden" name="action" value="gomod"/><input type="hidden" name="siteid" value="<%= siteid %>"/><input type="hidden" name="classid" value="<%= classid %>"/>
<input type="hidden" name="id" value="<%= id %>"/><input type="hidden" name="sid" value="<%= sid %>"/>
<div>栏目：<select name="toclassid"><% foreach (var c in classList) { %><option value="<%= c.classid %>"<%= c.classid.ToString() == (vo.book_classid > 0 ? vo.book_classid.ToString() : classid) ? " selected=\"selected\"" : "" %>><%= ToHtm(c.classname) %></option><% } %></select></div>
<div>书名：<input type="text" name="book_title" value="<%= ToHtm(vo.book_title) %>"/></div>
<div>作者：<input type="text" name="book_author" value="<%= ToHtm(vo.book_author) %>"/></div>
<div>封面：<input type="text" name="book_img" value="<%= ToHtm(vo.book_img) %>"/> <a href="<%= http_start %>novel/upimage.aspx?siteid=<%= siteid %>&amp;classid=<%= classid %>&amp;id=<%= id %>&amp;sid=<%= sid %>">上传封面</a>
<% if (vo.book_img != "") { %><img src="<%= http_start %>novel/<%= ToHtm(vo.book_img) %>" alt=""/><% } %></div>
<div>简介：<textarea name="book_info" rows="4" cols="30"><%= ToHtm(vo.book_info) %></textarea></div>
<div>主角：<input type="text" name="Protagonists" value="<%= ToHtm(vo.Protagonists) %>"/></div>
<div>进度：<input type="text" name="Process" value="<%= ToHtm(vo.Process) %>"/></div>
<div>性质：<input type="text" name="Nature" value="<%= ToHtm(vo.Nature) %>"/></div>
<div>授权：<input type="text" name="Authorized" value="<%= ToHtm(vo.Authorized) %>"/></div>
<div>星级：<input type="text" name="Star" value="<%= ToHtm(vo.Star) %>"/></div>
<div>点击：<input type="text" name="book_click" value="<%= vo.book_click %>"/> 评论数：<input type="text" name="book_re" value="<%= vo.book_re %>"/></div>
<div>月点击：<input type="text" name="MonthClick" value="<%= vo.MonthClick %>"/> 周点击：<input type="text" name="WeekClick" value="<%= vo.WeekClick %>"/> 日点击：<input type="text" name="DayClick" value="<%= vo.DayClick %>"/></div>
<div>鲜花：<input type="text" name="FlowerClick" value="<%= vo.FlowerClick %>"/> 鸡蛋：<input type="text" name="EggClick" value="<%= vo.EggClick %>"/></div>
<div>首发：<select name="FirstIssue"><option value="0">否</option><option value="1"<%= vo.FirstIssue == 1 ? " selected=\"selected\"" : "" %>>是</option></select></div>
<input type="submit" value="<%= dostate %>"/>
</form>
<% if (vo.id > 0) { %><div><a href="<%= http_start %>novel/book_listsect.aspx?siteid=<%= siteid %>&amp;classid=<%= vo.book_classid %>&amp;bookid=<%= vo.id %>&amp;sid=<%= sid %>">查看书本</a>
 <a href="<%= http_start %>novel/admin_WAPadd2.aspx?siteid=<%= siteid %>&amp;classid=<%= classid %>&amp;bookid=<%= vo.id %>&amp;sid=<%= sid %>">添加分卷</a>
 <a href="<%= http_start %>novel/admin_WAPadd3.aspx?siteid=<%= siteid %>&amp;classid=<%= classid %>&amp;bookid=<%= vo.id %>&amp;sid=<%= sid %>">添加章节</a>
 <a href="<%= http_start %>novel/admin_wapaddfileTXT.aspx?siteid=<%= siteid %>&amp;classid=<%= classid %>&amp;bookid=<%= vo.id %>&amp;sid=<%= sid %>">导入TXT</a></div><% } %>
</body></html>
