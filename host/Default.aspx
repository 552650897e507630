<%@ Page Language="C#" %>
<%@ Import Namespace="CMS.FormEngine" %>
<%@ Register Src="AjaxHelper_CMSAdminControls_UI_PageElements_BreadCrumbs.ascx" TagPrefix="ah" TagName="Breadcrumbs" %>
<%@ Register Src="AjaxHandlerTypeFilter.ascx" TagPrefix="ah" TagName="TypeFilter" %>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        breadcrumbs.Items.Add(new BreadcrumbItem { Text = "Modules" });
        breadcrumbs.Items.Add(new BreadcrumbItem { Text = "Request handlers", RedirectUrl = "Default.aspx" });
    }

    protected void Page_PreRender(object sender, EventArgs e)
    {
        handlers.DataSource = new CMS.DataEngine.ObjectQuery<AjaxHelper.AjaxHandlerInfo>().Where(filter.GetWhereCondition());
        handlers.DataBind();
    }
</script>
<html>
<head><title>Request handlers</title></head>
<body>
    <form runat="server">
        <ah:Breadcrumbs ID="breadcrumbs" runat="server" />
        <ah:TypeFilter ID="filter" runat="server" />
        <asp:Button ID="btnFilter" runat="server" Text="Filter" />
        <table>
            <asp:Repeater ID="handlers" runat="server" EnableViewState="false">
                <ItemTemplate>
                    <tr>
                        <td><%# HttpUtility.HtmlEncode(Eval("AjaxHandlerName")) %></td>
                        <td><%# HttpUtility.HtmlEncode(Eval("AjaxHandlerType")) %></td>
                        <td><%# HttpUtility.HtmlEncode(Eval("AjaxHandlerUrlPath")) %></td>
                        <td><a href="AjaxHandler_Security.aspx?objectid=<%# Eval("AjaxHandlerID") %>">Security</a></td>
                        <td><a href="PreviewAjaxHandler.aspx?objectid=<%# Eval("AjaxHandlerID") %>">Preview</a></td>
                        <td><a href="PreviewAjaxHandlerDialog.aspx?handlerid=<%# Eval("AjaxHandlerID") %>">Dialog</a></td>
                    </tr>
                </ItemTemplate>
            </asp:Repeater>
        </table>
    </form>
</body>
</html>
