<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.Licensing" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <title>LANDETRO WebMonitor</title>
    <link href="WebMonitor.css" rel="stylesheet" type="text/css" />
    <script type="text/javascript" src="WebMonitor.js"></script>
</head>
<body>
    <form id="form1" runat="server">
        <telerik:RadScriptManager ID="RadScriptManager1" runat="server" />
        <telerik:RadAjaxManager ID="RadAjaxManager" runat="server" />
        <div class="pageheader">
            <asp:Label ID="lblTitle" runat="server" CssClass="title" Text="Licensing" />
            <asp:Button ID="btnSave" runat="server" CssClass="button" Text="Save" OnClick="btnSave_Click" />
            <asp:Button ID="btnCancel" runat="server" CssClass="button" Text="Cancel" OnClick="btnCancel_Click" />
        </div>
        <asp:Label ID="Label1" runat="server" CssClass="description" />
        <table>
            <tr>
                <td><asp:Label ID="Label5" runat="server" Text="License Key:" /></td>
                <td>
                    <asp:TextBox ID="txtLicenseKey" runat="server" CssClass="editbox" Width="300px" />
                    <asp:Image ID="imgInvalid" runat="server" ImageUrl="images/actionblock16.gif" AlternateText="" Visible="false" />
                    <asp:Label ID="lblInvalid" runat="server" Text="Invalid license key" Visible="false" />
                    <asp:Button ID="btnVerify" runat="server" CssClass="button" Text="Verify" OnClick="btnVerify_Click" />
                </td>
            </tr>
        </table>
        <asp:Panel ID="pnlValid" runat="server">
            <table>
                <tr><td><asp:Label ID="lblLicenseStatusLabel" runat="server" Text="License Status:" /></td><td><asp:Label ID="lblLicenseStatus" runat="server" /></td></tr>
                <tr><td><asp:Label ID="lblMaintenanceAgreementLabel" runat="server" Text="Maintenance Agreement:" /></td><td><asp:Label ID="lblMaintenanceAgreement" runat="server" /></td></tr>
                <tr><td><asp:Label ID="lblLicencedUsersLabel" runat="server" Text="Licensed Users:" /></td><td><asp:Label ID="lblLicencedUsers" runat="server" /></td></tr>
                <tr><td><asp:Label ID="lblDetectedUsersLabel" runat="server" Text="Detected Users:" /></td><td><asp:Label ID="lblDetectedUsers" runat="server" /></td></tr>
                <tr><td><asp:Label ID="lblStatisticsLabel" runat="server" Text="Statistics:" /></td><td><asp:Label ID="lblStatistics" runat="server" /></td></tr>
            </table>
        </asp:Panel>
        <asp:Panel ID="pnlNagButtons" runat="server">
            <asp:ImageButton ID="btnExtendEval" runat="server" ImageUrl="images/extendevaluation.gif" AlternateText="Extend Evaluation" OnClick="btnExtendEval_Click" />
            <asp:ImageButton ID="btnBuyNow" runat="server" ImageUrl="images/buynow.gif" AlternateText="Buy Now" OnClick="btnBuyNow_Click" />
        </asp:Panel>
        <asp:Panel ID="pnlEvaluation" runat="server" Visible="false">
            <asp:Label ID="lblEvaluation" runat="server" />
        </asp:Panel>
    </form>
</body>
</html>
