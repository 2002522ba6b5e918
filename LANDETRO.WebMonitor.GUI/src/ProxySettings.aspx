<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.ProxySettings" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <title>LANDETRO WebMonitor</title>
    <link href="WebMonitor.css" rel="stylesheet" type="text/css" />
    <script type="text/javascript" src="WebMonitor.js"></script>
</head>
<body>
    <form id="form1" runat="server">
        <telerik:RadStyleSheetManager ID="RadStyleSheetManager1" runat="server" />
        <telerik:RadScriptManager ID="RadScriptManager1" runat="server" />
        <telerik:RadCodeBlock ID="RadCodeBlock2" runat="server">
            <script type="text/javascript">
                // The chained proxy test's answer, shown beside the test button.
                function DisplayMBPC(text) { DisplayMessageBox('MBPC', text); HideMessageBox('WBPC'); }
                function DisplayWBPC(text) { DisplayMessageBox('WBPC', text); HideMessageBox('MBPC'); }
                // HTTPS inspection ticked or not: the HTTPS options follow it before the page is saved.
                function EnableHttps() {
                    var on = document.getElementById('chkbxHTTPSScanning').checked;
                    var ids = ['chkBlockUnvalidCert', 'chkbxBlockExpCert', 'chkWarningPage', 'txtCertExpDays', 'chkCertRevocation', 'rdbtnCert', 'rdbtnPfx', 'btnCreateImpCert', 'btnExportCert'];
                    for (var i = 0; i < ids.length; i++) {
                        var element = document.getElementById(ids[i]);
                        if (element) { element.disabled = !on; }
                    }
                }
                // The HTTPS inspection wizard in its window.
                function OpenWizard() {
                    var wnd = document.getElementById('wndCertificateWizard');
                    wnd.getElementsByTagName('iframe')[0].src = 'CertificateWizard.aspx';
                    wnd.style.display = 'block';
                }
            </script>
        </telerik:RadCodeBlock>
        <telerik:RadWindowManager ID="RadWindowManager1" runat="server">
            <Windows>
                <telerik:RadWindow ID="wndCertificateWizard" runat="server" NavigateUrl="about:blank" Width="620px" Height="440px" CssClass="popupwindow" />
            </Windows>
        </telerik:RadWindowManager>
        <telerik:RadAjaxManager ID="RadAjaxManager" runat="server" OnAjaxRequest="RadAjaxManager_AjaxRequest" />
        <div class="pageheader">
            <asp:Label ID="lblTitle" runat="server" CssClass="title" Text="Proxy Settings" />
            <asp:Button ID="btnSave" runat="server" CssClass="button" Text="Save" OnClick="btnSave_Click" />
            <asp:Button ID="btnCancel" runat="server" CssClass="button" Text="Cancel" OnClick="btnCancel_Click" />
        </div>
        <asp:Label ID="lblDescription" runat="server" CssClass="description" Text="The proxy's listener, authentication, chained proxy, cache and HTTPS inspection." />
        <telerik:RadTabStrip ID="tabMain" runat="server" MultiPageID="RadMultiPage1">
            <Tabs>
                <telerik:RadTab Text="Proxy" PageViewID="RadPageView1" />
                <telerik:RadTab Text="Cache" PageViewID="RadPageView2" />
                <telerik:RadTab Text="HTTPS Inspection" PageViewID="RadPageView3" />
            </Tabs>
        </telerik:RadTabStrip>
        <telerik:RadMultiPage ID="RadMultiPage1" runat="server">
            <telerik:RadPageView ID="RadPageView1" runat="server">
                <fieldset>
                    <legend><asp:Label ID="Label14" runat="server" Text="Listener" /></legend>
                    <asp:Label ID="Label15" runat="server" Text="The proxy listens for client requests on:" />
                    <table>
                        <tr><td><asp:Label ID="Label1" runat="server" Text="Interface:" /></td><td><asp:DropDownList ID="cmbInterface" runat="server" /></td></tr>
                        <tr><td><asp:Label ID="Label2" runat="server" Text="Port:" /></td><td><asp:TextBox ID="txtPort" runat="server" CssClass="editbox" Columns="6" /></td></tr>
                    </table>
                    <asp:CheckBox ID="chkbxListen" runat="server" CssClass="checkbox" Text="Listen on all interfaces" AutoPostBack="true" OnCheckedChanged="chkbxListen_CheckedChanged" />
                </fieldset>
                <fieldset>
                    <legend>WPAD</legend>
                    <asp:CheckBox ID="chkbxWpad" runat="server" CssClass="checkbox" Text="Serve the proxy's address through WPAD" AutoPostBack="true" OnCheckedChanged="chkbxWpad_CheckedChanged" />
                    <div>
                        <asp:RadioButton ID="rdbtnWPADIP" runat="server" GroupName="WPAD" Text="Publish the proxy by IP address" />
                        <asp:RadioButton ID="rdbtnWPADHost" runat="server" GroupName="WPAD" Text="Publish the proxy by host name" />
                    </div>
                    <asp:Label ID="Label3" runat="server" Text="WPAD server:" /><asp:TextBox ID="txtWpad" runat="server" CssClass="editbox" />
                    <asp:Label ID="lblNote" runat="server" CssClass="description" Text="NOTE: WPAD is served on TCP port 80." />
                </fieldset>
                <fieldset>
                    <legend><asp:Label ID="Label6" runat="server" Text="Authentication" /></legend>
                    <asp:Label ID="Label7" runat="server" Text="How clients authenticate to the proxy:" />
                    <div><asp:CheckBox ID="chkbxNoAuth" runat="server" CssClass="checkbox" Text="No authentication" AutoPostBack="true" OnCheckedChanged="chkbxNoAuth_CheckedChanged" /></div>
                    <div>
                        <asp:RadioButton ID="rdbtnBasicAuth" runat="server" GroupName="Authentication" Text="Basic" />
                        <asp:RadioButton ID="rdbtnIntegratedAuth" runat="server" GroupName="Authentication" Text="Integrated" />
                    </div>
                    <asp:Label ID="lblIntegAuthNote" runat="server" style="display:none" Text="NOTE: Integrated authentication is not available while the network access model is Guest only." />
                    <div><asp:CheckBox ID="chkbxDomainAuth" runat="server" CssClass="checkbox" Text="Default domain" AutoPostBack="true" OnCheckedChanged="chkbxDomainAuth_CheckedChanged" />
                        <asp:Label ID="Label4" runat="server" Text="Domain:" /><asp:TextBox ID="txtDomainName" runat="server" CssClass="editbox" /></div>
                    <input id="btnExcepts" runat="server" type="button" class="button" value="Exceptions..." onclick="DisplayPopup('exceptPopupMask', 'exceptPopupShadow', 'exceptPopupWindow');" />
                    <asp:Label ID="lblMoreInformation" runat="server" Text="Clients at these IP addresses are not asked to authenticate." />
                </fieldset>
                <fieldset>
                    <legend><asp:Label ID="Label5" runat="server" Text="Chained Proxy" /></legend>
                    <asp:CheckBox ID="chkChainedProxy" runat="server" CssClass="checkbox" Text="Forward requests to an upstream proxy" AutoPostBack="true" OnCheckedChanged="chkChainedProxy_CheckedChanged" />
                    <table>
                        <tr><td><asp:Label ID="lblAddress" runat="server" Text="Address:" /></td><td><asp:TextBox ID="txtChainedAddress" runat="server" CssClass="editbox" /></td>
                            <td><asp:Label ID="lblPort" runat="server" Text="Port:" /></td><td><asp:TextBox ID="txtChainedPort" runat="server" CssClass="editbox" Columns="6" /></td></tr>
                        <tr><td colspan="4"><asp:Label ID="Label11" runat="server" Text="Credentials" /> <asp:Label ID="Label12" runat="server" Text="User name:" />
                            <asp:TextBox ID="txtChainedUsername" runat="server" CssClass="editbox" />
                            <asp:Label ID="Label13" runat="server" Text="Password:" /><asp:TextBox ID="txtChainedPassword" runat="server" CssClass="editbox" TextMode="Password" /></td></tr>
                    </table>
                    <asp:Button ID="btnTestChaining" runat="server" CssClass="button" Text="Test" OnClick="btnTestChaining_Click" />
                    <asp:Label ID="Label10" runat="server" Text="Tests the upstream proxy with the address and port above." />
                </fieldset>
            </telerik:RadPageView>
            <telerik:RadPageView ID="RadPageView2" runat="server">
                <fieldset>
                    <legend><asp:Label ID="Label16" runat="server" Text="Cache" /></legend>
                    <asp:Label ID="Label17" runat="server" Text="Keeps copies of fetched pages to answer later requests." />
                    <div><asp:CheckBox ID="chkCache" runat="server" CssClass="checkbox" Text="" /><asp:Label ID="Label53" runat="server" Text="Enable caching" /></div>
                    <asp:Label ID="Label18" runat="server" Text="" /><asp:Label ID="Label19" runat="server" Text="" />
                    <table>
                        <tr><td><asp:Label ID="Label22" runat="server" Text="Cache size limit:" /></td><td><asp:TextBox ID="txtCacheSizeLimt" runat="server" CssClass="editbox" Columns="10" /><asp:Label ID="Label23" runat="server" Text="KB" /></td></tr>
                        <tr><td><asp:Label ID="Label20" runat="server" Text="" /><asp:Label ID="Label21" runat="server" Text="" /><asp:Label ID="Label24" runat="server" Text="Cache storage path:" /></td><td><asp:TextBox ID="txtCachePath" runat="server" CssClass="editbox" Width="300px" /></td></tr>
                    </table>
                </fieldset>
            </telerik:RadPageView>
            <telerik:RadPageView ID="RadPageView3" runat="server">
                <fieldset>
                    <legend><asp:Label ID="Label44" runat="server" Text="HTTPS Inspection Wizard" /></legend>
                    <asp:Label ID="Label45" runat="server" Text="The wizard sets up HTTPS inspection step by step:" />
                    <asp:Label ID="Label46" runat="server" Text="certificate, notification and checks." />
                    <asp:Label ID="Label47" runat="server" Text="" />
                    <input id="btnWizard" runat="server" type="button" class="button" value="Run Wizard" onclick="OpenWizard();" />
                </fieldset>
                <fieldset>
                    <legend><asp:Label ID="Label25" runat="server" Text="HTTPS Inspection" /></legend>
                    <asp:Label ID="Label26" runat="server" Text="Decrypts and scans HTTPS traffic with the certificate below." />
                    <div><asp:CheckBox ID="chkbxHTTPSScanning" runat="server" CssClass="checkbox" Text="Enable HTTPS inspection" OnCheckedChanged="chkbxHTTPSScanning_CheckedChanged" /></div>
                    <div id="lblCertReqDiv" style="display:none"><asp:Label ID="lblCertReqError" runat="server" CssClass="error" Text="A certificate must be created or imported before HTTPS inspection can be used." /></div>
                    <asp:Label ID="Label50" runat="server" Text="" /><asp:Label ID="Label51" runat="server" Text="" />
                    <div><asp:Label ID="Label48" runat="server" Text="Notification" /> <asp:Label ID="Label49" runat="server" Text="" />
                        <asp:CheckBox ID="chkWarningPage" runat="server" CssClass="checkbox" Text="" /><asp:Label ID="Label35" runat="server" Text="Show users a page telling them HTTPS traffic is inspected" /></div>
                </fieldset>
                <fieldset>
                    <legend><asp:Label ID="Label27" runat="server" Text="Certificate" /></legend>
                    <asp:Button ID="btnCreateImpCert" runat="server" CssClass="button" Text="Create / Import..." OnClientClick="document.getElementById('txtNewCertName').focus(); return false;" />
                    <div><asp:Label ID="Label43" runat="server" Text="Current certificate:" /></div>
                    <div><asp:Label ID="lblIssuedby" runat="server" /></div>
                    <div><asp:Label ID="lblValidStart" runat="server" /></div>
                    <div><asp:Label ID="lblExpires" runat="server" /></div>
                    <asp:Label ID="Label33" runat="server" Text="" /><asp:Label ID="Label34" runat="server" Text="" />
                    <div><asp:Label ID="Label52" runat="server" Text="Export the certificate as" /> <asp:Label ID="Label42" runat="server" Text="" />
                        <asp:RadioButton ID="rdbtnPfx" runat="server" GroupName="ExportType" Text="PFX (with private key)" Checked="true" />
                        <asp:RadioButton ID="rdbtnCert" runat="server" GroupName="ExportType" Text="CER (certificate only)" />
                        <asp:Button ID="btnExportCert" runat="server" CssClass="button" Text="Export" OnClick="btnExportCert_Click" /></div>
                </fieldset>
                <fieldset>
                    <legend><asp:Label ID="Label38" runat="server" Text="Certificate Checks" /></legend>
                    <asp:Label ID="Label39" runat="server" Text="Sites whose certificates fail these checks are blocked:" />
                    <div><asp:CheckBox ID="chkBlockUnvalidCert" runat="server" CssClass="checkbox" Text="" /><asp:Label ID="Label31" runat="server" Text="Block certificates that are not yet valid" /></div>
                    <div><asp:Label ID="Label32" runat="server" Text="" /><asp:CheckBox ID="chkbxBlockExpCert" runat="server" CssClass="checkbox" Text="Block expired certificates" />
                        <asp:Label ID="lblCertExpDaysDesc" runat="server" Text="accepted for" /><asp:TextBox ID="txtCertExpDays" runat="server" CssClass="editbox" Columns="4" /><asp:Label ID="lblCertExpDays" runat="server" Text="days after expiration" /></div>
                    <div><asp:Label ID="Label30" runat="server" Text="" /><asp:Label ID="Label37" runat="server" Text="" />
                        <asp:CheckBox ID="chkCertRevocation" runat="server" CssClass="checkbox" Text="" /><asp:Label ID="Label54" runat="server" Text="Check certificate revocation" /><asp:Label ID="Label55" runat="server" Text="" /></div>
                </fieldset>
                <fieldset id="certSection">
                    <legend><asp:Label ID="Label41" runat="server" Text="Create or Import a Certificate" /></legend>
                    <div><asp:RadioButton ID="rdbtnCreateCert" runat="server" GroupName="CertSource" Text="Create a new certificate" AutoPostBack="true" OnCheckedChanged="rdbtnCreateCert_CheckedChanged" /></div>
                    <table>
                        <tr><td><asp:Label ID="Label28" runat="server" Text="Name:" /></td><td><asp:TextBox ID="txtNewCertName" runat="server" CssClass="editbox" /></td></tr>
                        <tr><td><asp:Label ID="Label29" runat="server" Text="Expires on:" /></td><td><telerik:RadDatePicker ID="dtCertExpiration" runat="server" /></td></tr>
                    </table>
                    <div><asp:RadioButton ID="rdbtnImportCert" runat="server" GroupName="CertSource" Text="Import a certificate" AutoPostBack="true" OnCheckedChanged="rdbtnImportCert_CheckedChanged" /></div>
                    <table>
                        <tr><td><asp:Label ID="Label36" runat="server" Text="File:" /></td><td><telerik:RadUpload ID="radUploadCert" runat="server" /></td></tr>
                        <tr><td><asp:Label ID="Label40" runat="server" Text="Password:" /></td><td><asp:TextBox ID="txtCertPassword" runat="server" CssClass="editbox" TextMode="Password" /></td></tr>
                    </table>
                    <asp:CustomValidator ID="Customvalidator1" runat="server" Display="Dynamic" />
                    <asp:Button ID="btnUploadCert" runat="server" CssClass="button" Text="OK" OnClick="btnUploadCert_Click" />
                </fieldset>
            </telerik:RadPageView>
        </telerik:RadMultiPage>
        <div id="exceptPopupMask" class="popupmask" style="display:none"></div><div id="exceptPopupShadow" class="popupshadow" style="display:none"></div>
        <div id="exceptPopupWindow" class="popupwindow" style="display:none">
            <div class="popuptitle"><asp:Label ID="Label8" runat="server" Text="Authentication Exceptions" /></div>
            <asp:Label ID="Label9" runat="server" Text="IP address:" />
            <asp:TextBox ID="txtAuthIP" runat="server" CssClass="editbox" />
            <asp:Button ID="btnAddExcept" runat="server" CssClass="button" Text="Add" OnClick="btnAddExcept_Click" />
            <asp:Label ID="lblExceptListError" runat="server" CssClass="error" Visible="false" />
            <telerik:RadGrid ID="RadGridIPExceptionList" runat="server" AutoGenerateColumns="false" OnItemCreated="RadGridTempWhitelist_ItemEvent" OnItemCommand="RadGridTempWhitelist_ItemCommand" OnItemDataBound="RadGridTempWhitelist_ItemDataBound" OnDeleteCommand="RadGridTempWhitelist_DeleteCommand">
                <MasterTableView NoRecordsText="No exceptions.">
                    <Columns>
                        <telerik:GridBoundColumn UniqueName="Value" DataField="Value" HeaderText="IP Address" />
                        <telerik:GridTemplateColumn UniqueName="Delete">
                            <ItemTemplate><asp:ImageButton ID="imgRemove" runat="server" CommandName="Delete" ImageUrl="images/remove16.gif" AlternateText="Remove" /></ItemTemplate>
                        </telerik:GridTemplateColumn>
                    </Columns>
                </MasterTableView>
            </telerik:RadGrid>
            <input type="button" class="button" value="Close" onclick="HidePopup('exceptPopupMask', 'exceptPopupShadow', 'exceptPopupWindow', 'EXCEPTIONS');" />
            <div class="description">
                <asp:Label ID="authHelpTitle" runat="server" Text="Help" />
                <asp:Label ID="lblAuthHelp11" runat="server" Text="Add the IP address of each client that is not asked for credentials." />
                <asp:Label ID="lblAuthHelp2" runat="server" Text="" /><asp:Label ID="lblAuthHelp3" runat="server" Text="" />
            </div>
        </div>
        <div class="description">
            <asp:Label ID="cHelpTitle" runat="server" Text="" />
            <asp:Label ID="cHelp0" runat="server" Text="" /><asp:Label ID="cHelp1" runat="server" Text="" /><asp:Label ID="cHelp2" runat="server" Text="" /><asp:Label ID="cHelp3" runat="server" Text="" />
            <asp:Label ID="cHelp4" runat="server" Text="" /><asp:Label ID="cHelp5" runat="server" Text="" /><asp:Label ID="cHelp6" runat="server" Text="" /><asp:Label ID="cHelp7" runat="server" Text="" />
        </div>
        <telerik:RadCodeBlock ID="RadCodeBlock1" runat="server" />
        <asp:HiddenField ID="IsForceGuest" runat="server" />
        <asp:HiddenField ID="CertStatus" runat="server" />
    </form>
</body>
</html>
