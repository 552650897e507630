/*
 * Exercises AjaxHandlerService directly against the database. Each test inserts fresh handlers
 * through NewHandler and reads the service's JSON answers through Run. The tests share static
 * state: ActAs replaces HttpContext.Current, which decides the current user and site for macros,
 * and it stays set for later calls. The static constructor must open the connection before any
 * ActAs runs. PageTests also uses NewHandler to create handlers that the host then shows.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;

using AjaxHelper;
using CMS.DataEngine;
using CMS.Membership;

using Newtonsoft.Json.Linq;
using Xunit;

// AjaxHandlerService on handlers stored through the module's info classes.
public class ServiceTests
{
    // The connection string first: outside a hosted application, Mono's System.Web reads no
    // configuration once ActAs has set a request
    static ServiceTests()
    {
        ConnectionHelper.GetConnection();
    }

    public static AjaxHandlerInfo NewHandler(string type, string urlPath, string dataSource, int cacheMinutes = 0)
    {
        // The GUID keeps handler names distinct, since the tests insert rows into the shared
        // database and delete none.
        var handler = new AjaxHandlerInfo { AjaxHandlerName = "Test " + Guid.NewGuid(), AjaxHandlerType = type, AjaxHandlerUrlPath = urlPath, AjaxHandlerDataSource = dataSource, AjaxHandlerCacheDuration = cacheMinutes };
        handler.Insert();
        return handler;
    }

    private static JObject Run(AjaxHandlerInfo handler, string urlPath = null)
    {
        // Successful answers carry Data, IsScalar and Success. Failures carry lowercase success
        // and error, and the tests read those keys as given.
        return JObject.Parse(new AjaxHandlerService(handler).GetResponse(urlPath));
    }

    // The request of a page on the seeded site, as the user named by the CMSUser cookie
    private static CurrentUserInfo ActAs(string userName)
    {
        HttpContext.Current = null;
        var request = new HttpRequest("", "http://127.0.0.1/api", "");
        request.Cookies.Add(new HttpCookie("CMSUser", userName));
        HttpContext.Current = new HttpContext(request, new HttpResponse(TextWriter.Null));
        // Read while the new context is set. An unknown name gives an empty user without
        // privilege.
        return MembershipContext.AuthenticatedUser;
    }

    [Fact]
    public void SqlHandler_FillsWildcardsAndAnswersScalarOrTable()
    {
        // ##name## is replaced by the {name} segment of the path, so 'api/count/editor' counts the
        // user 'editor' and gives 1.
        var count = NewHandler("SQL", "api/count/{name}", "SELECT COUNT(*) FROM CMS_User WHERE UserName = N'##name##'");
        var one = Run(count, "api/count/editor");
        Assert.Equal(1, (int)one["Data"]);
        Assert.True((bool)one["IsScalar"]);
        // A quote in the wildcard value must not break the query: it runs and simply matches no
        // user.
        var quoted = Run(count, "api/count/O'Brien");
        Assert.True((bool)quoted["Success"]);
        Assert.Equal(0, (int)quoted["Data"]);
        // Even with no quotes around the placeholder, 'editor' is expected to select UserID 2.
        var bare = NewHandler("SQL", "api/id/{name}", "SELECT UserID FROM CMS_User WHERE UserName = ##name##");
        Assert.Equal(2, (int)Run(bare, "api/id/editor")["Data"]);

        // A query returning rows and columns answers an array of row objects, with IsScalar false.
        var table = Run(NewHandler("SQL", "api/users", "SELECT UserID, UserName FROM CMS_User ORDER BY UserID"));
        Assert.False((bool)table["IsScalar"]);
        Assert.Equal(new[] { "administrator", "editor" }, table["Data"].Select(r => (string)r["UserName"]));
    }

    [Fact]
    public void SqlHandler_RefusesOrReportsWhatItCannotRun()
    {
        // A {id} wildcard in the path with no ##id## in the SQL is refused before running.
        var missing = Run(NewHandler("SQL", "api/users/{id}", "SELECT 1"), "api/users/5");
        Assert.Equal("Handler data source doesn't contain a placeholder for wildcard 'id'", (string)missing["error"]);

        // A statement that is not a plain query is rejected with a message naming it malicious.
        Assert.Contains("malicious", (string)Run(NewHandler("SQL", "api/drop", "DELETE FROM CMS_User"))["error"]);

        var log = new StringWriter();
        // In the stubs, EventLogProvider writes to standard error, so capturing it shows that the
        // failure was logged with the handler's name.
        Console.SetError(log);
        var failing = NewHandler("SQL", "api/fail", "SELECT * FROM NoSuchTable");
        var error = Run(failing);
        Assert.False((bool)error["success"]);
        Assert.Contains("NoSuchTable", (string)error["error"]);
        Assert.Contains(failing.AjaxHandlerName, log.ToString());
    }

    [Fact]
    public void CachedAnswer_IsDroppedWhenThePermissionRecordChanges()
    {
        // Cached for 10 minutes. The data source starts empty because the query needs the
        // handler's ID, which exists only after Insert.
        var handler = NewHandler("SQL", "api/public", "", 10);
        var security = new AjaxHandlerRolePermissionInfo { AjaxHandlerID = handler.AjaxHandlerID, AjaxHandlerIsPublic = false };
        security.Insert();
        handler.AjaxHandlerDataSource = "SELECT AjaxHandlerIsPublic FROM AjaxHelper_AjaxHandlerRolePermission WHERE AjaxHandlerID = " + handler.AjaxHandlerID;
        handler.Update();
        Assert.False((bool)Run(handler)["Data"]);

        string sql = "UPDATE AjaxHelper_AjaxHandlerRolePermission SET AjaxHandlerIsPublic = 1 WHERE AjaxHandlerID = " + handler.AjaxHandlerID;
        // This changes the row behind the info classes, so the cached answer stays false.
        ConnectionHelper.GetConnection().ExecuteQuery(new QueryParameters(sql, null));
        Assert.False((bool)Run(handler)["Data"]);

        security.AjaxHandlerIsPublic = true;
        // Saving through the info class drops the cached answer, and the query runs again and
        // returns true.
        security.Update();
        Assert.True((bool)Run(handler)["Data"]);
    }

    [Fact]
    public void MacroHandler_AnswersCollectionObjectOrScalar()
    {
        ActAs("editor");
        // '|(user)administrator' signs the macro as that user. The seeded data is expected to hold
        // five roles.
        var roles = Run(NewHandler("Macro", "api/roles", "{% GlobalObjects.Roles|(user)administrator|(hash)old %}"));
        Assert.Equal(5, roles["Data"].Count());
        Assert.False((bool)roles["IsScalar"]);
        Assert.Equal("Local", (string)Run(NewHandler("Macro", "api/site", "{% CurrentSite |(user)editor %}"))["Data"]["SiteName"]);
        // The macro is signed by the administrator, yet CurrentUser resolves to the editor that
        // ActAs set.
        var name = Run(NewHandler("Macro", "api/me", "{% CurrentUser.UserName |(user)administrator %}"));
        Assert.Equal("editor", (string)name["Data"]);
        Assert.True((bool)name["IsScalar"]);
        // Wildcards are filled inside macros as well as SQL.
        var echo = NewHandler("Macro", "api/echo/{name}", "{% ##name## |(user)administrator %}");
        Assert.Equal("editor", (string)Run(echo, "api/echo/editor")["Data"]);
    }

    [Fact]
    public void MacroHandler_ReportsFailedSecurityAndNull()
    {
        // An unsigned macro fails the security check, and the message shows an empty signer.
        Assert.Equal("Macro security didn't pass for macro signed by ''", (string)Run(NewHandler("Macro", "api/a", "{% CurrentUser.UserName %}"))["error"]);
        Assert.Equal("Macro resulted in NULL value", (string)Run(NewHandler("Macro", "api/c", "{% CurrentUser.NoSuchColumn |(user)administrator %}"))["error"]);
    }

    [Fact]
    public void Authorization_FollowsAdminRecordPublicAndRoles()
    {
        // The editor is captured before ActAs switches the context to the administrator. The
        // checks below receive users explicitly.
        CurrentUserInfo editor = ActAs("editor");
        var handler = NewHandler("SQL", "api/x", "SELECT 1");
        var service = new AjaxHandlerService(handler);
        Assert.True(service.UserIsAuthorizedPerHandler(ActAs("administrator")));
        // With no security record, only the administrator passes.
        Assert.False(service.HasSecurity());
        Assert.False(service.UserIsAuthorizedPerHandler(editor));

        var security = new AjaxHandlerRolePermissionInfo { AjaxHandlerID = handler.AjaxHandlerID, AjaxHandlerIsPublic = true };
        security.Insert();
        Assert.True(new AjaxHandlerService(handler).UserIsAuthorizedPerHandler(editor));

        // The editor has the global role 1 and the role 2 of the seeded site
        security.AjaxHandlerIsPublic = false;
        // Allowed roles are a semicolon-separated list of role IDs. Neither 3 nor 5 is one of the
        // editor's roles.
        security.AjaxHandlerAllowedRoles = "3;5";
        security.Update();
        Assert.False(new AjaxHandlerService(handler).UserIsAuthorizedPerHandler(editor));
        security.AjaxHandlerAllowedRoles = "3;2";
        security.Update();
        Assert.True(new AjaxHandlerService(handler).UserIsAuthorizedPerHandler(editor));
        // The record keeps its ID across updates.
        Assert.Equal(security.AjaxHandlerRolePermissionID, new AjaxHandlerService(handler).GetHandlerSecurity().AjaxHandlerRolePermissionID);
    }
}
