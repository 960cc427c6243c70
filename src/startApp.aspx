<%@ Page Language="C#" AutoEventWireup="true" Inherits="ProjectSum.startApp" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>欢迎</title></head>
<body><h3>欢迎使用工程造价项目管理系统</h3><p>请从左侧菜单选择功能。</p></body>
</html>
