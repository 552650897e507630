using System;
using System.Linq;
using System.Web.UI.WebControls;

using CMS.DataEngine;
using CMS.FormEngine.Web.UI;
using CMS.Helpers;
using CMS.Membership;

/// <summary>
/// Selector of several roles, those that WhereCondition selects; the value is the selected role IDs
/// separated by semicolons, and a change posts back and raises OnSelectionChanged.
/// </summary>
public class AjaxHelper_CMSAdminControls_UI_UniSelector_UniSelector : FormEngineUserControl
{
    protected CheckBoxList cblItems;

    public event EventHandler OnSelectionChanged;

    public string WhereCondition { get; set; }

    public override object Value
    {
        get
        {
            return string.Join(";", cblItems.Items.Cast<ListItem>().Where(i => i.Selected).Select(i => i.Value));
        }
        set
        {
            string[] ids = ValidationHelper.GetString(value, "").Split(';');
            foreach (ListItem item in cblItems.Items)
            {
                item.Selected = ids.Contains(item.Value);
            }
        }
    }

    /// <summary>
    /// Loads the roles anew, keeping the selection, posted or set.
    /// </summary>
    public override void DataBind()
    {
        object selected = Value;
        cblItems.Items.Clear();
        foreach (RoleInfo role in new ObjectQuery<RoleInfo>().Where(WhereCondition))
        {
            cblItems.Items.Add(new ListItem(ValidationHelper.GetString(role.GetValue("RoleDisplayName"), ""), role.GetValue("RoleID").ToString()));
        }
        Value = selected;
    }

    protected void cblItems_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (OnSelectionChanged != null)
        {
            OnSelectionChanged(this, e);
        }
    }
}
