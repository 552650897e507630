// Stand-in for the CMS host: CMS.Membership and CMS.SiteProvider, users, roles and sites read from
// the CMS tables, and the current user and site of the request.
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;

using CMS.Base;
using CMS.DataEngine;
using CMS.Helpers;

namespace CMS.Membership
{
    public class UserInfo : BaseInfo
    {
        public UserInfo() : base("cms.user", "CMS_User", "UserID")
        {
        }

        public bool CheckPrivilegeLevel(UserPrivilegeLevelEnum level)
        {
            return ValidationHelper.GetInteger(GetValue("UserPrivilegeLevel"), 0) >= (int)level;
        }

        // The IDs of the user's roles, comma-separated: global roles and/or those of the named site.
        public string GetRoleIdList(bool includeGlobalRoles, bool includeSiteRoles, string siteName)
        {
            const string sql = "SELECT r.RoleID FROM CMS_UserRole ur JOIN CMS_Role r ON r.RoleID = ur.RoleID LEFT JOIN CMS_Site s ON s.SiteID = r.SiteID"
                + " WHERE ur.UserID = @user AND ((@global AND r.SiteID IS NULL) OR (@site AND s.SiteName = @siteName))";
            var parameters = new Dictionary<string, object> { { "user", GetValue("UserID") }, { "global", includeGlobalRoles }, { "site", includeSiteRoles }, { "siteName", siteName } };
            DataSet ds = ConnectionHelper.GetConnection().ExecuteQuery(new QueryParameters(sql, parameters));
            return string.Join(",", ds.Tables[0].Rows.Cast<DataRow>().Select(r => r[0]));
        }
    }

    public class CurrentUserInfo : UserInfo
    {
    }

    public class RoleInfo : BaseInfo
    {
        public RoleInfo() : base("cms.role", "CMS_Role", "RoleID")
        {
        }
    }

    public static class MembershipContext
    {
        // The user named by the request's CMSUser cookie, else by the CMSDefaultUser setting; with no
        // request or an unknown name, a public user without privilege.
        public static CurrentUserInfo AuthenticatedUser
        {
            get
            {
                CurrentUserInfo user = null;
                if (HttpContext.Current != null)
                {
                    HttpCookie cookie = HttpContext.Current.Request.Cookies["CMSUser"];
                    string name = (cookie != null) ? cookie.Value : ConfigurationManager.AppSettings["CMSDefaultUser"];
                    user = new ObjectQuery<CurrentUserInfo>().WhereEquals("UserName", name).TypedResult.Items.FirstItem;
                }
                return user ?? new CurrentUserInfo();
            }
        }
    }
}

namespace CMS.SiteProvider
{
    public class SiteInfo : BaseInfo
    {
        public SiteInfo() : base("cms.site", "CMS_Site", "SiteID")
        {
        }
    }

    public static class SiteContext
    {
        // The site whose domain is the request's host name.
        public static SiteInfo CurrentSite
        {
            get
            {
                return (HttpContext.Current == null) ? null
                    : new ObjectQuery<SiteInfo>().WhereEquals("SiteDomainName", HttpContext.Current.Request.Url.Host).TypedResult.Items.FirstItem;
            }
        }

        public static string CurrentSiteName
        {
            get { return ValidationHelper.GetString(CurrentSiteValue("SiteName"), null); }
        }

        public static int CurrentSiteID
        {
            get { return ValidationHelper.GetInteger(CurrentSiteValue("SiteID"), 0); }
        }

        private static object CurrentSiteValue(string columnName)
        {
            SiteInfo site = CurrentSite;
            return (site == null) ? null : site.GetValue(columnName);
        }
    }
}
