<%@ Control Language="C#" Inherits="AjaxHelper_CMSAdminControls_UI_PageElements_BreadCrumbs" %>
<%@ Register Src="AjaxHelper_CMSAdminControls_UI_PageElements_Help.ascx" TagPrefix="ah" TagName="Help" %>
<asp:Panel ID="pnlBreadCrumbs" runat="server" CssClass="breadcrumbs">
    <asp:PlaceHolder ID="plcBreadcrumbs" runat="server" />
    <ah:Help ID="helpBreadcrumbs" runat="server" />
</asp:Panel>
