<%@ Control Language="C#" Inherits="CMSModules_AjaxHelper_AjaxHandlerTypeFilter" %>
<cms:CMSDropDownList ID="drpType" runat="server">
    <asp:ListItem Text="(all)" Value="" />
    <asp:ListItem Text="SQL" Value="SQL" />
    <asp:ListItem Text="Macro" Value="Macro" />
</cms:CMSDropDownList>
