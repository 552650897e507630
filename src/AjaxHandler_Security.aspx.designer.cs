public partial class CMSModules_AjaxHelper_AjaxHandler_Security
{
    protected global::System.Web.UI.WebControls.PlaceHolder plcSites;
    protected global::CMS.Base.Web.UI.LocalizedLabel lblSelectSite;
    protected global::AjaxHelper_CMSFormControls_Sites_SiteSelector siteSelector;
    protected global::CMS.Base.Web.UI.MessagesPlaceHolder plcMessages;
    protected global::CMS.Base.Web.UI.CMSRadioButtonList rblPublic;
    protected global::System.Web.UI.WebControls.Panel pnlRoles;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl spanHint;
    protected global::AjaxHelper_CMSAdminControls_UI_UniSelector_UniSelector usRoles;
}
