<%@ Control Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.BandwidthUsageTrends" %>
<telerik:RadChart ID="ChartTotalBandwidth" runat="server" Width="860px" Height="200px">
    <Series><telerik:ChartSeries Name="Bandwidth" /></Series>
</telerik:RadChart>
<div class="enlarge"><a href="DashboardWidgetLoader.aspx?control=BandwidthUsageTrends.ascx&amp;controlHeight=400&amp;controlWidth=900&amp;divName=MaxWindowDiv" target="_blank">Enlarge</a></div>
