<%@ Page Language="C#" AutoEventWireup="true" Inherits="ProjectSum.ProjectSum" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>工程造价项目管理系统</title>
    <style>
        body { margin: 0; display: flex; height: 100vh; font-size: 14px; }
        #menu { width: 170px; padding: 8px; background: #eef3f8; overflow: auto; }
        #menu b { display: block; margin-top: 10px; }
        #menu a { display: block; padding: 2px 10px; }
        iframe { flex: 1; border: 0; height: 100%; }
    </style>
</head>
<body>
    <div id="menu">
        <div><%= Session["USERNAME"] %></div>
        <b>项目台账</b>
        <a href="project_new.aspx" target="main">新建项目</a>
        <a href="ProjectView.aspx" target="main">项目台账</a>
        <b>预算编制</b>
        <a href="BianZhiView.aspx" target="main">预算编制</a>
        <a href="BianZhiNew.aspx" target="main">读取定案单</a>
        <b>工作计划</b>
        <a href="ScheduleView.aspx" target="main">工作计划</a>
        <a href="ScheduletNew.aspx" target="main">新建计划</a>
        <a href="ScheduleReport.aspx" target="main">工作报表</a>
        <b>报表</b>
        <a href="PReport.aspx" target="main">盖章台账</a>
        <a href="DReport.aspx" target="main">费用汇总表</a>
        <a href="MoneySubmit.aspx" target="main">开票请款</a>
        <a href="Lable.aspx" target="main">快递标签</a>
        <b>博奥工具</b>
        <a href="auditUpload.aspx" target="main">博奥组表</a>
        <a href="auditReport.aspx" target="main">单表报表</a>
        <a href="auditCompare.aspx" target="main">对比报表</a>
        <a href="auditSlim.aspx" target="main">博奥除冗</a>
        <a href="auditProcess.aspx" target="main">博奥除冗(旧)</a>
        <a href="addMinus.aspx" target="main">核增减详情</a>
        <a href="Template/预算对比分析表.xls">模板下载(预算)</a>
        <a href="Template/结算对比分析表.xls">模板下载(结算)</a>
        <b>系统管理</b>
        <a href="OwnerView.aspx" target="main">委托单位</a>
        <a href="OwnerNew.aspx" target="main">新增委托单位</a>
        <a href="BizTypeView.aspx" target="main">业务类型</a>
        <a href="userView.aspx" target="main">用户</a>
        <a href="usernew.aspx" target="main">新增用户</a>
        <a href="changePasswd.aspx" target="main">修改密码</a>
        <a href="OpRecView.aspx" target="main">操作记录</a>
        <a href="logoff.aspx" target="_top">退出</a>
    </div>
    <iframe name="main" src="startApp.aspx"></iframe>
</body>
</html>
