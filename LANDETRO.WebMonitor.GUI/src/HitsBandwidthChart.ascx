<%@ Control Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.HitsBandwidthChart" %>
<telerik:RadChart ID="ChartHitsBandwidth" runat="server" Width="420px" Height="200px">
    <Series><telerik:ChartSeries Name="Hits" /><telerik:ChartSeries Name="Bandwidth" /></Series>
</telerik:RadChart>
<div class="enlarge"><a href="DashboardWidgetLoader.aspx?control=HitsBandwidthChart.ascx&amp;controlHeight=400&amp;controlWidth=900&amp;divName=MaxWindowDiv" target="_blank">Enlarge</a></div>
