<%@ Page Language="C#" Inherits="CMSModules_Membership_AjaxHelper_PreviewAjaxHandlerDialog" %>
<html>
<head><title>Handler preview</title></head>
<body>
    <form runat="server">
        <cms:ExtendedTextArea ID="results" runat="server" ReadOnly="true" Rows="25" Columns="100" />
    </form>
</body>
</html>
