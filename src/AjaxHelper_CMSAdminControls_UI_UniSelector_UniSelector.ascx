<%@ Control Language="C#" Inherits="AjaxHelper_CMSAdminControls_UI_UniSelector_UniSelector" %>
<asp:CheckBoxList ID="cblItems" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cblItems_SelectedIndexChanged" />
