<%@ Control Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.TodaysStats" %>
<table class="stats">
    <tr><th colspan="3"><asp:Label ID="Label3" runat="server" Text="Today's statistics" /></th></tr>
    <tr><td><asp:Label ID="Label7" runat="server" Text="Processed requests:" /></td><td colspan="2"><asp:Label ID="lblProcessedRequests" runat="server" /></td></tr>
    <tr><td><asp:Label ID="Label9" runat="server" Text="Bandwidth consumed:" /></td><td colspan="2"><asp:Label ID="lblTotalBandwidthConsumed" runat="server" /></td></tr>
    <tr><td><asp:Label ID="Label11" runat="server" Text="Active connections:" /></td><td colspan="2"><asp:HyperLink ID="lblCurrentActiveConnections" runat="server" NavigateUrl="ActiveConnections.aspx" /></td></tr>
    <tr><td><asp:Label ID="Label13" runat="server" Text="Quarantined items:" /></td><td colspan="2"><asp:HyperLink ID="lblQuarantinedItems" runat="server" NavigateUrl="Quarantine.aspx" /></td></tr>
    <tr><td><asp:Label ID="Label17" runat="server" Text="Virus-scanned downloads:" /></td><td colspan="2"><asp:Label ID="lblAVScannedDownloads" runat="server" /></td></tr>
    <tr><th></th><th><asp:Label ID="Label25" runat="server" Text="Quarantined" /></th><th><asp:Label ID="Label27" runat="server" Text="Blocked" /></th></tr>
    <tr><td><asp:Label ID="Label10" runat="server" Text="Anti-virus and anti-phishing:" /></td><td><asp:HyperLink ID="lblAVAntiPhishingQuar" runat="server" NavigateUrl="QuarantineItems.aspx?ID=today&amp;tabid=2" /></td><td><asp:HyperLink ID="lblAVAntiPhishingBlocked" runat="server" /></td></tr>
    <tr><td><asp:Label ID="Label8" runat="server" Text="Download control:" /></td><td><asp:HyperLink ID="lblDownloadControlQuar" runat="server" NavigateUrl="QuarantineItems.aspx?ID=today&amp;tabid=0" /></td><td><asp:HyperLink ID="lblDownloadControlBlocked" runat="server" /></td></tr>
    <tr><td><asp:Label ID="Label26" runat="server" Text="Web filtering:" /></td><td><asp:HyperLink ID="lblWebFilteringQuar" runat="server" NavigateUrl="QuarantineItems.aspx?ID=today&amp;tabid=1" /></td><td><asp:HyperLink ID="lblWebFilteringBlocked" runat="server" /></td></tr>
</table>
<div class="enlarge"><a href="DashboardWidgetLoader.aspx?control=TodaysStats.ascx&amp;controlHeight=400&amp;controlWidth=600&amp;divName=MaxWindowDiv" target="_blank">Enlarge</a></div>
