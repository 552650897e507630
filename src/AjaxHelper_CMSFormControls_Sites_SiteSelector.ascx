<%@ Control Language="C#" Inherits="AjaxHelper_CMSFormControls_Sites_SiteSelector" %>
<cms:CMSDropDownList ID="drpSite" runat="server" AutoPostBack="true" />
