// Stand-in for the CMS host: CMS.DataEngine, info objects and queries on the CMS database (MariaDB
// through MySqlConnector, connection string CMSConnectionString), and the query safety check.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;

using CMS.Helpers;

using MySqlConnector;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CMS.DataEngine
{
    // An object stored as one row of its type's table: its column values by name.
    public abstract class BaseInfo
    {
        private readonly Dictionary<string, object> mValues = new Dictionary<string, object>();

        protected BaseInfo(string objectType, string tableName, string idColumn)
        {
            ObjectType = objectType;
            TableName = tableName;
            IDColumn = idColumn;
        }

        public string ObjectType { get; private set; }

        public string TableName { get; private set; }

        public string IDColumn { get; private set; }

        public object GetValue(string columnName)
        {
            object value;
            return mValues.TryGetValue(columnName, out value) ? value : null;
        }

        public void SetValue(string columnName, object value)
        {
            mValues[columnName] = (value == DBNull.Value) ? null : value;
        }

        internal void Load(DataRow row)
        {
            foreach (DataColumn column in row.Table.Columns)
            {
                SetValue(column.ColumnName, row[column]);
            }
        }

        // Stores the object as a new row and takes the row's new ID.
        public void Insert()
        {
            var columns = mValues.Keys.Where(c => c != IDColumn).ToList();
            string sql = string.Format("INSERT INTO {0} ({1}) VALUES ({2}); SELECT LAST_INSERT_ID();",
                TableName, string.Join(", ", columns), string.Join(", ", columns.Select(c => "@" + c)));
            DataSet ds = ConnectionHelper.GetConnection().ExecuteQuery(new QueryParameters(sql, mValues));
            SetValue(IDColumn, Convert.ToInt32(ds.Tables[0].Rows[0][0]));
            TouchCacheKeys();
        }

        public void Update()
        {
            string sql = string.Format("UPDATE {0} SET {1} WHERE {2} = @{2}",
                TableName, string.Join(", ", mValues.Keys.Where(c => c != IDColumn).Select(c => c + " = @" + c)), IDColumn);
            ConnectionHelper.GetConnection().ExecuteQuery(new QueryParameters(sql, mValues));
            TouchCacheKeys();
        }

        private void TouchCacheKeys()
        {
            // This stub touches only the byid and all keys of the object type. The CMS, on a
            // change, also touches its other dependency keys, such as the byname and byguid ones.
            CacheHelper.TouchKeys(ObjectType + "|byid|" + GetValue(IDColumn), ObjectType + "|all");
        }

        internal JObject ToJObject()
        {
            return JObject.FromObject(mValues);
        }

        // The object as the JSON object {"name": {column: value, ...}}.
        public string ToJSON(string name, bool indented)
        {
            return new JObject(new JProperty(name, ToJObject())).ToString(indented ? Formatting.Indented : Formatting.None);
        }
    }

    public class InfoObjectCollection : List<BaseInfo>
    {
    }

    public class InfoObjectCollection<T> : InfoObjectCollection where T : BaseInfo
    {
        public T FirstItem
        {
            get { return (Count > 0) ? (T)this[0] : null; }
        }
    }

    public static class InfoObjectCollectionExtensions
    {
        // The info objects as the JSON fragment "name": [{...}, ...].
        public static string ToJSON(this IEnumerable<object> items, string name, bool indented)
        {
            var array = new JArray(items.Cast<BaseInfo>().Select(i => i.ToJObject()));
            return JsonConvert.ToString(name) + ": " + array.ToString(indented ? Formatting.Indented : Formatting.None);
        }
    }

    public class InfoDataSet<T> where T : BaseInfo
    {
        public InfoDataSet(InfoObjectCollection<T> items)
        {
            Items = items;
        }

        public InfoObjectCollection<T> Items { get; private set; }
    }

    // Query for the info objects of one type, run on the database when its result is first read.
    public class ObjectQuery<T> : IEnumerable<T> where T : BaseInfo, new()
    {
        private readonly List<string> mConditions = new List<string>();
        private readonly Dictionary<string, object> mParameters = new Dictionary<string, object>();
        private InfoObjectCollection<T> mItems;

        public ObjectQuery<T> WhereEquals(string columnName, object value)
        {
            string parameter = "p" + mParameters.Count;
            mParameters[parameter] = value;
            return Where(columnName + " = @" + parameter);
        }

        public ObjectQuery<T> Where(string whereCondition)
        {
            if (!string.IsNullOrEmpty(whereCondition))
            {
                mConditions.Add("(" + whereCondition + ")");
            }
            mItems = null;
            return this;
        }

        public InfoDataSet<T> TypedResult
        {
            get
            {
                if (mItems == null)
                {
                    string table = new T().TableName;
                    string where = (mConditions.Count > 0) ? " WHERE " + string.Join(" AND ", mConditions) : "";
                    DataSet ds = ConnectionHelper.GetConnection().ExecuteQuery(new QueryParameters("SELECT * FROM " + table + where, mParameters));
                    mItems = new InfoObjectCollection<T>();
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        var item = new T();
                        item.Load(row);
                        mItems.Add(item);
                    }
                }
                return new InfoDataSet<T>(mItems);
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return TypedResult.Items.Cast<T>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class QueryParameters
    {
        public QueryParameters(string queryText, IDictionary<string, object> parameters)
        {
            QueryText = queryText;
            Parameters = parameters;
        }

        public string QueryText { get; private set; }

        public IDictionary<string, object> Parameters { get; private set; }
    }

    public static class ConnectionHelper
    {
        private static readonly string mConnectionString = ConfigurationManager.ConnectionStrings["CMSConnectionString"].ConnectionString;

        public static GeneralConnection GetConnection()
        {
            return new GeneralConnection(mConnectionString);
        }
    }

    public class GeneralConnection
    {
        private readonly string mConnectionString;

        public GeneralConnection(string connectionString)
        {
            mConnectionString = connectionString;
        }

        public DataSet ExecuteQuery(QueryParameters query)
        {
            using (var connection = new MySqlConnection(mConnectionString))
            using (var command = new MySqlCommand(query.QueryText, connection))
            {
                foreach (var parameter in query.Parameters ?? new Dictionary<string, object>())
                {
                    command.Parameters.AddWithValue("@" + parameter.Key, parameter.Value ?? DBNull.Value);
                }
                var ds = new DataSet();
                new MySqlDataAdapter(command).Fill(ds);
                return ds;
            }
        }
    }

    public static class SqlHelper
    {
        public static string EscapeQuotes(string text)
        {
            return text.Replace("'", "''");
        }
    }

    public enum QueryScopeEnum
    {
        // Reading data: one SELECT statement.
        Data
    }

    public static class SqlSecurityHelper
    {
        private static readonly Regex mLiteralsAndComments = new Regex(@"'(?:[^']|'')*'|--[^\n]*|#[^\n]*|/\*.*?\*/", RegexOptions.Singleline);
        private static readonly Regex mChanges = new Regex(@"\b(INSERT|UPDATE|DELETE|REPLACE|MERGE|INTO|CREATE|ALTER|DROP|TRUNCATE|RENAME|GRANT|REVOKE|CALL|EXEC|EXECUTE|SET|LOCK)\b", RegexOptions.IgnoreCase);

        // Passes a query that stays in the scope: in the data scope one SELECT statement, which changes
        // neither data nor schema.
        public static bool CheckQuery(string query, QueryScopeEnum scope)
        {
            string code = mLiteralsAndComments.Replace(query, " ").Trim().TrimEnd(';');
            return Regex.IsMatch(code, @"^SELECT\b", RegexOptions.IgnoreCase) && !code.Contains(";") && !mChanges.IsMatch(code);
        }
    }
}
