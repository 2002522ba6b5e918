<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>LANDETRO WebMonitor</title>
    <link href="WebMonitor.css" rel="stylesheet" type="text/css" />
</head>
<body>
    <form id="form1" runat="server">
        <span class="title">Configuration</span>
        <p>The settings of LANDETRO WebMonitor. Choose a section:</p>
        <ul>
            <li><a href="AccessControl.aspx">Administrative Access Control</a>: who may use this console.</li>
            <li><a href="Anonymization.aspx">Anonymization</a>: hide user names in reports and monitoring.</li>
            <li><a href="Notifications.aspx">Notifications</a>: the mail server and the administrators notified.</li>
            <li><a href="GeneralSettings.aspx">General Settings</a>: the database, logging and retention.</li>
            <li><a href="ProxySettings.aspx">Proxy Settings</a>: the proxy server port and its network.</li>
            <li><a href="Reporting.aspx">Reporting</a>: the reporting database.</li>
            <li><a href="SafeSearch.aspx">Safe Search</a>: enforce safe search on search engines.</li>
        </ul>
    </form>
</body>
</html>
