<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.DashboardWidgetLoader" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>LANDETRO WebMonitor</title>
    <link href="WebMonitor.css" rel="stylesheet" type="text/css" />
    <script type="text/javascript" src="WebMonitor.js"></script>
    <script type="text/javascript">
        // Called by the page with the widget's title and the size asked for in the query.
        function setDiv(title, height, width, divName) {
            var heading = document.getElementById('widgetTitle');
            heading.innerHTML = title;
            document.title = heading.textContent;
            var div = document.getElementById(divName) || document.getElementById('MaxWindowDiv');
            if (height) div.style.height = height + 'px';
            if (width) div.style.width = width + 'px';
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <telerik:RadScriptManager ID="RadScriptManager1" runat="server" />
        <asp:Timer ID="RefreshTimer" runat="server" Enabled="false" OnTick="RefreshTimer_Tick" />
        <div class="title" id="widgetTitle"></div>
        <div id="MaxWindowDiv" runat="server"></div>
        <asp:HiddenField ID="ControlToLoad" runat="server" />
        <asp:HiddenField ID="ControlHeight" runat="server" />
        <asp:HiddenField ID="ControlWidth" runat="server" />
        <asp:HiddenField ID="ControlDiv" runat="server" />
        <telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" />
    </form>
</body>
</html>
