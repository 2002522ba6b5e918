<%@ Control Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.TopBlockedCategoriesByHits" %>
<telerik:RadChart ID="ChartBlockedCats" runat="server" Width="420px" Height="200px">
    <Series><telerik:ChartSeries Name="Hits" /></Series>
</telerik:RadChart>
<div class="enlarge"><a href="DashboardWidgetLoader.aspx?control=TopBlockedCategoriesByHits.ascx&amp;controlHeight=400&amp;controlWidth=900&amp;divName=MaxWindowDiv" target="_blank">Enlarge</a></div>
