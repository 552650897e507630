<%@ Page Language="C#" Inherits="CMSModules_Membership_AjaxHelper_PreviewAjaxHandler" %>
<html>
<head><title>Handler preview</title></head>
<body>
    <form runat="server">
        <asp:Panel ID="pnlParameters" runat="server" Visible="false">
            <span id="spanHeader" runat="server">Values of the URL path's parameters:</span>
            <asp:Button ID="btnRun" runat="server" Text="Run" OnClick="SaveParameters" />
        </asp:Panel>
        <cms:UITreeView ID="treeview" runat="server" Visible="false" />
        <cms:ExtendedTextArea ID="results" runat="server" Visible="false" ReadOnly="true" Rows="25" Columns="100" />
    </form>
</body>
</html>
