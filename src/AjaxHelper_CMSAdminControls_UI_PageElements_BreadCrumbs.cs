/*
 * Connects the breadcrumb markup to the Breadcrumbs base class. ASP.NET fills the protected fields
 * from controls with matching IDs, and the two properties pass the placeholder and help control on
 * to callers.
 */
using CMS.FormEngine;

using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using CMS.Helpers;
using CMS.UIControls;

/// <summary>
/// Ajax Helper class for the page: CMSAdminControls/UI/PageElements/BreadCrumbs.ascx
/// </summary>
public class AjaxHelper_CMSAdminControls_UI_PageElements_BreadCrumbs : CMS.UIControls.Breadcrumbs
{
    /// <summary>
    /// Breadcrumbs panel.
    /// </summary>
    protected Panel pnlBreadCrumbs;

    /// <summary>
    /// Breadcrumbs placeholder.
    /// </summary>
    protected PlaceHolder plcBreadcrumbs;

    /// <summary>
    /// Breadcrumbs help control.
    /// </summary>
    protected AjaxHelper_CMSAdminControls_UI_PageElements_Help helpBreadcrumbs;

    /// <summary>
    /// Help control.
    /// </summary>
    public HelpControl Help
    {
        get
        {
            // This returns the field directly, so it is null until the markup's controls have been
            // created.
            return helpBreadcrumbs;
        }
    }

    /// <summary>
    /// Breadcrumbs container.
    /// </summary>
    protected override PlaceHolder BreadcrumbsContainer
    {
        get
        {
            // The override gives the base class this markup's placeholder as its container.
            return plcBreadcrumbs;
        }
    }
}
