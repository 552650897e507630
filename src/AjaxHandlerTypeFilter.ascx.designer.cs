public partial class CMSModules_AjaxHelper_AjaxHandlerTypeFilter
{
    protected global::CMS.Base.Web.UI.CMSDropDownList drpType;
}
