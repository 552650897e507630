/// <summary>
/// Ajax Helper class for the control: CMSAdminControls/UI/PageElements/Help.ascx
/// </summary>
public class AjaxHelper_CMSAdminControls_UI_PageElements_Help : CMS.UIControls.HelpControl
{
}
