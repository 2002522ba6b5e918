<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.QuarantineItems" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>LANDETRO WebMonitor</title>
    <link href="WebMonitor.css" rel="stylesheet" type="text/css" />
    <script type="text/javascript" src="WebMonitor.js"></script>
</head>
<body>
    <form id="form1" runat="server">
        <telerik:RadScriptManager ID="RadScriptManager1" runat="server" />
        <div class="title"><asp:Image ID="imgTitle" runat="server" AlternateText="" /> <asp:Label ID="lblTitle" runat="server" /></div>
        <asp:Label ID="lblDescription" runat="server" CssClass="description" />
        <div class="buttons">
            <asp:Button ID="btnDelete" runat="server" Text="Delete" OnClick="btnDelete_Click" />
            <asp:Button ID="btnApprove" runat="server" Text="Approve" OnClick="btnApprove_Click" />
        </div>
        <telerik:RadTabStrip ID="tabMain" runat="server" MultiPageID="RadMultiPage1">
            <Tabs>
                <telerik:RadTab Text="Download Control" PageViewID="RadPageView1" />
                <telerik:RadTab Text="Web Filtering" PageViewID="RadPageView2" />
                <telerik:RadTab Text="Virus Scanning" PageViewID="RadPageView3" />
            </Tabs>
        </telerik:RadTabStrip>
        <telerik:RadMultiPage ID="RadMultiPage1" runat="server">
            <telerik:RadPageView ID="RadPageView1" runat="server">
                <telerik:RadGrid ID="grdDownloadControlRules" runat="server" AutoGenerateColumns="false" OnItemCreated="grdDownloadControlRules_ItemEvent">
                    <MasterTableView DataKeyNames="ID">
                        <Columns>
                            <telerik:GridTemplateColumn UniqueName="Select">
                                <HeaderTemplate><asp:CheckBox ID="chkColumnDC" runat="server" AutoPostBack="true" OnCheckedChanged="chkColumnDC_CheckedChanged" /></HeaderTemplate>
                                <ItemTemplate><asp:CheckBox ID="chkRow" runat="server" /></ItemTemplate>
                            </telerik:GridTemplateColumn>
                            <telerik:GridBoundColumn UniqueName="ID" HeaderText="ID" DataField="ID" />
                            <telerik:GridBoundColumn UniqueName="IPUser" HeaderText="User" DataField="IPUser" />
                            <telerik:GridBoundColumn UniqueName="URL" HeaderText="URL" DataField="URL" />
                            <telerik:GridBoundColumn UniqueName="Reason" HeaderText="Reason" DataField="Reason" />
                            <telerik:GridBoundColumn UniqueName="Time" HeaderText="Quarantined" DataField="Time" />
                            <telerik:GridTemplateColumn UniqueName="Details">
                                <ItemTemplate><asp:ImageButton ID="imgDetails" runat="server" ImageUrl="images/information16.gif" AlternateText="Details" OnClientClick='<%# string.Format("location.href={0}QuarantineDetails.aspx?ID={1}&tabid=0{0}; return false;", (char)39, Eval("ID")) %>' /></ItemTemplate>
                            </telerik:GridTemplateColumn>
                        </Columns>
                    </MasterTableView>
                </telerik:RadGrid>
                <div class="paging">
                    <asp:LinkButton ID="btnFirst_DC" runat="server" Text="First" OnClick="btnFirst_DC_Click" />
                    <asp:LinkButton ID="btnPrevious_DC" runat="server" Text="Previous" OnClick="btnPrevious_DC_Click" />
                    <asp:Label ID="lblFooter_DC" runat="server" />
                    <asp:LinkButton ID="btnNext_DC" runat="server" Text="Next" OnClick="btnNext_DC_Click" />
                    <asp:LinkButton ID="btnLast_DC" runat="server" Text="Last" OnClick="btnLast_DC_Click" />
                    <asp:TextBox ID="txtCurrentPage_DC" runat="server" Columns="4" />
                    <asp:Button ID="btnGo_DC" runat="server" Text="Go" OnClick="btnGo_DC_Click" />
                </div>
                <asp:Button ID="btnDeleteAllDC" runat="server" Text="Delete All" OnClick="btnDeleteAllDC_Click" />
                <asp:Button ID="btnApproveAllDC" runat="server" Text="Approve All" OnClick="btnApproveAllDC_Click" />
            </telerik:RadPageView>
            <telerik:RadPageView ID="RadPageView2" runat="server">
                <telerik:RadGrid ID="grdWebFilteringRules" runat="server" AutoGenerateColumns="false" OnItemCreated="grdWebFilteringRules_ItemEvent">
                    <MasterTableView DataKeyNames="ID">
                        <Columns>
                            <telerik:GridTemplateColumn UniqueName="Select">
                                <HeaderTemplate><asp:CheckBox ID="chkColumnWF" runat="server" AutoPostBack="true" OnCheckedChanged="chkColumnWF_CheckedChanged" /></HeaderTemplate>
                                <ItemTemplate><asp:CheckBox ID="chkRow" runat="server" /></ItemTemplate>
                            </telerik:GridTemplateColumn>
                            <telerik:GridBoundColumn UniqueName="ID" HeaderText="ID" DataField="ID" />
                            <telerik:GridBoundColumn UniqueName="IPUser" HeaderText="User" DataField="IPUser" />
                            <telerik:GridBoundColumn UniqueName="URL" HeaderText="URL" DataField="URL" />
                            <telerik:GridBoundColumn UniqueName="Reason" HeaderText="Reason" DataField="Reason" />
                            <telerik:GridBoundColumn UniqueName="Time" HeaderText="Quarantined" DataField="Time" />
                            <telerik:GridTemplateColumn UniqueName="Details">
                                <ItemTemplate><asp:ImageButton ID="imgDetails" runat="server" ImageUrl="images/information16.gif" AlternateText="Details" OnClientClick='<%# string.Format("location.href={0}QuarantineDetails.aspx?ID={1}&tabid=1{0}; return false;", (char)39, Eval("ID")) %>' /></ItemTemplate>
                            </telerik:GridTemplateColumn>
                        </Columns>
                    </MasterTableView>
                </telerik:RadGrid>
                <div class="paging">
                    <asp:LinkButton ID="btnFirst_WF" runat="server" Text="First" OnClick="btnFirst_WF_Click" />
                    <asp:LinkButton ID="btnPrevious_WF" runat="server" Text="Previous" OnClick="btnPrevious_WF_Click" />
                    <asp:Label ID="lblFooter_WF" runat="server" />
                    <asp:LinkButton ID="btnNext_WF" runat="server" Text="Next" OnClick="btnNext_WF_Click" />
                    <asp:LinkButton ID="btnLast_WF" runat="server" Text="Last" OnClick="btnLast_WF_Click" />
                    <asp:TextBox ID="txtCurrentPage_WF" runat="server" Columns="4" />
                    <asp:Button ID="btnGo_WF" runat="server" Text="Go" OnClick="btnGo_WF_Click" />
                </div>
                <asp:Button ID="btnDeleteAllWF" runat="server" Text="Delete All" OnClick="btnDeleteAllWF_Click" />
                <asp:Button ID="btnApproveAllWF" runat="server" Text="Approve All" OnClick="btnApproveAllWF_Click" />
            </telerik:RadPageView>
            <telerik:RadPageView ID="RadPageView3" runat="server">
                <telerik:RadGrid ID="grdVirusScanningRules" runat="server" AutoGenerateColumns="false" OnItemCreated="grdVirusScanningRules_ItemEvent">
                    <MasterTableView DataKeyNames="ID">
                        <Columns>
                            <telerik:GridTemplateColumn UniqueName="Select">
                                <HeaderTemplate><asp:CheckBox ID="chkColumnVS" runat="server" AutoPostBack="true" OnCheckedChanged="chkColumnVS_CheckedChanged" /></HeaderTemplate>
                                <ItemTemplate><asp:CheckBox ID="chkRow" runat="server" /></ItemTemplate>
                            </telerik:GridTemplateColumn>
                            <telerik:GridBoundColumn UniqueName="ID" HeaderText="ID" DataField="ID" />
                            <telerik:GridBoundColumn UniqueName="IPUser" HeaderText="User" DataField="IPUser" />
                            <telerik:GridBoundColumn UniqueName="URL" HeaderText="URL" DataField="URL" />
                            <telerik:GridBoundColumn UniqueName="Reason" HeaderText="Reason" DataField="Reason" />
                            <telerik:GridBoundColumn UniqueName="Time" HeaderText="Quarantined" DataField="Time" />
                            <telerik:GridTemplateColumn UniqueName="Details">
                                <ItemTemplate><asp:ImageButton ID="imgDetails" runat="server" ImageUrl="images/information16.gif" AlternateText="Details" OnClientClick='<%# string.Format("location.href={0}QuarantineDetails.aspx?ID={1}&tabid=2{0}; return false;", (char)39, Eval("ID")) %>' /></ItemTemplate>
                            </telerik:GridTemplateColumn>
                        </Columns>
                    </MasterTableView>
                </telerik:RadGrid>
                <div class="paging">
                    <asp:LinkButton ID="btnFirst_VS" runat="server" Text="First" OnClick="btnFirst_VS_Click" />
                    <asp:LinkButton ID="btnPrevious_VS" runat="server" Text="Previous" OnClick="btnPrevious_VS_Click" />
                    <asp:Label ID="lblFooter_VS" runat="server" />
                    <asp:LinkButton ID="btnNext_VS" runat="server" Text="Next" OnClick="btnNext_VS_Click" />
                    <asp:LinkButton ID="btnLast_VS" runat="server" Text="Last" OnClick="btnLast_VS_Click" />
                    <asp:TextBox ID="txtCurrentPage_VS" runat="server" Columns="4" />
                    <asp:Button ID="btnGo_VS" runat="server" Text="Go" OnClick="btnGo_VS_Click" />
                </div>
                <asp:Button ID="btnDeleteAllVS" runat="server" Text="Delete All" OnClick="btnDeleteAllVS_Click" />
            </telerik:RadPageView>
        </telerik:RadMultiPage>
    </form>
</body>
</html>
