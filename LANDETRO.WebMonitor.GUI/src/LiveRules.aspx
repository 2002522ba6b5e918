<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.LiveRules" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>LANDETRO WebMonitor</title>
    <link href="WebMonitor.css" rel="stylesheet" type="text/css" />
    <script type="text/javascript" src="WebMonitor.js"></script>
</head>
<body>
    <form id="form1" runat="server">
    </form>
</body>
</html>
