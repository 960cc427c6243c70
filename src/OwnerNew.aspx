<%@ Page Language="C#" AutoEventWireup="true" Inherits="ProjectSum.OwnerNew" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>新增委托单位</title>
</head>
<body>
    <h3>新增委托单位 <a href="OwnerView.aspx">委托单位列表</a></h3>
    <table>
        <tr><td>编号：</td><td><input id="Id" /></td><td>序号：</td><td><input id="Serial" /></td></tr>
        <tr><td>单位名称：</td><td><input id="Name" /></td><td>税号：</td><td><input id="TaxNum" /></td></tr>
        <tr><td>地址：</td><td><input id="Address" /></td><td>电话：</td><td><input id="Phone" /></td></tr>
        <tr><td>银行账号：</td><td><input id="BankAccount" /></td><td>开户行：</td><td><input id="BankName" /></td></tr>
        <tr><td colspan="4"><b>收件信息（同一编号的第一家单位）</b></td></tr>
        <tr><td>收件地址：</td><td><input id="lAddress" /></td><td>收件姓名：</td><td><input id="lName" /></td></tr>
        <tr><td>联系电话：</td><td><input id="lPhone" /></td><td>导航定位：</td><td><input id="Position" /></td></tr>
        <tr><td></td><td><input type="button" value="保存" onclick="save()" /></td></tr>
    </table>
    <div id="msg" style="color:red"></div>
    <script type="text/javascript">
        function v(id) { return document.getElementById(id).value; }
        function save() {
            var strOwner = [v("Id"), v("Serial"), v("Name"), v("TaxNum"), v("Address"), v("Phone"), v("BankAccount"), v("BankName")].join("|");
            var strLogistics = [v("Id"), v("lAddress"), v("lName"), v("lPhone"), v("Position")].join("|");
            var xhr = new XMLHttpRequest();
            xhr.open("POST", "OwnerNew.aspx/InsertData", true);
            xhr.setRequestHeader("Content-Type", "application/json; charset=utf-8");
            xhr.onload = function () {
                var r = JSON.parse(xhr.responseText).d, i = r.indexOf("|");
                document.getElementById("msg").innerHTML = parseInt(r.substring(0, i)) > 0 ? "新增委托单位成功" : r.substring(i + 1);
            };
            xhr.send(JSON.stringify({ strOwner: strOwner, strLogistics: strLogistics }));
        }
    </script>
</body>
</html>
