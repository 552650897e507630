/*
 * Filter control for the handler list: the dropdown's selected handler type is its value, and
 * GetWhereCondition turns that value into an AjaxHandlerType equality clause with quotes escaped.
 */
using System;

using CMS.DataEngine;
using CMS.FormEngine.Web.UI;
using CMS.Helpers;
using CMS.Base.Web.UI;
using CMS.UIControls;
using CMS.SiteProvider;

using CMS.Base;

public partial class CMSModules_AjaxHelper_AjaxHandlerTypeFilter : FormEngineUserControl
{
    #region  "Methods"

    protected void Page_Load(object sender, EventArgs e)
    {

    }


    public override object Value
    {
        get
        {
            return drpType.SelectedValue;
        }
        set
        {
            drpType.SelectedValue = ValidationHelper.GetString(value, "");
        }
    }

    public override string GetWhereCondition()
    {
        string val = this.Value as string;
        // An empty selection means all types, so no condition is returned.
        if (val == "")
        {
            return "";
        }
        return "(AjaxHandlerType = N'" + SqlHelper.EscapeQuotes(val) + "')";
    }

    #endregion
}
