<%@ Page Language="C#" AutoEventWireup="true" Inherits="BralaRia.WebSite.novel.Book_Re" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"/><title><%= classVo.classname %> 评论</title></head>
<body>
<h1><%= classVo.classname %> 评论</h1>
<% if (INFO == "OK") { %><div class="info">发表成功！</div>
<% } else if (INFO == "NULL") { %><div class="error">内容不能为空！</div>
<% } else if (INFO == "ERR_FORMAT") { %><div class="error">内容格式不对！</div>
<% } else if (INFO == "REPEAT") { %><div class="error">请不要重复发表！</div>
<% } else if (INFO == "WAITING") { %><div class="error">发表太快了，请<%= KL_CheckIPTime %>秒后再发表！</div><% } %>
<% if (ERROR != "") { %><div class="error"><%= ERROR %></div><% } %>
<form method="post" action="<%= http_start %>novel/book_re.aspx">
<input type="hidden" name="action" value="add"/><input type="hidden" name="siteid" value="<%= siteid %>"/><input type="hidden" name="classid" value="<%= classid %>"/>
<input type="hidden" name="bookid" value="<%= bookid %>"/><input type="hidden" name="id" value="<%= id %>"/><input type="hidden" name="lpage" value="<%= lpage %>"/><input type="hidden" name="sid" value="<%= sid %>"/>
<textarea name="content" rows="3" cols="30"></textarea> <input type="submit" value="发表评论"/></form>
<div class="total">共<%= total %>条</div>
<% if (listVo != null) foreach (var c in listVo) { index++; %><div class="re"><%= index %>. <%= ToHtm(c.nickname) %>：<%= ToHtm(c.book_content) %> (<%= c.addtime.ToString("yyyy-MM-dd HH:mm") %>)</div>
<% } %>
<%= linkURL %>
<div><% if (id != "0") { %><a href="<%= http_start %>novel/book_view.aspx?siteid=<%= siteid %>&amp;classid=<%= classid %>&amp;bookid=<%= bookid %>&amp;id=<%= id %>&amp;lpage=<%= lpage %>&amp;sid=<%= sid %>">返回章节</a> <% } %>
<a href="<%= http_start %>novel/book_listsect.aspx?siteid=<%= siteid %>&amp;classid=<%= classid %>&amp;bookid=<%= bookid %>&amp;page=<%= lpage %>&amp;sid=<%= sid %>">返回目录</a></div>
</body></html>
