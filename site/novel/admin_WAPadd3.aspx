<%@ Page Language="C#" AutoEventWireup="true" Inherits="BralaRia.WebSite.novel.admin_WAPadd3" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"/><title><%= dostate %>章节</title></head>
<body>
<h1><%= dostate %>章节：<%= ToHtm(bookVo.book_title) %></h1>
<% if (INFO == "ADDOK") { %><div class="info">添加成功！</div>
<% } else if (INFO == "UPOK") { %><div class="info">修改成功！</div>
<% } else if (INFO == "NULL") { %><div class="error">章节标题不能为空！</div>
<% } else if (INFO == "REPEAT") { %><div class="error">请不要重复提交！</div><% } %>
<% if (ERROR != "") { %><div class="error"><%= ERROR %></div><% } %>
<form method="post" action="<%= http_start %>novel/admin_WAPadd3.aspx">
<input type="hidden" name="action" value="gomod"/><input type="hidden" name="siteid" value="<%= siteid %>"/><input type="hidden" name="classid" value="<%= classid %>"/>
<input type="hidden" name="bookid" value="<%= bookid %>"/><input type="hidden" name="id" value="<%= id %>"/><input type="hidden" name="sid" value="<%= sid %>"/>
<div>分卷：<select name="VolumeId"><option value="0">不分卷</option><% foreach (var v in listVo) { %><option value="<%= v.VolumeId %>"<%= v.VolumeId == vo.VolumeId ? " selected=\"selected\"" : "" %>><%= ToHtm(v.VolumeName) %></option><% } %></select></div>
<div>标题：<input type="text" name="SectionTitle" value="<%= ToHtm(vo.SectionTitle) %>"/></div>
<div>排序号：<input type="text" name="rank" value="<%= vo.rank %>"/> (0 为自动)</div>
<div>收费：<input type="text" name="needMoney" value="<%= vo.needMoney %>"/></div>
<div>内容：<textarea name="book_content" rows="10" cols="30"><%= book_content.TrimEnd() %></textarea></div>
<input type="submit" value="<%= dostate %>"/>
</form>
<div><a href="<%= http_start %>novel/book_listsect.aspx?siteid=<%= siteid %>&amp;classid=<%= classid %>&amp;bookid=<%= bookid %>&amp;sid=<%= sid %>">返回目录</a>
<% if (vo.SectionId > 0) { %> <a href="<%= http_start %>novel/book_view.aspx?siteid=<%= siteid %>&amp;classid=<%= classid %>&amp;bookid=<%= bookid %>&amp;id=<%= vo.SectionId %>&amp;sid=<%= sid %>">查看章节</a>
 <a href="<%= http_start %>novel/admin_WAPadd3_add.aspx?siteid=<%= siteid %>&amp;classid=<%= classid %>&amp;bookid=<%= bookid %>&amp;id=<%= vo.SectionId %>&amp;sid=<%= sid %>">续传</a>
 <a href="<%= http_start %>novel/admin_WAPadd3_rank.aspx?siteid=<%= siteid %>&amp;classid=<%= classid %>&amp;bookid=<%= bookid %>&amp;id=<%= vo.SectionId %>&amp;sid=<%= sid %>">排序</a><% } %></div>
</body></html>
