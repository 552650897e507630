// Stand-in for the CMS host: CMS.Helpers, the in-memory cache and the value and request helpers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;

namespace CMS.Helpers
{
    public class CMSCacheDependency
    {
        public CMSCacheDependency(IEnumerable<string> keys)
        {
            Keys = keys.Select(k => k.ToLowerInvariant()).ToList();
        }

        public List<string> Keys { get; private set; }
    }

    public class CacheSettings
    {
        public CacheSettings(double cacheMinutes, params object[] keyParts)
        {
            CacheMinutes = cacheMinutes;
            Key = string.Join("|", keyParts);
        }

        public double CacheMinutes { get; private set; }

        public string Key { get; private set; }

        public bool Cached
        {
            get { return CacheMinutes > 0; }
        }

        public CMSCacheDependency CacheDependency { get; set; }
    }

    public static class CacheHelper
    {
        private class Entry
        {
            public object Value;
            public DateTime Expires;
            public List<string> Dependencies;
        }

        private static readonly Dictionary<string, Entry> mEntries = new Dictionary<string, Entry>();

        // Gives the cached value of the settings' key, or loads it and keeps it for the settings'
        // minutes, until a key of the dependency that the load method set is touched.
        public static T Cache<T>(Func<CacheSettings, T> loadMethod, CacheSettings settings)
        {
            Entry entry;
            lock (mEntries)
            {
                if (settings.Cached && mEntries.TryGetValue(settings.Key, out entry) && entry.Expires > DateTime.Now)
                {
                    return (T)entry.Value;
                }
            }

            T value = loadMethod(settings);
            if (settings.Cached)
            {
                lock (mEntries)
                {
                    mEntries[settings.Key] = new Entry
                    {
                        Value = value,
                        Expires = DateTime.Now.AddMinutes(settings.CacheMinutes),
                        Dependencies = (settings.CacheDependency != null) ? settings.CacheDependency.Keys : new List<string>()
                    };
                }
            }
            return value;
        }

        public static CMSCacheDependency GetCacheDependency(List<string> keys)
        {
            return new CMSCacheDependency(keys);
        }

        // Drops every cached value that depends on one of the keys.
        public static void TouchKeys(params string[] keys)
        {
            var touched = keys.Select(k => k.ToLowerInvariant()).ToList();
            lock (mEntries)
            {
                foreach (var key in mEntries.Where(p => p.Value.Dependencies.Intersect(touched).Any()).Select(p => p.Key).ToList())
                {
                    mEntries.Remove(key);
                }
            }
        }
    }

    public static class DataHelper
    {
        public static bool IsEmpty(object value)
        {
            return value == null || value == DBNull.Value || value as string == "";
        }

        public static bool DataSourceIsEmpty(object source)
        {
            // A DataSet is not IEnumerable, so this stub reports every DataSet as empty, even one
            // with rows. The CMS helper looks at the DataSet's rows.
            var items = source as IEnumerable;
            return items == null || !items.Cast<object>().Any();
        }
    }

    public static class ValidationHelper
    {
        public static string GetString(object value, string defaultValue)
        {
            return DataHelper.IsEmpty(value) ? defaultValue : value.ToString();
        }

        public static int GetInteger(object value, int defaultValue)
        {
            int result;
            return int.TryParse(GetString(value, ""), out result) ? result : defaultValue;
        }

        public static bool GetBoolean(object value, bool defaultValue)
        {
            bool result;
            return bool.TryParse(GetString(value, ""), out result) ? result : defaultValue;
        }
    }

    public static class QueryHelper
    {
        public static int GetInteger(string name, int defaultValue)
        {
            return ValidationHelper.GetInteger(HttpContext.Current.Request.QueryString[name], defaultValue);
        }
    }

    public static class RequestHelper
    {
        public static bool IsPostBack()
        {
            var page = HttpContext.Current.CurrentHandler as Page;
            return page != null && page.IsPostBack;
        }
    }

    public static class HTMLHelper
    {
        public static string HTMLEncode(string text)
        {
            return HttpUtility.HtmlEncode(text);
        }
    }
}
