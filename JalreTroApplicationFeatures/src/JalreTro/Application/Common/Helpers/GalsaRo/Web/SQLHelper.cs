/*
 * Builds the text of a SQL WHERE clause from a list of FilterCondition items, and declares plain
 * holders for a user's login context and a set of WhatsApp service settings. BuildSqlWhereClause
 * keeps a filter only if its column name matches a fixed character pattern and its operator is
 * known. It doubles single quotes in the value through EscapeSql and joins the kept conditions
 * with AND.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.SqlClient;
using System.Web;
using Newtonsoft.Json;
using FluentFTP;

namespace JalreTro.Application.Common.Helpers.GalsaRo.Web
{
    public class SQLHelper
    {
        /// <summary>
        /// A column name passes only if it is made entirely of letters, digits, underscore, dot and
        /// square brackets. For example, dbo.[Qty] passes, while a name containing a space or a
        /// quote fails and its filter is dropped.
        /// </summary>
        private static readonly Regex SafeColumnName = new Regex(@"^[A-Za-z0-9_\.\[\]]+$");

        /// <summary>
        /// Each filter becomes one condition, or null for a bad column or unknown operator; the
        /// nulls are removed. Operator names match case-sensitively. The result is string.Empty
        /// when nothing is left, and otherwise "WHERE " plus the conditions with a trailing space.
        /// Example: Name StartsWith ab together with Qty IsNull gives "WHERE Name LIKE 'ab%' AND
        /// Qty IS NULL ". A null list throws from Select.
        /// </summary>
        public static string BuildSqlWhereClause(List<FilterCondition> filters)
        {
            var whereClauses = filters.Select(f =>
            {
                if (string.IsNullOrEmpty(f.Property) || !SafeColumnName.IsMatch(f.Property))
                    return null;

                switch (f.Operator)
                {
                    case "Contains":
                        // Only quotes are escaped, so % and _ inside Value still act as LIKE
                        // wildcards.
                        return $"{f.Property} LIKE '%{EscapeSql(f.Value)}%'";
                    case "DoesNotContain":
                        return $"{f.Property} NOT LIKE '%{EscapeSql(f.Value)}%'";
                    case "Equals":
                        return $"{f.Property} = '{EscapeSql(f.Value)}'";
                    case "NotEquals":
                        return $"{f.Property} <> '{EscapeSql(f.Value)}'";
                    case "StartsWith":
                        return $"{f.Property} LIKE '{EscapeSql(f.Value)}%'";
                    case "EndsWith":
                        return $"{f.Property} LIKE '%{EscapeSql(f.Value)}'";
                    case "GreaterThan":
                        return $"{f.Property} > '{EscapeSql(f.Value)}'";
                    case "GreaterThanOrEquals":
                        return $"{f.Property} >= '{EscapeSql(f.Value)}'";
                    case "LessThan":
                        return $"{f.Property} < '{EscapeSql(f.Value)}'";
                    case "LessThanOrEquals":
                        return $"{f.Property} <= '{EscapeSql(f.Value)}'";
                    // The four null and empty checks ignore Value entirely.
                    case "IsEmpty":
                        return $"{f.Property} = ''";
                    case "IsNotEmpty":
                        return $"{f.Property} <> ''";
                    case "IsNull":
                        return $"{f.Property} IS NULL";
                    case "IsNotNull":
                        return $"{f.Property} IS NOT NULL";
                    default:
                        return null;
                }
            }).Where(clause => clause != null);

            return whereClauses.Any() ? $"WHERE {string.Join(" AND ", whereClauses)} " : string.Empty;
        }

        /// <summary>
        /// Doubles each single quote, so it's becomes it''s. Null stays null, which the
        /// interpolation above renders as empty text; for example, Equals with a null Value yields
        /// "Col = ''".
        /// </summary>
        public static string EscapeSql(string input)
        {
            return input == null ? null : input.Replace("'", "''");
        }


    }

    public class UserLogin
    {
        public string AcUserID { get; set; }
        public long TimeSpan { get; set; }

        public CompanySystemSetting CompanySystemSetting { get; set; }

        public AcUserSystemSetting UserSystemSetting { get; set; }

        public string defaultLocation { get; set; }

        public string defaultCurrency { get; set; }

    }

    /// <summary>
    /// IsSettingsFound starts false; every other member is a plain string that stays null until
    /// set.
    /// </summary>
    public class WhatsAppSuduSettings
    {

        public string AcWhatsAppStoreID { get; set; }
        public string AcWhatsAppStoreDesc { get; set; }
        public string AcCompanyID { get; set; }
        public string ClientId { get; set; }
        public string ClientPassword { get; set; }
        public bool IsSettingsFound { get; set; } = false;

        public string BaseUrl { get; set; }
        public string WhatsAppRegisterEndPoint { get; set; }
        public string WhatsAppAuthEndPoint { get; set; }
        public string WhatsAppSendMsgEndPoint { get; set; }
        public string WhatsAppCheckBalanceEndPoint { get; set; }
        public string WhatsAppTopUpEndPoint { get; set; }


    }
}
