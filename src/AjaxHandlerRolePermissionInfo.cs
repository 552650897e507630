/*
 * Reads and writes one row of the AjaxHelper_AjaxHandlerRolePermission table through BaseInfo's
 * column values and exposes its columns as typed properties. AjaxHandlerID links the row to one
 * request handler. The provider returns an object query over these rows.
 */
using CMS.DataEngine;
using CMS.Helpers;

namespace AjaxHelper
{
    /// <summary>
    /// Who may call a request handler: everybody when public, else the allowed roles.
    /// </summary>
    public class AjaxHandlerRolePermissionInfo : BaseInfo
    {
        /// <summary>
        /// Passes the object type, table name and ID column to BaseInfo, which uses them to build
        /// the SQL and the cache keys.
        /// </summary>
        public AjaxHandlerRolePermissionInfo() : base("ajaxhelper.ajaxhandlerrolepermission", "AjaxHelper_AjaxHandlerRolePermission", "AjaxHandlerRolePermissionID")
        {
        }

        public int AjaxHandlerRolePermissionID
        {
            // A missing or unparsable value gives 0, the same as an object that has not been
            // inserted yet.
            get { return ValidationHelper.GetInteger(GetValue("AjaxHandlerRolePermissionID"), 0); }
            set { SetValue("AjaxHandlerRolePermissionID", value); }
        }

        public int AjaxHandlerID
        {
            get { return ValidationHelper.GetInteger(GetValue("AjaxHandlerID"), 0); }
            set { SetValue("AjaxHandlerID", value); }
        }

        public bool AjaxHandlerIsPublic
        {
            // A missing value, or text that bool.TryParse rejects, gives false, so the handler
            // counts as not public.
            get { return ValidationHelper.GetBoolean(GetValue("AjaxHandlerIsPublic"), false); }
            set { SetValue("AjaxHandlerIsPublic", value); }
        }

        /// <summary>
        /// Role IDs separated by semicolons
        /// </summary>
        public string AjaxHandlerAllowedRoles
        {
            // For example "3;7". An unset value gives "", which lists no role.
            get { return ValidationHelper.GetString(GetValue("AjaxHandlerAllowedRoles"), ""); }
            set { SetValue("AjaxHandlerAllowedRoles", value); }
        }
    }

    public class AjaxHandlerRolePermissionInfoProvider
    {
        public static ObjectQuery<AjaxHandlerRolePermissionInfo> GetAjaxHandlerRolePermissions()
        {
            // The query has no condition. Callers narrow it with Where or WhereEquals before
            // reading it.
            return new ObjectQuery<AjaxHandlerRolePermissionInfo>();
        }
    }
}
