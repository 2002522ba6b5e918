<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.Content" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <title>LANDETRO WebMonitor</title>
    <link href="WebMonitor.css" rel="stylesheet" type="text/css" />
    <script type="text/javascript" src="WebMonitor.js"></script>
    <%-- the tree's links open their pages in the content frame --%>
    <base target="ContentFrame2" />
</head>
<body>
    <form id="form1" runat="server" target="_self">
        <telerik:RadScriptManager ID="RadScriptManager1" runat="server" />
        <telerik:RadAjaxManager ID="RadAjaxManager" runat="server" />
        <div class="navigation">
            <telerik:RadTreeView ID="tvwMain" runat="server" />
        </div>
        <div id="ContentFrame1" class="contentarea">
            <iframe id="ContentFrame2" name="ContentFrame2" src="about:blank" frameborder="0"></iframe>
        </div>
        <div id="nagDivPopupMask" class="popupmask" style="display: none"></div>
        <div id="nagDivPopupShadow" class="popupshadow" style="display: none"></div>
        <div id="nagDivPopupWindow" class="popupwindow" style="display: none">
            <div class="popuptitle"><asp:Label ID="Label1" runat="server" Text="LANDETRO WebMonitor" /></div>
            <table>
                <tr>
                    <td valign="top" rowspan="5"><asp:Image ID="Image1" runat="server" ImageUrl="images/license16.gif" AlternateText="" /></td>
                    <td><b><asp:Label ID="lblPara1" runat="server" /></b></td>
                </tr>
                <tr id="lblPara15Row" runat="server">
                    <td><asp:Label ID="lblPara15" runat="server" /></td>
                </tr>
                <tr id="labelPara2Row" runat="server">
                    <td><asp:Label ID="lblPara2" runat="server" /></td>
                </tr>
                <tr>
                    <td><asp:Label ID="lblPara3" runat="server" /> <b><asp:Label ID="lblEvalPeriod" runat="server" /></b></td>
                </tr>
                <tr>
                    <td>
                        <asp:ImageButton ID="btnExtendEval" runat="server" ImageUrl="images/extendevaluation.gif" AlternateText="Extend Evaluation" OnClick="btnExtendEval_Click" />
                        <asp:ImageButton ID="btnBuyNow" runat="server" ImageUrl="images/buynow.gif" AlternateText="Buy Now" OnClick="btnBuyNow_Click" />
                        <a href="#" target="_self" onclick="HidePopup('nagDivPopupMask', 'nagDivPopupShadow', 'nagDivPopupWindow', 'NAGDIV'); return false;">Close</a>
                    </td>
                </tr>
            </table>
        </div>
    </form>
</body>
</html>
