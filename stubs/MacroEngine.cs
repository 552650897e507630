// Stand-in for the CMS host: CMS.MacroEngine. A macro {% expression|(user)NAME|(hash)H %} is a dotted
// path from CurrentUser, CurrentSite, GlobalObjects.Users|Roles|Sites or a named value, then column
// names; it is signed by NAME with H, a hash of the expression and the user name.
using System;
using System.Collections.Generic;
using System.Data;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

using CMS.DataEngine;
using CMS.Membership;
using CMS.SiteProvider;

namespace CMS.MacroEngine
{
    public class EvaluationResult
    {
        public object Result { get; set; }

        public bool SecurityPassed { get; set; }
    }

    public static class MacroProcessor
    {
        public static string RemoveDataMacroBrackets(string macro)
        {
            return Regex.Replace(macro, @"^\s*\{%|%\}\s*$", "");
        }
    }

    public static class MacroSecurityProcessor
    {
        internal static readonly Regex SecurityParams = new Regex(@"\|\(user\)(?<user>[^|%]*)(\|\(hash\)(?<hash>[^|%]*))?");
        private static readonly Regex mMacros = new Regex(@"\{%(?<expression>.*?)%\}", RegexOptions.Singleline);

        // The macro without its security parameters; the user name that signed it, or null.
        public static string RemoveMacroSecurityParams(string macro, out string userName)
        {
            Match match = SecurityParams.Match(macro);
            userName = match.Success ? match.Groups["user"].Value.Trim() : null;
            return SecurityParams.Replace(macro, "");
        }

        // Signs every macro in the data set's text values anew, by the given user.
        public static void RefreshSecurityParameters(DataSet data, string userName)
        {
            foreach (DataTable table in data.Tables)
            {
                foreach (DataRow row in table.Rows)
                {
                    foreach (DataColumn column in table.Columns)
                    {
                        var text = row[column] as string;
                        if (text != null)
                        {
                            row[column] = mMacros.Replace(text, m =>
                            {
                                string ignored;
                                string expression = RemoveMacroSecurityParams(m.Groups["expression"].Value, out ignored).Trim();
                                return "{% " + expression + "|(user)" + userName + "|(hash)" + GetHash(expression, userName) + " %}";
                            });
                        }
                    }
                }
            }
        }

        internal static string GetHash(string expression, string userName)
        {
            using (var sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(expression + "|" + userName)));
            }
        }
    }

    public static class MacroContext
    {
        private static readonly MacroResolver mGlobalResolver = new MacroResolver();

        public static MacroResolver GlobalResolver
        {
            get { return mGlobalResolver; }
        }
    }

    public class MacroResolver
    {
        private readonly Dictionary<string, object> mNamedData = new Dictionary<string, object>();

        // The global resolver holds no named data, so a child starts empty
        public MacroResolver CreateChild()
        {
            return new MacroResolver();
        }

        public void SetNamedSourceData(string name, object value)
        {
            mNamedData[name] = value;
        }

        // Evaluates an expression whose signature is valid and whose signing user exists.
        public EvaluationResult ResolveMacroExpression(string expression, bool keepObjectsAsResult, bool raiseErrors)
        {
            // This stub ignores keepObjectsAsResult and raiseErrors. It always returns the
            // resolved object and never throws for an expression it cannot evaluate.
            string userName;
            string path = MacroSecurityProcessor.RemoveMacroSecurityParams(expression, out userName).Trim();
            Match signature = MacroSecurityProcessor.SecurityParams.Match(expression);

            var result = new EvaluationResult();
            result.SecurityPassed = signature.Success
                && signature.Groups["hash"].Value.Trim() == MacroSecurityProcessor.GetHash(path, userName)
                && new ObjectQuery<UserInfo>().WhereEquals("UserName", userName).TypedResult.Items.FirstItem != null;
            if (result.SecurityPassed)
            {
                result.Result = Evaluate(path.Split('.'));
            }
            return result;
        }

        /// <summary>
        /// Only dotted paths resolve. An expression with operators or method calls, which the CMS
        /// macro language evaluates, gives null here, because its first segment matches no source.
        /// </summary>
        private object Evaluate(string[] names)
        {
            object current;
            mNamedData.TryGetValue(names[0].Trim(), out current);
            int next = 1;
            switch (names[0].Trim())
            {
                case "CurrentUser":
                    current = MembershipContext.AuthenticatedUser;
                    break;
                case "CurrentSite":
                    current = SiteContext.CurrentSite;
                    break;
                case "GlobalObjects":
                    current = (names.Length > 1) ? GetObjects(names[1].Trim()) : null;
                    next = 2;
                    break;
            }

            for (int i = next; i < names.Length && current != null; i++)
            {
                var info = current as BaseInfo;
                current = (info != null) ? info.GetValue(names[i].Trim()) : null;
            }
            return current;
        }

        private static InfoObjectCollection GetObjects(string name)
        {
            switch (name)
            {
                case "Users":
                    return new ObjectQuery<UserInfo>().TypedResult.Items;
                case "Roles":
                    return new ObjectQuery<RoleInfo>().TypedResult.Items;
                case "Sites":
                    return new ObjectQuery<SiteInfo>().TypedResult.Items;
            }
            return null;
        }
    }
}
