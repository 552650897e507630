/*
 * Lets global administrators set who may call one request handler, chosen by the objectid query
 * value. On every load, SetupControls binds the role selector to the chosen site's roles and fills
 * mHandlerSecurity with the handler's stored permission record, or with a new non-public one. The
 * change events of the radio list and role selector then call SaveData, which copies both controls
 * into that record and writes it at once; this relies on Page_Load having run first.
 * Page_PreRender only refreshes the selected-roles count.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using CMS.Base;
using CMS.UIControls;
using CMS.Core;
using CMS.Helpers;
using AjaxHelper;

using CMS.Membership;
using CMS.Base.Web.UI;
using CMS.FormEngine.Web.UI;
using CMS.SiteProvider;
using CMS.DataEngine;

public partial class CMSModules_AjaxHelper_AjaxHandler_Security : CMSPage
{
    #region properties
    /// <summary>
    /// Selected site ID; zero or less selects global roles.
    /// </summary>
    int siteId = 0;

    #endregion
    #region fields
    /// 
    /// Cached role permission info
    /// 
    private AjaxHandlerRolePermissionInfo mHandlerSecurity = null;
    #endregion

    #region methods

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!CurrentUser.CheckPrivilegeLevel(UserPrivilegeLevelEnum.GlobalAdmin))
        {
            CMSPage.RedirectToAccessDenied("You must be a global administrator to access this resource.");
        }
        else
        {
            SetupControls();
        }
    }

    protected void Page_PreRender(object sender, EventArgs e)
    {
        // An empty value counts as 0, since splitting an empty string still yields one item;
        // "1;5;7" counts 3.
        int roleCount = (usRoles.Value.ToString().Length == 0) ? 0 : usRoles.Value.ToString().Split(';').Length;
        spanHint.InnerText = String.Format("{0} roles selected:", roleCount);
    }

    /// <summary>
    /// Setup all necessary controls
    /// </summary>
    private void SetupControls()
    {               
        AjaxHandlerInfo handler = null;
        AjaxHandlerService service = null;

        CurrentMaster.DisplaySiteSelectorPanel = true;
        siteSelector.AllowGlobal = true;
        siteSelector.AllowAll = false;
        
        // Only the first request defaults to the current site; postbacks keep the site the user
        // picked.
        if (!RequestHelper.IsPostBack())
        {
            siteId = SiteContext.CurrentSiteID;
            siteSelector.Value = siteId;
            siteSelector.Reload(true);
        }

        siteId = ValidationHelper.GetInteger(siteSelector.Value, 0);
        // Site 0 lists global roles (SiteID IS NULL) and site 3 gives "SiteID =3"; group roles are
        // always left out.
        string whereRoles = ((siteId <= 0) ? " SiteID IS NULL " : (" SiteID =" + siteId));
        usRoles.WhereCondition = whereRoles + " AND RoleGroupID IS NULL";
        usRoles.DataBind();

        int handlerId = QueryHelper.GetInteger("objectid", 0);
        if (handlerId > 0)
        {
            handler = AjaxHandlerInfoProvider.GetAjaxHandlerInfo(handlerId);
        }

        if (handler != null)
        {
            service = new AjaxHandlerService(handler);
            if (!service.HasSecurity())
            {
                // The handler has no permission record yet, so start an unsaved, non-public one,
                // which SaveData then inserts.
                mHandlerSecurity = new AjaxHandlerRolePermissionInfo()
                {
                    AjaxHandlerID = handlerId,
                    AjaxHandlerIsPublic = false
                };
            }
            else
            {
                mHandlerSecurity = service.GetHandlerSecurity();
            }

            // Controls are filled from the record only on first load, so posted choices are not
            // overwritten; the roles panel shows only when the handler is not public.
            if (!IsPostBack)
            {
                rblPublic.SelectedValue = mHandlerSecurity.AjaxHandlerIsPublic ? "true" : "false";
            }
            pnlRoles.Visible = !bool.Parse(rblPublic.SelectedValue);
            if (mHandlerSecurity.AjaxHandlerAllowedRoles != "" && !IsPostBack)
            {
                    usRoles.Value = mHandlerSecurity.AjaxHandlerAllowedRoles;
            }
        }
    }

    protected void SaveData()
    {        
        // Stays null when objectid is missing or no handler matches, so nothing is saved.
        if (mHandlerSecurity != null)
        {
            mHandlerSecurity.AjaxHandlerIsPublic = bool.Parse(rblPublic.SelectedValue);
                        
            // A public handler keeps no role list.
            if (mHandlerSecurity.AjaxHandlerIsPublic)
            {
                mHandlerSecurity.AjaxHandlerAllowedRoles = "";
            }
            else
            {
                mHandlerSecurity.AjaxHandlerAllowedRoles = usRoles.Value.ToString();
            }
            
            if (mHandlerSecurity.AjaxHandlerRolePermissionID > 0)
            {                
                mHandlerSecurity.Update();
            }
            else
            {
               mHandlerSecurity.Insert();
            }
        }
    }

    protected void usRoles_OnSelectionChanged(object sender, EventArgs e)
    {
        SaveData();
    }

    protected void rblPublic_SelectedIndexChanged(object sender, EventArgs e)
    {
        SaveData();        
    }
    #endregion

}
