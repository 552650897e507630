public partial class CMSModules_Membership_AjaxHelper_PreviewAjaxHandlerDialog
{
    protected global::CMS.Base.Web.UI.ExtendedTextArea results;
}
