using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;

using CMS.Base;
using CMS.DataEngine;
using CMS.Helpers;
using CMS.MacroEngine;
using CMS.Membership;
using CMS.SiteProvider;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class AjaxHandlerService
{
    // Ajax handler info object
    private AjaxHelper.AjaxHandlerInfo mAjaxHandlerInfo;

    // Ajax handler security record object
    private AjaxHelper.AjaxHandlerRolePermissionInfo mAjaxHandlerRolePermission;

    /// <summary>
    /// Ajax handler service constructor
    /// </summary>
    /// <param name="ahi">Ajax handler info instance</param>
    public AjaxHandlerService(AjaxHelper.AjaxHandlerInfo ahi)
    {
        mAjaxHandlerInfo = ahi;
        mAjaxHandlerRolePermission = CacheHelper.Cache(cs => GetHandlerSecurityFromCache(cs), new CacheSettings(mAjaxHandlerInfo.AjaxHandlerCacheDuration, "ajaxhelper|securityforhandler|" + mAjaxHandlerInfo.AjaxHandlerID));
    }

    /// <summary>
    /// Gets a value indicating whether handler requires security checking
    /// </summary>
    public bool HasSecurity()
    {
        return mAjaxHandlerRolePermission != null;
    }

    /// <summary>
    /// Gets the corresponding role permission object (if any) from cache
    /// </summary>
    /// <returns>The role permission record if exists, otherwise null</returns>
    private AjaxHelper.AjaxHandlerRolePermissionInfo GetHandlerSecurityFromCache(CacheSettings cs)
    {
        AjaxHelper.AjaxHandlerRolePermissionInfo perms = null;
        var query = AjaxHelper.AjaxHandlerRolePermissionInfoProvider.GetAjaxHandlerRolePermissions()
                   .WhereEquals("AjaxHandlerID", mAjaxHandlerInfo.AjaxHandlerID);

        if (!DataHelper.DataSourceIsEmpty(query))
        {
            perms = query.TypedResult.Items.FirstItem;
        }

        if (cs.Cached)
        {
            List<string> deps = new List<string>();
            deps.Add(string.Format("ajaxhelper.ajaxhandler|byid|{0}", mAjaxHandlerInfo.AjaxHandlerID));
            if (perms != null)
            {
                deps.Add(string.Format("ajaxhelper.ajaxhandlerrolepermission|byid|{0}", perms.AjaxHandlerRolePermissionID));
            }
            else 
            {
                deps.Add("ajaxhelper.ajaxhandlerrolepermission|all");
            }
            cs.CacheDependency = CacheHelper.GetCacheDependency(deps);
        }
        return perms;
    }

    public AjaxHelper.AjaxHandlerRolePermissionInfo GetHandlerSecurity()
    {
        return mAjaxHandlerRolePermission;
    }

    public string GetResponse(string urlpath)
    {
        return CacheHelper.Cache(cs => GetResponseInternal(cs, urlpath), new CacheSettings(mAjaxHandlerInfo.AjaxHandlerCacheDuration, "ajaxhelper|handlers|" + mAjaxHandlerInfo.AjaxHandlerID, urlpath));
    }

    public bool UserIsAuthorizedPerHandler(CurrentUserInfo user)
    {
        // Administrators will always have permission to access
        if (user.CheckPrivilegeLevel(UserPrivilegeLevelEnum.GlobalAdmin))
        {
            return true;
        }
        else if (mAjaxHandlerRolePermission == null)
        {
            return false;
        }
        else if (mAjaxHandlerRolePermission.AjaxHandlerIsPublic)
        {
            return true;
        }
        else
        {
            // This will return IDs of current user roles
            string[] userroles = user.GetRoleIdList(true, true, SiteContext.CurrentSiteName)
                .Split(',');
            // Get handler allowed roles
            string[] handlerroles = mAjaxHandlerRolePermission.AjaxHandlerAllowedRoles
                .Split(';');

            // Check whether handler is set up for any of current user roles
            return userroles.Intersect(handlerroles).Any();
        }
    }

    private bool QueryIsSafe(string query)
    {
        // Use default allowed operations
        return SqlSecurityHelper.CheckQuery(query, QueryScopeEnum.Data);
    }

    private string GetSQLQueryResult(string query, Dictionary<string, object> parameters)
    {
        try
        {
            bool scalar = false;

            if (!QueryIsSafe(query))
            {
                return JsonConvert.SerializeObject(new { success = false, error = "SQL query not executed- may contain malicious code.", });
            }

            QueryParameters qp = new QueryParameters(query, parameters);
            var ds = ConnectionHelper.GetConnection().ExecuteQuery(qp);

            // Reset table name to make serialized output consistent
            ds.Tables[0].TableName = "Data";

            object resulttable;
            if (ds.Tables[0].Rows.Count == 1 && ds.Tables[0].Columns.Count == 1)
            {
                // If scalar result, return it in appropriate datatype with scalar flag on
                scalar = true;
                resulttable = ds.Tables[0].Rows[0][0];
            }
            else
            {
                resulttable = ds.Tables[0];
            }

            return JsonConvert.SerializeObject(
                new
                {
                    Data = resulttable,
                    Success = true,
                    IsScalar = scalar,
                }
            );
        }
        catch (Exception ex)
        {
            AjaxRequestHandler.LogException(ex, mAjaxHandlerInfo);
            return JsonConvert.SerializeObject(new { success = false, error = ex.Message });
        }
    }

    private string GetMacroQueryResult(string macro, Dictionary<string, object> parameters)
    {
        // Pass the raw macro expression through macro security resolver
        string signingUser;
        MacroSecurityProcessor.RemoveMacroSecurityParams(macro, out signingUser);
        DataSet ds = new DataSet();
        DataTable dt = new DataTable();
        dt.Columns.Add("macro", typeof(string));

        dt.Rows.Add(new object[] { macro });
        ds.Tables.Add(dt);

        MacroSecurityProcessor.RefreshSecurityParameters(ds, signingUser);
        macro = ds.Tables[0].Rows[0][0].ToString();

        // Remove macro {% %} braces
        macro = MacroProcessor.RemoveDataMacroBrackets(macro);

        // Evaluate the macro expression, with the request values as named data
        MacroResolver resolver = MacroContext.GlobalResolver.CreateChild();
        foreach (var pair in parameters)
        {
            resolver.SetNamedSourceData(pair.Key, pair.Value);
        }
        EvaluationResult result = resolver.ResolveMacroExpression(macro, true, false);
       
        if (result == null || result.Result == null)
        {
            if (result != null && !result.SecurityPassed)
            {
                return AjaxRequestHandler.GetJsonErrorResult(string.Format("Macro security didn't pass for macro signed by '{0}'", signingUser));
            }
            return AjaxRequestHandler.GetJsonErrorResult("Macro resulted in NULL value");
        }
        
        try
        {
            bool isScalar = false;

            JObject jsonResult = new JObject();
            if (result.Result is InfoObjectCollection)
            {
                // Ensure that there is no 'items' wrapper
                InfoObjectCollection castList = result.Result as InfoObjectCollection;
                List<object> itemList = castList.ToList<object>();
                JObject o = JObject.Parse("{" + itemList.ToJSON("Data", false) + "}");
                jsonResult.Add("Data", o.SelectToken("Data"));
            }
            else if (result.Result is BaseInfo)
            {
                // Convert info object
                BaseInfo castResult = result.Result as BaseInfo;
                JObject o = JObject.Parse(castResult.ToJSON("Data", false));
                jsonResult.Add("Data", o.SelectToken("Data"));
            }
            else
            {
                // Flag that result should be treated as scalar
                var s = JsonConvert.SerializeObject(new { Data = result.Result, });
                jsonResult.Add("Data", JObject.Parse(s).SelectToken("Data"));
                isScalar = true;
            }

            // Flags useful for debugging, client side results can be decorated accordingly
            jsonResult.Add("Success", true);
            jsonResult.Add("IsScalar", isScalar);

            return jsonResult.ToString();
        }
        catch (Exception ex)
        {
            AjaxRequestHandler.LogException(ex, mAjaxHandlerInfo);
            return JsonConvert.SerializeObject(new { success = false, error = ex.Message });
        }
    }

    /// <summary>
    /// Retrieves a dictionary of name->value pairs representing the wildcards found in AHI.AjaxHandlerUrlPath and their corresponding values from URL
    /// </summary>
    /// <param name="url">String containing the url from which to extract the wildcards</param>
    /// <param name="ahipath">String defining the wildcards, as in AHI.AjaxHandlerUrlPath</param>
    /// <returns></returns>
    private Dictionary<string, string> GetWildcardsFromURL(string url, string ahipath)
    {
        // No wildcards, don't bother looking from them in the url
        if (url == null)
            return null;

        var res = new Dictionary<string, string>();

        string[] partsRequested = url.Split('/');
        string[] partsAhi = ahipath.Split('/');

        // Enumerate each path element searching for wildcard per index
        for (int i = 0; i < partsRequested.Length; i++)
        {
            if (partsAhi[i].StartsWith("{"))
            {
                // Found wildcard, remove braces
                string variable = partsAhi[i].TrimStart('{').TrimEnd('}').Trim();

                res.Add(variable, partsRequested[i]);
            }
        }

        // Also, query string params may be used
        if (url.Contains("?") && HttpContext.Current != null)
        {
            NameValueCollection qs = HttpContext.Current.Request.QueryString;
            foreach (var key in qs.AllKeys)
            {
                if (key != null && qs[key] != null && !res.ContainsKey(key))
                {
                    res.Add(key, qs[key]);
                }
            }
        }
        return res;
    }

    private string GetResponseInternal(CacheSettings cs, string urlpath)
    {
        // Query result as string
        string result = null;
        string datasrcRaw = mAjaxHandlerInfo.AjaxHandlerDataSource;

        // Get wildcards from url, e.g. a url path such as api/users/{id} yields the id property which must be substituted in ah source
        Dictionary<string, string> wildcards = GetWildcardsFromURL(urlpath, mAjaxHandlerInfo.AjaxHandlerUrlPath);

        // If there are wildcards in url path, there must be matching placeholders in the ahi source;
        // a placeholder (or a quoted literal of it) becomes a query parameter or the macro's named data
        var parameters = new Dictionary<string, object>();
        if (wildcards != null)
        {
            foreach (var pair in wildcards)
            {
                if (datasrcRaw.Contains(string.Format("##{0}##", pair.Key)))
                {
                    string name = (mAjaxHandlerInfo.AjaxHandlerType == "SQL") ? "@" + pair.Key : pair.Key;
                    datasrcRaw = Regex.Replace(datasrcRaw, string.Format("N?'##{0}##'|##{0}##", Regex.Escape(pair.Key)), name);
                    parameters.Add(pair.Key, pair.Value);
                }
                else
                { 
                    return AjaxRequestHandler.GetJsonErrorResult(string.Format("Handler data source doesn't contain a placeholder for wildcard '{0}'", pair.Key));
                }
            }
        }
        
        // Depending on AHI type, extract result
        switch (mAjaxHandlerInfo.AjaxHandlerType)
        {
            case "SQL" :
                result = GetSQLQueryResult(datasrcRaw, parameters);
                break;
            case "Macro" :
                result = GetMacroQueryResult(datasrcRaw, parameters);
                break;
        }

        if (cs.Cached)
        {
            // Manipulating cache
            string[] ahDependencies = ValidationHelper.GetString(mAjaxHandlerInfo.AjaxHandlerCacheDependencies, string.Empty)
                .Split(';');

            string ahDependency = string.Format("ajaxhelper.ajaxhandler|byid|{0}", mAjaxHandlerInfo.AjaxHandlerID);

            List<string> deps = new List<string>();
            deps.AddRange(ahDependencies);
            deps.Add(ahDependency);

            if (HasSecurity())
            {
                deps.Add(string.Format("ajaxhelper.ajaxhandlerrolepermission|byid|{0}", mAjaxHandlerRolePermission.AjaxHandlerRolePermissionID));
            }

            cs.CacheDependency = CacheHelper.GetCacheDependency(deps);
        }
        return result;
    }
}
