<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="LookUp.aspx.cs" Inherits="LookUp" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>MaxBlox - Look up</title>
    <script language="javascript" src="../../../js/JScript.js" type="text/javascript"></script>
</head>
<body>
    <table class="controlfont"><asp:Literal ID="ltlValues" runat="server"></asp:Literal></table>
</body>
</html>
