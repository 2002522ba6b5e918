<%@ Control Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.HitsOverTime" %>
<telerik:RadChart ID="ChartTotalHits" runat="server" Width="860px" Height="200px">
    <Series><telerik:ChartSeries Name="Hits" /></Series>
</telerik:RadChart>
<div class="enlarge"><a href="DashboardWidgetLoader.aspx?control=HitsOverTime.ascx&amp;controlHeight=400&amp;controlWidth=900&amp;divName=MaxWindowDiv" target="_blank">Enlarge</a></div>
