// Stand-in for the CMS host: the admin UI's page and control bases (CMS.UIControls,
// CMS.FormEngine.Web.UI), the breadcrumb item (CMS.FormEngine) and the event log (CMS.Core).
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using CMS.FormEngine;
using CMS.Helpers;
using CMS.Membership;

namespace CMS.UIControls
{
    public class CMSPage : Page
    {
        private readonly CMSMasterPage mCurrentMaster = new CMSMasterPage();

        public CurrentUserInfo CurrentUser
        {
            get { return MembershipContext.AuthenticatedUser; }
        }

        public CMSMasterPage CurrentMaster
        {
            get { return mCurrentMaster; }
        }

        // Ends the response with status 403 and the message.
        public static void RedirectToAccessDenied(string message)
        {
            // The CMS's own RedirectToAccessDenied redirects to its access-denied page. This stub
            // instead ends the current response in place, with a 403 status and the encoded
            // message as the whole body.
            HttpResponse response = HttpContext.Current.Response;
            response.Clear();
            response.StatusCode = 403;
            response.Write(HTMLHelper.HTMLEncode(message));
            response.End();
        }

        public void ShowError(string text)
        {
            Form.Controls.AddAt(0, new LiteralControl("<div class=\"alert-error\">" + HTMLHelper.HTMLEncode(text) + "</div>"));
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // The page's plcSites stands where the CMS master page shows its site selector panel
            Control sites = FindControl("plcSites");
            if (sites != null)
            {
                sites.Visible = CurrentMaster.DisplaySiteSelectorPanel;
            }
        }
    }

    public class CMSMasterPage
    {
        public bool DisplaySiteSelectorPanel { get; set; }
    }

    public class CMSModalPage : CMSPage
    {
        private readonly PageTitle mPageTitle = new PageTitle();

        public PageTitle PageTitle
        {
            get { return mPageTitle; }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            Form.Controls.AddAt(0, new LiteralControl("<h1>" + HTMLHelper.HTMLEncode(PageTitle.TitleText) + "</h1>"));
        }
    }

    public class PageTitle
    {
        public string TitleText { get; set; }
    }

    public class HelpControl : UserControl
    {
    }

    // Renders its items into the container that the subclass's markup gives.
    public abstract class Breadcrumbs : UserControl
    {
        private readonly List<BreadcrumbItem> mItems = new List<BreadcrumbItem>();

        public List<BreadcrumbItem> Items
        {
            get { return mItems; }
        }

        protected abstract PlaceHolder BreadcrumbsContainer { get; }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            foreach (BreadcrumbItem item in Items)
            {
                if (BreadcrumbsContainer.Controls.Count > 0)
                {
                    BreadcrumbsContainer.Controls.Add(new LiteralControl(" &gt; "));
                }
                BreadcrumbsContainer.Controls.Add(new HyperLink { Text = HTMLHelper.HTMLEncode(item.Text), NavigateUrl = item.RedirectUrl });
            }
        }
    }
}

namespace CMS.FormEngine
{
    public class BreadcrumbItem
    {
        public string Text { get; set; }

        public string RedirectUrl { get; set; }
    }
}

namespace CMS.FormEngine.Web.UI
{
    public abstract class FormEngineUserControl : UserControl
    {
        public virtual object Value { get; set; }

        public virtual string GetWhereCondition()
        {
            return null;
        }
    }
}

namespace CMS.Core
{
    // The event log: the host's console (standard error).
    public static class EventLogProvider
    {
        public static void LogException(string source, string eventCode, Exception ex, string additionalMessage)
        {
            Console.Error.WriteLine("{0:u} ERROR {1} {2}: {3}{4}{5}", DateTime.Now, source, eventCode, additionalMessage, Environment.NewLine, ex);
        }
    }
}
