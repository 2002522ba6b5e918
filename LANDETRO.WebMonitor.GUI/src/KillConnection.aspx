<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.KillConnection" %>
<!DOCTYPE html>
<html>
<head>
    <title>LANDETRO WebMonitor</title>
</head>
<body>
    <form id="form1" runat="server">
    </form>
</body>
</html>
