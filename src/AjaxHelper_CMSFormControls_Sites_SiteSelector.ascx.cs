using System.Web.UI.WebControls;

using CMS.Base.Web.UI;
using CMS.DataEngine;
using CMS.FormEngine.Web.UI;
using CMS.Helpers;
using CMS.SiteProvider;

/// <summary>
/// Site selector: the sites, with a global entry (0) and an all entry (-1) when allowed; the value
/// is the selected site ID, and a change posts back.
/// </summary>
public class AjaxHelper_CMSFormControls_Sites_SiteSelector : FormEngineUserControl
{
    protected CMSDropDownList drpSite;

    // Value to select once the sites are loaded
    private string mValue;

    public bool AllowGlobal { get; set; }

    public bool AllowAll { get; set; }

    public override object Value
    {
        get
        {
            return drpSite.SelectedValue;
        }
        set
        {
            mValue = ValidationHelper.GetString(value, "");
            if (drpSite.Items.FindByValue(mValue) != null)
            {
                drpSite.SelectedValue = mValue;
            }
        }
    }

    public void Reload(bool forceReload)
    {
        if (drpSite.Items.Count > 0 && !forceReload)
        {
            return;
        }

        drpSite.Items.Clear();
        if (AllowAll)
        {
            drpSite.Items.Add(new ListItem("(all)", "-1"));
        }
        if (AllowGlobal)
        {
            drpSite.Items.Add(new ListItem("(global)", "0"));
        }
        foreach (SiteInfo site in new ObjectQuery<SiteInfo>())
        {
            drpSite.Items.Add(new ListItem(ValidationHelper.GetString(site.GetValue("SiteDisplayName"), ""), site.GetValue("SiteID").ToString()));
        }
        Value = mValue;
    }
}
