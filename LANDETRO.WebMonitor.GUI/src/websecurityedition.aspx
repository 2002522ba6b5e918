<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.WebSecurityEdition" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>LANDETRO WebMonitor</title>
    <link href="WebMonitor.css" rel="stylesheet" type="text/css" />
    <script type="text/javascript" src="WebMonitor.js"></script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:Label ID="lblTitle" runat="server" CssClass="title" Text="WebSecurity Edition" />
        <p><asp:Label ID="Label1" runat="server" Text="Protects the network from malware and phishing on the web." /></p>
        <p><asp:Label ID="Label2" runat="server" Text="Download Control Policies: which files users may download." /></p>
        <p><asp:Label ID="Label6" runat="server" Text="IM Control Policies: instant messaging use." /></p>
        <p><asp:Label ID="Label3" runat="server" Text="Virus Scanning Policies: scan downloads with the anti-virus engines." /></p>
        <p><asp:Label ID="Label4" runat="server" Text="Virus &amp; Spyware Protection: the anti-virus engines and their updates." /></p>
        <p><asp:Label ID="Label5" runat="server" Text="Anti-Phishing Engine: block sites known for phishing." /></p>
    </form>
</body>
</html>
