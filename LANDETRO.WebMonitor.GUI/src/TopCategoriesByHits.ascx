<%@ Control Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.TopCategoriesByHits" %>
<telerik:RadChart ID="ChartHitsPie" runat="server" Width="250px" Height="200px">
    <Series><telerik:ChartSeries Name="Hits" /></Series>
</telerik:RadChart>
<div class="legend">
    <div><asp:Image ID="imgHitsSegment1" runat="server" Width="10px" Height="10px" BackColor="#41B1C9" Visible="false" AlternateText="" /> <asp:Label ID="lblHitsSegment1" runat="server" Visible="false" /></div>
    <div><asp:Image ID="imgHitsSegment2" runat="server" Width="10px" Height="10px" BackColor="#B08E39" Visible="false" AlternateText="" /> <asp:Label ID="lblHitsSegment2" runat="server" Visible="false" /></div>
    <div><asp:Image ID="imgHitsSegment3" runat="server" Width="10px" Height="10px" BackColor="#62B22A" Visible="false" AlternateText="" /> <asp:Label ID="lblHitsSegment3" runat="server" Visible="false" /></div>
    <div><asp:Image ID="imgHitsSegment4" runat="server" Width="10px" Height="10px" BackColor="#9B26AE" Visible="false" AlternateText="" /> <asp:Label ID="lblHitsSegment4" runat="server" Visible="false" /></div>
    <div><asp:Image ID="imgHitsSegment5" runat="server" Width="10px" Height="10px" BackColor="#103D83" Visible="false" AlternateText="" /> <asp:Label ID="lblHitsSegment5" runat="server" Visible="false" /></div>
</div>
<div class="enlarge"><a href="DashboardWidgetLoader.aspx?control=TopCategoriesByHits.ascx&amp;controlHeight=400&amp;controlWidth=600&amp;divName=MaxWindowDiv" target="_blank">Enlarge</a></div>
