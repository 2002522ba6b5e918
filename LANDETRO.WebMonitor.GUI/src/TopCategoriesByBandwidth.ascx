<%@ Control Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.TopCategoriesByBandwidth" %>
<telerik:RadChart ID="ChartBandwidthPie" runat="server" Width="250px" Height="200px">
    <Series><telerik:ChartSeries Name="Bandwidth" /></Series>
</telerik:RadChart>
<div class="legend">
    <div><asp:Image ID="imgBandwidthSegment1" runat="server" Width="10px" Height="10px" BackColor="#41B1C9" Visible="false" AlternateText="" /> <asp:Label ID="lblBandwidthSegment1" runat="server" Visible="false" /></div>
    <div><asp:Image ID="imgBandwidthSegment2" runat="server" Width="10px" Height="10px" BackColor="#B08E39" Visible="false" AlternateText="" /> <asp:Label ID="lblBandwidthSegment2" runat="server" Visible="false" /></div>
    <div><asp:Image ID="imgBandwidthSegment3" runat="server" Width="10px" Height="10px" BackColor="#62B22A" Visible="false" AlternateText="" /> <asp:Label ID="lblBandwidthSegment3" runat="server" Visible="false" /></div>
    <div><asp:Image ID="imgBandwidthSegment4" runat="server" Width="10px" Height="10px" BackColor="#9B26AE" Visible="false" AlternateText="" /> <asp:Label ID="lblBandwidthSegment4" runat="server" Visible="false" /></div>
    <div><asp:Image ID="imgBandwidthSegment5" runat="server" Width="10px" Height="10px" BackColor="#103D83" Visible="false" AlternateText="" /> <asp:Label ID="lblBandwidthSegment5" runat="server" Visible="false" /></div>
</div>
<div class="enlarge"><a href="DashboardWidgetLoader.aspx?control=TopCategoriesByBandwidth.ascx&amp;controlHeight=400&amp;controlWidth=600&amp;divName=MaxWindowDiv" target="_blank">Enlarge</a></div>
