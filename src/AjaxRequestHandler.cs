using System;

using CMS.Core;

using Newtonsoft.Json;

/// <summary>
/// What the request handlers answer on failure, and where their exceptions are logged.
/// </summary>
public static class AjaxRequestHandler
{
    public static string GetJsonErrorResult(string message)
    {
        return JsonConvert.SerializeObject(new { success = false, error = message });
    }

    public static void LogException(Exception ex, AjaxHelper.AjaxHandlerInfo handler)
    {
        EventLogProvider.LogException("AjaxHelper", "HANDLER", ex, string.Format("Handler '{0}' (ID {1})", handler.AjaxHandlerName, handler.AjaxHandlerID));
    }
}
