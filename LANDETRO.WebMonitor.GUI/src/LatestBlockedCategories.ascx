<%@ Control Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.LatestBlockedCategories" %>
<telerik:RadGrid ID="gridLatestBlockedRequests" runat="server" AutoGenerateColumns="false">
    <MasterTableView>
        <Columns>
            <telerik:GridBoundColumn UniqueName="UserName" HeaderText="User" DataField="UserName" />
            <telerik:GridBoundColumn UniqueName="FromIp" HeaderText="IP Address" DataField="FromIp" />
            <telerik:GridBoundColumn UniqueName="BlockReason" HeaderText="Category" DataField="BlockReason" />
            <telerik:GridBoundColumn UniqueName="TimeBlocked" HeaderText="Time" DataField="TimeBlocked" DataFormatString="{0:HH:mm:ss}" />
        </Columns>
    </MasterTableView>
</telerik:RadGrid>
<div class="enlarge"><a href="DashboardWidgetLoader.aspx?control=LatestBlockedCategories.ascx&amp;controlHeight=400&amp;controlWidth=900&amp;divName=MaxWindowDiv" target="_blank">Enlarge</a></div>
