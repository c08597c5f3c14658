// Part of the SQL Server stand-in: the T-SQL built-ins and AS-8X functions that SQLite lacks, and the
// comparison that is blind to case and to trailing spaces.
using System;
using System.Globalization;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace SqlServerStub
{
    public static class Functions
    {
        public static void Register(SqliteConnection connection)
        {
            connection.CreateCollation("TSQL", Compare);
            connection.CreateCollation("TSQLINT", CompareAsNumbers);
            connection.CreateFunction("tsql_cast", (object value, string type) => Cast(value, type, null));
            connection.CreateFunction("tsql_convert", (string type, object value) => Cast(value, type, null));
            connection.CreateFunction("tsql_convert", (string type, object value, long style) => Cast(value, type, style));
            connection.CreateFunction("tsql_getdate", () => Values.FormatDate(DateTime.Now), isDeterministic: false);
            connection.CreateFunction("tsql_charindex", (string needle, string text) => CharIndex(needle, text, 1));
            connection.CreateFunction("tsql_charindex", (string needle, string text, long start) => CharIndex(needle, text, start));
            // Negative counts are clamped to 0 here, while SQL Server's LEFT and RIGHT raise an
            // invalid length error.
            connection.CreateFunction("tsql_left", (string text, long n) => text?.Substring(0, (int)Math.Min(Math.Max(n, 0), text.Length)));
            connection.CreateFunction("tsql_right", (string text, long n) => text?.Substring(text.Length - (int)Math.Min(Math.Max(n, 0), text.Length)));
            connection.CreateFunction("tsql_len", (string text) => text == null ? (long?)null : text.TrimEnd(' ').Length);
            connection.CreateFunction("tsql_year", (object date) => date == null ? (long?)null : Values.ToDateTime(date).Year);
            connection.CreateFunction("tsql_month", (object date) => date == null ? (long?)null : Values.ToDateTime(date).Month);
            connection.CreateFunction("tsql_day", (object date) => date == null ? (long?)null : Values.ToDateTime(date).Day);
            // A negative count gives an empty string here, whereas SQL Server's REPLICATE returns
            // NULL.
            connection.CreateFunction("tsql_replicate", (string text, long n) => text == null ? null : string.Concat(Enumerable.Repeat(text, (int)Math.Max(n, 0))));
            connection.CreateFunction("tsql_stuff", (string text, long start, long length, string replacement) => Stuff(text, start, length, replacement));
            // A negative count gives an empty string here, whereas SQL Server's SPACE returns
            // NULL.
            connection.CreateFunction("tsql_space", (long n) => new string(' ', (int)Math.Max(n, 0)));
            connection.CreateFunction("asf_RekvValue", (string body, string name) => RekvValue(body, name));
            connection.CreateFunction("asfe_GetApprovalParam", (string parameter, string docType, object suid) => ApprovalParam(connection, parameter, docType, suid));
            connection.CreateFunction("asf_UpdateRekvValue", (string body, string name, object value) => UpdateRekvValue(body, name, Values.ToText(value)));
        }

        /// <summary>
        /// T-SQL comparison of strings: dates by their value (yyyyMMdd against a stored date), other text
        /// blind to case and to trailing spaces.
        /// </summary>
        public static int Compare(string a, string b)
        {
            if (Values.IsDateText(a) || Values.IsDateText(b))
            {
                string da = DateKey(a), db = DateKey(b);
                if (da != null && db != null)
                {
                    return string.CompareOrdinal(da, db);
                }
            }
            return string.Compare(a.TrimEnd(' '), b.TrimEnd(' '), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// T-SQL comparison of a text with an integer: int outranks char, so a text that holds a number compares
        /// as that number ('04' = 4); one that holds none is not equal.
        /// </summary>
        public static int CompareAsNumbers(string a, string b)
        {
            if (long.TryParse(a, NumberStyles.Integer, CultureInfo.InvariantCulture, out long x) && long.TryParse(b, NumberStyles.Integer, CultureInfo.InvariantCulture, out long y))
            {
                return x.CompareTo(y);
            }
            // Text that is not an integer falls back to text comparison here, whereas SQL Server
            // raises a conversion error.
            return Compare(a, b);
        }

        private static string DateKey(string s)
        {
            if (Values.IsDateText(s))
            {
                return s;
            }
            s = s.Trim();
            if (s.Length == 8 && s.All(char.IsDigit))
            {
                return $"{s.Substring(0, 4)}-{s.Substring(4, 2)}-{s.Substring(6, 2)} 00:00:00.000";
            }
            return null;
        }

        /// <summary>
        /// An approval setting of a document type, the user's own (fSUID) before everyone's (-1); 0 when unset.
        /// </summary>
        private static long ApprovalParam(SqliteConnection connection, string parameter, string docType, object suid)
        {
            using var command = connection.CreateCommand();
            command.CommandText = @"SELECT fVALUE FROM APPRPARAMS
                                    WHERE fPARID = @parameter COLLATE TSQL AND fDOCTYPE = @docType COLLATE TSQL AND fSUID IN (@suid, -1)
                                    ORDER BY fSUID DESC LIMIT 1";
            command.Parameters.AddWithValue("@parameter", parameter ?? "");
            command.Parameters.AddWithValue("@docType", docType ?? "");
            command.Parameters.AddWithValue("@suid", suid == null || suid is DBNull ? -1L : Values.ToLong(suid));
            return Values.ToLong(command.ExecuteScalar() ?? 0L);
        }

        private static string Stuff(string text, long start, long length, string replacement)
        {
            // A start one past the end appends the replacement here, whereas SQL Server's STUFF
            // returns NULL when start exceeds the length.
            if (text == null || start < 1 || start > text.Length + 1 || length < 0)
            {
                return null;
            }
            int index = (int)start - 1;
            return text.Remove(index, (int)Math.Min(length, text.Length - index)).Insert(index, replacement ?? "");
        }

        private static long CharIndex(string needle, string text, long start)
        {
            if (needle == null || text == null)
            {
                return 0;
            }
            int from = (int)Math.Max(start - 1, 0);
            // This always ignores case, whereas SQL Server's CHARINDEX follows the collation of
            // its inputs.
            return from > text.Length ? 0 : text.IndexOf(needle, from, StringComparison.OrdinalIgnoreCase) + 1;
        }

        /// <summary>
        /// T-SQL CAST / CONVERT of a value to a type named as in T-SQL.
        /// </summary>
        public static object Cast(object value, string type, long? style)
        {
            if (value == null || value is DBNull)
            {
                return null;
            }
            string name = type.Trim().ToLowerInvariant();
            string bare = name.Split('(')[0].Trim();
            int length = name.Contains('(') && int.TryParse(name.Split('(', ')')[1].Split(',')[0], out int l) ? l : 30;
            switch (bare)
            {
                case "int": case "integer": case "smallint": case "tinyint": case "bigint":
                    return Values.ToLong(value);
                case "bit":
                    return Values.ToBool(value) ? 1L : 0L;
                case "money": case "smallmoney": case "decimal": case "numeric":
                    var sqlType = SqlType.FromName(name);
                    return (double)Math.Round(Values.ToDecimal(value), sqlType.Scale == 0 && bare.StartsWith("m") ? 4 : sqlType.Scale);
                case "float": case "real":
                    return Values.ToDouble(value);
                case "date":
                    return Values.FormatDate(Values.ToDateTime(value).Date);
                case "datetime": case "smalldatetime": case "datetime2":
                    return Values.FormatDate(Values.ToDateTime(value));
                case "char": case "nchar": case "varchar": case "nvarchar":
                    string text;
                    // Only style 112 on date text is applied here; SQL Server also formats dates
                    // by other styles such as 103 or 120, which this stub ignores.
                    if (style == 112 && value is string s && Values.IsDateText(s))
                    {
                        text = Values.ToDateTime(s).ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        text = Values.ToText(value);
                    }
                    if (!name.Contains("max") && text.Length > length)
                    {
                        text = text.Substring(0, length);
                    }
                    return bare.EndsWith("char") && !bare.Contains("var") ? text.PadRight(length) : text;
            }
            return value;
        }

        /// <summary>
        /// The value of the NAME:value line of a document body (CRLF lines), NULL when the body has none.
        /// </summary>
        public static string RekvValue(string body, string name)
        {
            if (body == null || name == null)
            {
                return null;
            }
            string prefix = name.Trim() + ":";
            foreach (string line in body.Split("\r\n"))
            {
                if (line.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(prefix.Length).TrimEnd(' ');
                }
            }
            return null;
        }

        public static string UpdateRekvValue(string body, string name, string value)
        {
            body ??= "";
            string prefix = name.Trim().ToUpperInvariant() + ":";
            var lines = body.Split("\r\n").ToList();
            int index = lines.FindIndex(line => line.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
            if (index >= 0)
            {
                lines[index] = prefix + value;
                return string.Join("\r\n", lines);
            }
            if (!body.EndsWith("\r\n"))
            {
                body += "\r\n";
            }
            return body + prefix + value + "\r\n";
        }
    }
}
