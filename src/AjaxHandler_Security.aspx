<%@ Page Language="C#" Inherits="CMSModules_AjaxHelper_AjaxHandler_Security" %>
<%@ Register Src="AjaxHelper_CMSFormControls_Sites_SiteSelector.ascx" TagPrefix="ah" TagName="SiteSelector" %>
<%@ Register Src="AjaxHelper_CMSAdminControls_UI_UniSelector_UniSelector.ascx" TagPrefix="ah" TagName="UniSelector" %>
<html>
<head><title>Handler security</title></head>
<body>
    <form runat="server">
        <asp:PlaceHolder ID="plcSites" runat="server" Visible="false">
            <cms:LocalizedLabel ID="lblSelectSite" runat="server" Text="Site:" />
            <ah:SiteSelector ID="siteSelector" runat="server" />
        </asp:PlaceHolder>
        <cms:MessagesPlaceHolder ID="plcMessages" runat="server" />
        <cms:CMSRadioButtonList ID="rblPublic" runat="server" AutoPostBack="true" OnSelectedIndexChanged="rblPublic_SelectedIndexChanged">
            <asp:ListItem Text="Public" Value="true" />
            <asp:ListItem Text="Only the selected roles" Value="false" />
        </cms:CMSRadioButtonList>
        <asp:Panel ID="pnlRoles" runat="server">
            <span id="spanHint" runat="server"></span>
            <ah:UniSelector ID="usRoles" runat="server" OnOnSelectionChanged="usRoles_OnSelectionChanged" />
        </asp:Panel>
    </form>
</body>
</html>
