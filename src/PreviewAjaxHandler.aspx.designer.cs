public partial class CMSModules_Membership_AjaxHelper_PreviewAjaxHandler
{
    protected global::System.Web.UI.WebControls.Panel pnlParameters;

    protected global::System.Web.UI.HtmlControls.HtmlGenericControl spanHeader;

    protected global::CMS.Base.Web.UI.ExtendedTextArea results;

    protected global::CMS.Base.Web.UI.UITreeView treeview;
}
