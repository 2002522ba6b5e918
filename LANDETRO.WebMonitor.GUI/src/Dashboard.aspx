<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.Dashboard" %>
<!DOCTYPE html>
<html>
<head id="HeadLANDETRO" runat="server">
    <title>LANDETRO WebMonitor</title>
    <link href="WebMonitor.css" rel="stylesheet" type="text/css" />
    <script type="text/javascript" src="WebMonitor.js"></script>
    <script type="text/javascript">
        var timeoutID;
        // The refresh timer's target: a post-back of the hidden Button1 reloads the figures.
        function RefreshPage() { document.getElementById('Button1').click(); }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <telerik:RadScriptManager ID="RadScriptManager1" runat="server" />
        <div class="title"><img src="images/dashboard16.gif" alt="" /> Dashboard</div>
        <table class="status">
            <tr><td><asp:Label ID="Label4" runat="server" Text="Web security:" /></td>
                <td><asp:Image ID="imgWebSecurityStatus" runat="server" ImageUrl="images/inactive.gif" AlternateText="" /> <asp:Label ID="txtWebSecurityStatus" runat="server" /></td></tr>
            <tr><td><asp:Label ID="Label23" runat="server" Text="Web filtering:" /></td>
                <td><asp:Image ID="imgWebFilterStatus" runat="server" ImageUrl="images/inactive.gif" AlternateText="" /> <asp:Label ID="txtWebFilterStatus" runat="server" /></td></tr>
        </table>
        <p>
            <asp:CheckBox ID="chkbxAutoRefresh" runat="server" Text="Auto refresh" AutoPostBack="true" OnCheckedChanged="chkbxAutoRefresh_CheckedChanged" />
            <asp:Label ID="Label6" runat="server" Text="Refresh every" />
            <asp:TextBox ID="txtRefreshTime" runat="server" Visible="false" />
            <asp:DropDownList ID="cmbRefreshTime" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cmbRefreshTime_SelectedIndexChanged" />
            <asp:Label ID="Label12" runat="server" Text="seconds" />
        </p>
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
        <h3>Hits and bandwidth today</h3>
        <telerik:RadChart ID="ChartHitsBandwidth" runat="server" Width="600px" Height="220px">
            <Series><telerik:ChartSeries Name="Hits" /><telerik:ChartSeries Name="Bandwidth" /></Series>
        </telerik:RadChart>
        <telerik:RadTabStrip ID="RadTabStrip1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
            <Tabs>
                <telerik:RadTab Text="Hits" PageViewID="RadPageView1" />
                <telerik:RadTab Text="Bandwidth" PageViewID="RadPageView2" />
            </Tabs>
        </telerik:RadTabStrip>
        <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
            <telerik:RadPageView ID="RadPageView1" runat="server">
                <telerik:RadChart ID="ChartTotalHits" runat="server" Width="600px" Height="220px">
                    <Series><telerik:ChartSeries Name="Hits" /></Series>
                </telerik:RadChart>
            </telerik:RadPageView>
            <telerik:RadPageView ID="RadPageView2" runat="server">
                <telerik:RadChart ID="ChartTotalBandwidth" runat="server" Width="600px" Height="220px">
                    <Series><telerik:ChartSeries Name="Bandwidth" /></Series>
                </telerik:RadChart>
            </telerik:RadPageView>
        </telerik:RadMultiPage>
        <asp:Panel ID="pnlFreeWareMin" runat="server" Visible="false">
            <asp:Label ID="Label14" runat="server" Text="Top categories" />
            <asp:ImageButton ID="btnFWMaximize" runat="server" ImageUrl="images/downarrow16.gif" AlternateText="Show" OnClick="btnFWMaximize_Click" />
        </asp:Panel>
        <asp:Panel ID="pnlMinimize" runat="server" Visible="false">
            <asp:Label ID="Label5" runat="server" Text="Top categories" />
            <asp:ImageButton ID="btnMaximize" runat="server" ImageUrl="images/downarrow16.gif" AlternateText="Show" OnClick="btnMaximize_Click" />
        </asp:Panel>
        <asp:Panel ID="pnlFreeWareMax" runat="server" Visible="false">
            <telerik:RadTabStrip ID="RadTabStrip3" runat="server" MultiPageID="RadMultiPage3" SelectedIndex="0">
                <Tabs>
                    <telerik:RadTab Text="Hits" PageViewID="RadPageView5" />
                    <telerik:RadTab Text="Bandwidth" PageViewID="RadPageView6" />
                </Tabs>
            </telerik:RadTabStrip>
            <telerik:RadMultiPage ID="RadMultiPage3" runat="server" SelectedIndex="0">
                <telerik:RadPageView ID="RadPageView5" runat="server"><asp:Image ID="Image2" runat="server" ImageUrl="images/license16.gif" AlternateText="Not available without a licence" /></telerik:RadPageView>
                <telerik:RadPageView ID="RadPageView6" runat="server"><asp:Image ID="Image1" runat="server" ImageUrl="images/license16.gif" AlternateText="Not available without a licence" /></telerik:RadPageView>
            </telerik:RadMultiPage>
            <asp:Label ID="Label31" runat="server" Text="Top categories are shown with a valid licence." />
            <asp:ImageButton ID="btnFWMinimize" runat="server" ImageUrl="images/uparrow16.gif" AlternateText="Hide" OnClick="btnFWMinimize_Click" />
            <asp:Image ID="imgFWdb3" runat="server" ImageUrl="images/license16.gif" AlternateText="" />
        </asp:Panel>
        <asp:Panel ID="pnlMaximize" runat="server" Visible="false">
            <telerik:RadTabStrip ID="RadTabStrip2" runat="server" MultiPageID="RadMultiPage2" SelectedIndex="0">
                <Tabs>
                    <telerik:RadTab Text="Top categories (hits)" PageViewID="RadPageView3" />
                    <telerik:RadTab Text="Top categories (bandwidth)" PageViewID="RadPageView4" />
                </Tabs>
            </telerik:RadTabStrip>
            <telerik:RadMultiPage ID="RadMultiPage2" runat="server" SelectedIndex="0">
                <telerik:RadPageView ID="RadPageView3" runat="server">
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
                </telerik:RadPageView>
                <telerik:RadPageView ID="RadPageView4" runat="server">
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
                </telerik:RadPageView>
            </telerik:RadMultiPage>
            <asp:Label ID="Label1" runat="server" Text="Top categories" />
            <asp:ImageButton ID="btnMinimize" runat="server" ImageUrl="images/uparrow16.gif" AlternateText="Hide" OnClick="btnMinimize_Click" />
        </asp:Panel>
        <h3>Top blocked categories</h3>
        <telerik:RadChart ID="ChartBlockedCats" runat="server" Width="600px" Height="220px">
            <Series><telerik:ChartSeries Name="Blocked" /></Series>
        </telerik:RadChart>
        <asp:Label ID="Label2" runat="server" CssClass="subtitle" Text="Last blocked requests" />
        <telerik:RadGrid ID="gridLatestBlockedRequests" runat="server" AutoGenerateColumns="false">
            <MasterTableView>
                <Columns>
                    <telerik:GridBoundColumn UniqueName="User" HeaderText="User" DataField="User" />
                    <telerik:GridBoundColumn UniqueName="IP" HeaderText="IP Address" DataField="IP" />
                    <telerik:GridBoundColumn UniqueName="Category" HeaderText="Category" DataField="Category" />
                    <telerik:GridBoundColumn UniqueName="Time" HeaderText="Time" DataField="Time" />
                </Columns>
            </MasterTableView>
        </telerik:RadGrid>
        <asp:Label ID="Label24" runat="server" CssClass="subtitle" Text="Last blocked security threats" />
        <telerik:RadGrid ID="gridLatestBlockedThreats" runat="server" AutoGenerateColumns="false">
            <MasterTableView>
                <Columns>
                    <telerik:GridBoundColumn UniqueName="User" HeaderText="User" DataField="User" />
                    <telerik:GridBoundColumn UniqueName="IP" HeaderText="IP Address" DataField="IP" />
                    <telerik:GridBoundColumn UniqueName="Threat" HeaderText="Threat / Virus" DataField="Threat/Virus" />
                    <telerik:GridBoundColumn UniqueName="Time" HeaderText="Time" DataField="Time" />
                </Columns>
            </MasterTableView>
        </telerik:RadGrid>
        <asp:HiddenField ID="hiddenTime" runat="server" />
        <telerik:RadAjaxManager ID="RadAjaxManager" runat="server" />
        <asp:Button ID="Button1" runat="server" Text="Refresh" OnClick="Button1_Click" style="display:none" />
    </form>
</body>
</html>
