using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls;

using CMS.Base;
using CMS.Base.Web.UI;
using CMS.DataEngine;
using CMS.Helpers;
using CMS.SiteProvider;
using CMS.UIControls;

using Newtonsoft.Json.Linq;

/// <summary>
/// Previews an Ajax handler's result, asking for values of its wildcards first
/// </summary>
public partial class CMSModules_Membership_AjaxHelper_PreviewAjaxHandler : CMSPage
{
    // Dictionary of variables needed to run the handler with
    private Dictionary<string, string> mHandlerVariables = new Dictionary<string, string>();

    // Prefix for IDs of the parameter input textboxes
    private const string INPUT_PREFIX = "inputforvar_";

    // Handler ID as passed through query string param 'objectid'
    private int mHandlerID;

    // Ajax handler to run the query on
    private AjaxHelper.AjaxHandlerInfo mAjaxHandler;

    // String used to formatting JSON results
    private const string INDENT_STRING = "    ";

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!CurrentUser.CheckPrivilegeLevel(UserPrivilegeLevelEnum.GlobalAdmin))
        {
            RedirectToAccessDenied("You must be a global administrator to access this resource.");
            return;
        }

        // Try to extract AHI from querystring
        mHandlerID = QueryHelper.GetInteger("objectid", 0);
        if (mHandlerID > 0)
        {
            mAjaxHandler = AjaxHelper.AjaxHandlerInfoProvider.GetAjaxHandlerInfo(mHandlerID);
        }

        // If handler was found run it, otherwise show error
        if (DataHelper.IsEmpty(mAjaxHandler))
        {
            ShowError(string.Format("Couldn't find handler with ID {0}", mHandlerID));
        }
        else if (mAjaxHandler.AjaxHandlerUrlPath.Contains("{"))
        {
            // Url contains wildcards that need values from parameters
            LoadHandlerParameterInputs();
        }
        else
        {
            // Url requires no extra parameters - just run it
            DisplayResults();
        }
    }

    private void DisplayResults()
    {
        string urlpath = null;

        // If handler requires parameters - build urlpath with query string values
        if (mHandlerVariables.Count > 0)
        {
            urlpath = mAjaxHandler.AjaxHandlerUrlPath;
            foreach (var handlervar in mHandlerVariables)
            {
                if (DataHelper.IsEmpty(handlervar.Value))
                {
                    ShowError(string.Format("Missing value for parameter '{0}.'", handlervar.Key));
                    return;
                }

                urlpath = urlpath.Replace("{" + handlervar.Key + "}", handlervar.Value);
            }
        }

        // Run the handler
        string result = new AjaxHandlerService(mAjaxHandler).GetResponse(urlpath);

        // Reloading page, so clear already added treeview
        treeview.Nodes.Clear();

        JObject o = JObject.Parse(result);
        TreeNode node = Json2Tree(o);

        node.Text = "JSON";
        treeview.Nodes.Add(node);
        treeview.CollapseAll();
        treeview.Nodes[0].Expand();

        // If first child node isn't named "Data" - rename it to "Data"
        TreeNode t = treeview.FindNode("JSON").ChildNodes[0];
        if (!t.Text.StartsWith("Data"))
        {
            t.Text = "Data";
        }

        results.Text = FormatJson(result);
        treeview.Visible = true;
        results.Visible = true;
    }

    /// <summary>
    /// Generates the appropriate UI controls that will be filled during this pages execution, so the Ajax handler may be run
    /// </summary>
    private void LoadHandlerParameterInputs()
    {
        // Find all wildcards in Ajax Handler definition
        string[] parts = mAjaxHandler.AjaxHandlerUrlPath.Split('/');
        for (int i = 0; i < parts.Length; i++)
        {
            if (parts[i].StartsWith("{"))
            {
                // `part` contains wildcard, e.g. {id}
                string variable = parts[i].TrimStart('{').TrimEnd('}').Trim();

                mHandlerVariables.Add(variable, null);

                // Add a textbox for each of the wildcards found
                // Create panel to hold row
                Panel row = new Panel();
                row.CssClass = "form-group";

                // Create panel to input label
                Panel row_label = new Panel();
                row_label.CssClass = "editing-form-label-cell";

                // Create panel to hold value textbox
                Panel row_value = new Panel();
                row_value.CssClass = "editing-form-value-cell";

                // Add the text box control that will be used for placeholder value
                TextBox tb = new TextBox();
                tb.CssClass = "form-control";
                tb.ID = INPUT_PREFIX + variable;

                // Add the label to describe the contents of the text box
                Label lb = new Label();
                lb.Text = variable + ":";
                lb.CssClass = "control-label editing-form-label";

                // Add label to row panel
                row_label.Controls.Add(lb);

                // Add textbox to row panel
                row_value.Controls.Add(tb);

                // Add panels to inputs panel
                row.Controls.Add(row_label);
                row.Controls.Add(row_value);

                // Finally, add new panel to the row
                pnlParameters.Controls.Add(row);
            }
        }
        pnlParameters.Visible = true;
    }

    /// <summary>
    /// Saves values in input textboxes into handler variables and displays results
    /// </summary>
    public void SaveParameters(object sender, EventArgs e)
    {
        spanHeader.Visible = false;

        // Copy keys of mHandlerVariables so we can modify values in it during enumeration
        var variableKeys = mHandlerVariables.ToList();

        foreach (var variable in variableKeys)
        {
            // Find textbox of the matching name
            var tb = pnlParameters.FindControl(INPUT_PREFIX + variable.Key) as TextBox;
            if(tb != null)
            {
                mHandlerVariables[variable.Key] = tb.Text;
            }
        }
        DisplayResults();
    }

    private TreeNode Json2Tree(JObject obj)
    {
        TreeNode parent = new TreeNode();
        parent.SelectAction = TreeNodeSelectAction.None;

        foreach (var p in obj)
        {
            // p is each property of obj
            parent.Text = HTMLHelper.HTMLEncode(p.Key);

            TreeNode child = MakeDisabledNode(p.Key);
            if (p.Value.Type == JTokenType.Object)
            {
                child = Json2Tree((JObject)p.Value);

                child.SelectAction = TreeNodeSelectAction.None;
                parent.ChildNodes.Add(child);
            }
            else if (p.Value.Type == JTokenType.Array)
            {
                // Iterate through JArray contents individually, representing them in the tree
                // Array element names will be single element name followed by the index in square brackets
                int iteration = -1;
                foreach (var item in p.Value)
                {
                    if (item.Type == JTokenType.Object)
                    {
                        // Iterate through each element
                        iteration++;

                        // Make node for representing child object
                        var itemchild = Json2Tree((JObject)item);

                        itemchild.Text = HTMLHelper.HTMLEncode(p.Key) + "[" + iteration + "]";
                        child.SelectAction = TreeNodeSelectAction.None;
                        child.ChildNodes.Add(itemchild);
                    }
                    else if (item.Type == JTokenType.Array)
                    {
                        // Iterate through each element
                        iteration++;

                        // Make node for representing child object
                        var itemchild = new TreeNode();

                        itemchild.SelectAction = TreeNodeSelectAction.None;
                        foreach (var innerchild in item)
                        {
                            itemchild.Text = HTMLHelper.HTMLEncode(p.Key) + "[" + iteration + "]";
                            itemchild.ChildNodes.Add(MakeDisabledNode(innerchild.ToString()));
                        }
                        child.ChildNodes.Add(itemchild);
                    }
                    else
                    {
                        child.ChildNodes.Add(MakeDisabledNode(item.ToString()));
                    }
                }
                parent.ChildNodes.Add(child);
            }
            else
            {
                child.Text += (p.Value.ToString() == "") ? " -" : string.Format(" - <i>{0}</i>", HTMLHelper.HTMLEncode(p.Value.ToString()));
                parent.ChildNodes.Add(child);
            }
        }
        return parent;
    }

    private TreeNode MakeDisabledNode(string text)
    {
        TreeNode node = new TreeNode(HTMLHelper.HTMLEncode(text));
        node.SelectAction = TreeNodeSelectAction.None;

        return node;
    }

    /// <summary>
    /// Formats a JSON string with indentation.
    /// </summary>
    private string FormatJson(string json)
    {
        int quoteCount = 0;
        int indentation = 0;
        bool escaped = false;
        var result =
            (from ch in json
             let quotes = ch == '"' && !escaped ? quoteCount++ : quoteCount
             let escapes = escaped = ch == '\\' && !escaped
             let lineBreak = ch == ',' && quotes % 2 == 0 ? ch + System.Environment.NewLine + String.Concat(Enumerable.Repeat(INDENT_STRING, indentation)) : null
             let openChar = (ch == '{' || ch == '[') && quotes % 2 == 0 ? ch + System.Environment.NewLine + String.Concat(Enumerable.Repeat(INDENT_STRING, ++indentation)) : ch.ToString()
             let closeChar = (ch == '}' || ch == ']') && quotes % 2 == 0 ? System.Environment.NewLine + String.Concat(Enumerable.Repeat(INDENT_STRING, --indentation)) + ch : ch.ToString()
             select lineBreak == null
                ? openChar.Length > 1
                    ? openChar
                    : closeChar
                : lineBreak);

        return String.Concat(result);
    }
}
