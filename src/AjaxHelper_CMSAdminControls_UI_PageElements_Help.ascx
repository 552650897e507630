<%@ Control Language="C#" Inherits="AjaxHelper_CMSAdminControls_UI_PageElements_Help" %>
<span class="help-icon" title="Help">?</span>
