/*
 * Runs the Ajax handler named by the "handlerid" query string value and shows its JSON output,
 * indented, in a modal page. If the ID is missing or no handler matches, an error message is shown
 * in the same text area instead.
 */
using System;
using System.Linq;

using CMS.Base;
using CMS.Base.Web.UI;
using CMS.Helpers;
using CMS.UIControls;

using Newtonsoft.Json.Linq;

/// <summary>
/// Shows an Ajax handler's result in a dialog
/// </summary>
public partial class CMSModules_Membership_AjaxHelper_PreviewAjaxHandlerDialog : CMSModalPage
{
    // String used to formatting JSON results
    private const string INDENT_STRING = "    ";

    protected void Page_Load(object sender, EventArgs e)
    {
        // Check read permissions
        if (!CurrentUser.CheckPrivilegeLevel(UserPrivilegeLevelEnum.GlobalAdmin))
        {
            RedirectToAccessDenied("You must be a global administrator to access this resource.");
        }

        // Get handler from querystring
        int handlerId = QueryHelper.GetInteger("handlerid", 0);
        // Each of the three branches below sets this, so the text area always gets either JSON or
        // an error message.
        string output = null;

        // Check if handler exists
        if (handlerId > 0)
        {
            var ah = AjaxHelper.AjaxHandlerInfoProvider.GetAjaxHandlerInfo(handlerId);
            if (!DataHelper.IsEmpty(ah))
            {
                // Dialog title with handler name
                this.PageTitle.TitleText = string.Format("'{0}' preview", ah.AjaxHandlerName);

                // Run the handler
                output = new AjaxHandlerService(ah).GetResponse(null);
                // A null path gives the service no wildcards, so the handler's data source runs as
                // stored.
                output = FormatJson(output);
            }
            else
            {
                this.PageTitle.TitleText = "Handler not found";
                output = string.Format("Couldn't find handler with ID {0}", handlerId);
            }
        }
        else
        {
            this.PageTitle.TitleText = "Dialog parameter error";
            output = "Parameter 'handlerid' missing.";
        }
        results.Text = output;
    }

    /// <summary>
    /// Formats a JSON string with indentation.
    /// </summary>
    private string FormatJson(string json)
    {
        // These counters are captured by the query and change as String.Concat walks it once, in
        // character order.
        int quoteCount = 0;
        int indentation = 0;
        // A backslash that is not itself escaped marks the next character, so an escaped quote
        // leaves the quote count unchanged.
        bool escaped = false;
        // An even count of unescaped quotes means the character is outside a string. Only there do
        // commas and brackets add line breaks and four spaces per level; for example, {"a":1}
        // becomes "{", a new line with four spaces, "a":1, then a new line and "}".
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
