using CMS.DataEngine;
using CMS.Helpers;

namespace AjaxHelper
{
    /// <summary>
    /// Request handler: an URL path answered with the JSON result of a SQL query or a macro.
    /// </summary>
    public class AjaxHandlerInfo : BaseInfo
    {
        public AjaxHandlerInfo() : base("ajaxhelper.ajaxhandler", "AjaxHelper_AjaxHandler", "AjaxHandlerID")
        {
        }

        public int AjaxHandlerID
        {
            get { return ValidationHelper.GetInteger(GetValue("AjaxHandlerID"), 0); }
            set { SetValue("AjaxHandlerID", value); }
        }

        public string AjaxHandlerName
        {
            get { return ValidationHelper.GetString(GetValue("AjaxHandlerName"), ""); }
            set { SetValue("AjaxHandlerName", value); }
        }

        /// <summary>
        /// URL path, e.g. api/users/{id}; each {wildcard} fills the data source's ##wildcard##.
        /// </summary>
        public string AjaxHandlerUrlPath
        {
            get { return ValidationHelper.GetString(GetValue("AjaxHandlerUrlPath"), ""); }
            set { SetValue("AjaxHandlerUrlPath", value); }
        }

        /// <summary>
        /// SQL or Macro
        /// </summary>
        public string AjaxHandlerType
        {
            get { return ValidationHelper.GetString(GetValue("AjaxHandlerType"), ""); }
            set { SetValue("AjaxHandlerType", value); }
        }

        public string AjaxHandlerDataSource
        {
            get { return ValidationHelper.GetString(GetValue("AjaxHandlerDataSource"), ""); }
            set { SetValue("AjaxHandlerDataSource", value); }
        }

        /// <summary>
        /// Minutes the response is cached; 0 caches nothing.
        /// </summary>
        public int AjaxHandlerCacheDuration
        {
            get { return ValidationHelper.GetInteger(GetValue("AjaxHandlerCacheDuration"), 0); }
            set { SetValue("AjaxHandlerCacheDuration", value); }
        }

        /// <summary>
        /// Cache keys separated by semicolons; touching one drops the cached response.
        /// </summary>
        public string AjaxHandlerCacheDependencies
        {
            get { return ValidationHelper.GetString(GetValue("AjaxHandlerCacheDependencies"), ""); }
            set { SetValue("AjaxHandlerCacheDependencies", value); }
        }
    }

    public class AjaxHandlerInfoProvider
    {
        public static AjaxHandlerInfo GetAjaxHandlerInfo(int id)
        {
            return new ObjectQuery<AjaxHandlerInfo>().WhereEquals("AjaxHandlerID", id).TypedResult.Items.FirstItem;
        }
    }
}
