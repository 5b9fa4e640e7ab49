<%@ Page Language="C#" AutoEventWireup="true" Inherits="NovelWeb.Novel.view" %>
