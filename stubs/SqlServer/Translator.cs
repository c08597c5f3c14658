// Part of the SQL Server stand-in: parses T-SQL with ScriptDom and rewrites each statement for SQLite,
// keeping the T-SQL meaning that the service's queries rely on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStub
{
    public enum StatementKind
    {
        Query,
        NonQuery,
        Begin,
        Commit,
        Rollback,
        RollbackIfActive,
        Ignore
    }

    public class Statement
    {
        public StatementKind Kind;
        public string Sql;
        public List<SqlType> Types = new List<SqlType>();
    }

    public static class Translator
    {
        private static readonly HashSet<string> TableHints = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "nolock", "holdlock", "updlock", "rowlock", "readpast", "tablock", "tablockx", "xlock", "readuncommitted", "readcommitted", "serializable", "paglock", "nowait", "index"
        };

        private static readonly Dictionary<string, string> Functions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["isnull"] = "ifnull",
            ["getdate"] = "tsql_getdate",
            ["substring"] = "substr",
            ["charindex"] = "tsql_charindex",
            ["left"] = "tsql_left",
            ["right"] = "tsql_right",
            ["len"] = "tsql_len",
            ["year"] = "tsql_year",
            ["month"] = "tsql_month",
            ["day"] = "tsql_day",
            ["dateadd"] = "tsql_dateadd",
            ["datediff"] = "tsql_datediff",
            ["replicate"] = "tsql_replicate",
            ["space"] = "tsql_space",
            ["str"] = "tsql_str",
            ["stuff"] = "tsql_stuff"
        };

        public static List<Statement> Translate(string tsql)
        {
            var parser = new TSql160Parser(true);
            var fragment = parser.Parse(new StringReader(tsql), out IList<ParseError> errors);
            if (errors.Count > 0)
            {
                // Every parse error comes back as number 102 with the parser's message, whereas
                // SQL Server reports a number that depends on the error.
                throw new SqlError(102, $"Incorrect syntax near line {errors[0].Line}: {errors[0].Message}", 15);
            }
            var script = (TSqlScript)fragment;
            var result = new List<Statement>();
            foreach (var batch in script.Batches)
            {
                foreach (var statement in batch.Statements)
                {
                    result.Add(Translate(statement, script.ScriptTokenStream));
                }
            }
            return result;
        }

        private static Statement Translate(TSqlStatement statement, IList<TSqlParserToken> tokens)
        {
            switch (statement)
            {
                case BeginTransactionStatement _:
                    return new Statement { Kind = StatementKind.Begin };
                case CommitTransactionStatement _:
                    return new Statement { Kind = StatementKind.Commit };
                // Every ROLLBACK ends all nesting levels, so rolling back to a named savepoint
                // undoes the whole transaction here, unlike SQL Server.
                case RollbackTransactionStatement _:
                    return new Statement { Kind = StatementKind.Rollback };
                // The predicate is never evaluated: any IF whose condition mentions @@TRANCOUNT
                // and whose branch is a ROLLBACK rolls back whenever a transaction is open, so a
                // test such as @@TRANCOUNT > 1 behaves like @@TRANCOUNT > 0.
                case IfStatement ifStatement when ifStatement.ThenStatement is RollbackTransactionStatement && Text(ifStatement.Predicate, tokens).Contains("@@TRANCOUNT", StringComparison.OrdinalIgnoreCase):
                    return new Statement { Kind = StatementKind.RollbackIfActive };
                case SetTransactionIsolationLevelStatement _:
                case PredicateSetStatement _:
                    // SET options and isolation levels are accepted and dropped, so they change
                    // nothing, whereas SQL Server applies them to the session.
                    return new Statement { Kind = StatementKind.Ignore };
                case SelectStatement select:
                    QueryExpression expression = select.QueryExpression;
                    while (expression is BinaryQueryExpression binary)
                    {
                        expression = binary.FirstQueryExpression;
                    }
                    var query = new Statement
                    {
                        Kind = StatementKind.Query,
                        Sql = Rewrite(tokens, statement.FirstTokenIndex, statement.LastTokenIndex, OrderByColumns(expression as QuerySpecification, tokens))
                    };
                    if (expression is QuerySpecification specification)
                    {
                        foreach (var element in specification.SelectElements)
                        {
                            query.Types.Add(element is SelectScalarExpression scalar ? InferType(scalar.Expression) : null);
                        }
                    }
                    return query;
                case UpdateStatement update when update.UpdateSpecification.FromClause?.TableReferences.Count == 1
                                                 && update.UpdateSpecification.FromClause.TableReferences[0] is QueryDerivedTable derived:
                    return new Statement { Kind = StatementKind.NonQuery, Sql = UpdateThroughDerivedTable(update.UpdateSpecification, derived, tokens) };
                case InsertStatement _:
                case UpdateStatement _:
                case DeleteStatement _:
                    return new Statement { Kind = StatementKind.NonQuery, Sql = Rewrite(tokens, statement.FirstTokenIndex, statement.LastTokenIndex) };
            }
            // Statements outside this list, such as EXEC, DECLARE or DDL, are refused, though SQL
            // Server runs them.
            throw new SqlError(40000, $"The stand-in does not run {statement.GetType().Name}.");
        }

        /// <summary>
        /// UPDATE d SET d.col = v FROM (SELECT ... FROM table t ...) d WHERE c updates the rows of the derived
        /// table's first table: UPDATE table SET col = v WHERE rowid IN (SELECT rowid of the rows of d where c).
        /// </summary>
        private static string UpdateThroughDerivedTable(UpdateSpecification update, QueryDerivedTable derived, IList<TSqlParserToken> tokens)
        {
            var query = (QuerySpecification)derived.QueryExpression;
            TableReference first = query.FromClause.TableReferences[0];
            while (first is QualifiedJoin join)
            {
                first = join.FirstTableReference;
            }
            var table = (NamedTableReference)first;
            string tableName = table.SchemaObject.BaseIdentifier.Value;
            string tableAlias = table.Alias?.Value ?? tableName;
            var rowid = new Dictionary<int, string> { [query.FromClause.FirstTokenIndex] = $", {tableAlias}.rowid AS stub_rowid FROM" };
            string select = Rewrite(tokens, query.FirstTokenIndex, query.LastTokenIndex, rowid);
            var sets = update.SetClauses.OfType<AssignmentSetClause>().Select(set =>
                set.Column.MultiPartIdentifier.Identifiers.Last().Value + " = " + Rewrite(tokens, set.NewValue.FirstTokenIndex, set.NewValue.LastTokenIndex));
            string where = update.WhereClause == null ? "" : Rewrite(tokens, update.WhereClause.FirstTokenIndex, update.WhereClause.LastTokenIndex);
            return $"UPDATE {tableName} SET {string.Join(", ", sets)} WHERE rowid IN (SELECT stub_rowid FROM ({select}) {derived.Alias.Value} {where})";
        }

        /// <summary>
        /// ORDER BY names that T-SQL takes from the select list (fISN of ALOG.fISN) and SQLite finds ambiguous:
        /// the token to replace and the qualified column.
        /// </summary>
        private static Dictionary<int, string> OrderByColumns(QuerySpecification specification, IList<TSqlParserToken> tokens)
        {
            var result = new Dictionary<int, string>();
            if (specification?.OrderByClause == null)
            {
                return result;
            }
            foreach (var element in specification.OrderByClause.OrderByElements)
            {
                if (element.Expression is ColumnReferenceExpression order && order.MultiPartIdentifier?.Count == 1)
                {
                    string name = order.MultiPartIdentifier[0].Value;
                    var column = specification.SelectElements.OfType<SelectScalarExpression>()
                        .Where(e => e.ColumnName == null && e.Expression is ColumnReferenceExpression c && c.MultiPartIdentifier?.Count > 1
                                    && c.MultiPartIdentifier[c.MultiPartIdentifier.Count - 1].Value.Equals(name, StringComparison.OrdinalIgnoreCase))
                        .Select(e => Text(e.Expression, tokens)).FirstOrDefault();
                    if (column != null)
                    {
                        result[order.FirstTokenIndex] = column;
                    }
                }
            }
            return result;
        }

        private static string Text(TSqlFragment fragment, IList<TSqlParserToken> tokens)
        {
            var sb = new StringBuilder();
            for (int i = fragment.FirstTokenIndex; i <= fragment.LastTokenIndex; i++)
            {
                sb.Append(tokens[i].Text);
            }
            return sb.ToString();
        }

        /// <summary>
        /// The T-SQL type of a select item, when its outermost expression fixes one.
        /// </summary>
        private static SqlType InferType(ScalarExpression expression)
        {
            switch (expression)
            {
                case CastCall cast:
                    return SqlType.FromName(TypeName(cast.DataType));
                case ConvertCall convert:
                    return SqlType.FromName(TypeName(convert.DataType));
                case ParenthesisExpression parenthesis:
                    return InferType(parenthesis.Expression);
                case SearchedCaseExpression searched:
                    return searched.WhenClauses.Select(w => InferType(w.ThenExpression)).FirstOrDefault(t => t != null) ?? InferType(searched.ElseExpression);
                case SimpleCaseExpression simple:
                    return simple.WhenClauses.Select(w => InferType(w.ThenExpression)).FirstOrDefault(t => t != null) ?? InferType(simple.ElseExpression);
                case CoalesceExpression coalesce:
                    return coalesce.Expressions.Select(InferType).FirstOrDefault(t => t != null);
                case IntegerLiteral _:
                    return SqlType.Int;
                case StringLiteral _:
                    return SqlType.Text;
                case FunctionCall call:
                    string name = call.FunctionName.Value.ToLowerInvariant();
                    switch (name)
                    {
                        case "isnull":
                        case "min":
                        case "max":
                        case "sum":
                            return call.Parameters.Select(InferType).FirstOrDefault(t => t != null);
                        case "count":
                        case "charindex":
                        case "len":
                        case "year":
                        case "month":
                        case "day":
                        case "datediff":
                            return SqlType.Int;
                        case "getdate":
                        case "dateadd":
                            return SqlType.DateTime;
                        case "substring":
                        case "left":
                        case "right":
                        case "rtrim":
                        case "ltrim":
                        case "upper":
                        case "lower":
                        case "replace":
                        case "replicate":
                        case "space":
                        case "str":
                        case "asf_rekvvalue":
                        case "asf_updaterekvvalue":
                            return SqlType.Text;
                        case "asfe_getapprovalparam":
                            return SqlType.Bit;
                    }
                    return null;
            }
            return null;
        }

        private static string TypeName(DataTypeReference type)
        {
            if (type is SqlDataTypeReference sql)
            {
                string args = sql.Parameters.Count == 0 ? "" : "(" + string.Join(",", sql.Parameters.Select(p => p.Value)) + ")";
                return sql.SqlDataTypeOption.ToString() + args;
            }
            return type.Name.BaseIdentifier.Value;
        }

        private class Tok
        {
            public TSqlTokenType Type;
            public string Text;
            public bool Is(string text) => Text.Equals(text, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Rewrites the tokens of one statement as SQLite SQL.
        /// </summary>
        public static string Rewrite(IList<TSqlParserToken> source, int first, int last, Dictionary<int, string> replacements = null)
        {
            var tokens = new List<Tok>();
            for (int i = first; i <= last; i++)
            {
                var t = source[i];
                if (t.TokenType == TSqlTokenType.SingleLineComment || t.TokenType == TSqlTokenType.MultilineComment)
                {
                    continue;
                }
                if (t.TokenType == TSqlTokenType.WhiteSpace)
                {
                    if (tokens.Count > 0 && tokens[^1].Type != TSqlTokenType.WhiteSpace)
                    {
                        tokens.Add(new Tok { Type = t.TokenType, Text = " " });
                    }
                    continue;
                }
                tokens.Add(new Tok { Type = t.TokenType, Text = replacements != null && replacements.TryGetValue(i, out string text) ? text : t.Text });
            }
            while (tokens.Count > 0 && (tokens[^1].Type == TSqlTokenType.Semicolon || tokens[^1].Type == TSqlTokenType.WhiteSpace))
            {
                tokens.RemoveAt(tokens.Count - 1);
            }

            string limit = null;
            var cleaned = new List<Tok>();
            for (int i = 0; i < tokens.Count; i++)
            {
                var t = tokens[i];
                int n1 = Next(tokens, i), n2 = Next(tokens, n1), n3 = Next(tokens, n2);
                // database and schema prefixes: db.dbo.name, db..name, dbo.name
                if (IsName(t) && n1 >= 0 && tokens[n1].Type == TSqlTokenType.Dot && n2 >= 0
                    && (tokens[n2].Is("dbo") && n3 >= 0 && tokens[n3].Type == TSqlTokenType.Dot || tokens[n2].Type == TSqlTokenType.Dot))
                {
                    i = tokens[n2].Type == TSqlTokenType.Dot ? n2 : n3;
                    continue;
                }
                if (t.Is("dbo") && n1 >= 0 && tokens[n1].Type == TSqlTokenType.Dot)
                {
                    i = n1;
                    continue;
                }
                // table hints
                if (t.Type == TSqlTokenType.With && n1 >= 0 && tokens[n1].Type == TSqlTokenType.LeftParenthesis && n2 >= 0 && TableHints.Contains(tokens[n2].Text))
                {
                    i = Close(tokens, n1);
                    continue;
                }
                // TOP n / TOP (n) becomes LIMIT n
                if (t.Type == TSqlTokenType.Top && n1 >= 0)
                {
                    if (tokens[n1].Type == TSqlTokenType.LeftParenthesis)
                    {
                        int close = Close(tokens, n1);
                        limit = string.Concat(tokens.Skip(n1 + 1).Take(close - n1 - 1).Select(x => x.Text)).Trim();
                        i = close;
                    }
                    else
                    {
                        limit = tokens[n1].Text;
                        i = n1;
                    }
                    continue;
                }
                cleaned.Add(t);
            }

            for (int p = cleaned.FindIndex(x => x.Is("pivot")); p >= 0; p = cleaned.FindIndex(x => x.Is("pivot")))
            {
                cleaned = Unpivot(cleaned, p);
            }

            string sql = Emit(cleaned, 0, cleaned.Count);
            if (limit != null)
            {
                sql += " LIMIT " + limit;
            }
            return sql;
        }

        /// <summary>
        /// (derived) d PIVOT (agg(value) FOR column IN ([a], [b])) p becomes a grouped derived table:
        /// (SELECT rest, agg(CASE WHEN column = 'a' THEN value END) AS [a], ... FROM (derived) d GROUP BY rest) p
        /// where rest are the derived table's other columns.
        /// </summary>
        private static List<Tok> Unpivot(List<Tok> tokens, int pivot)
        {
            int alias = Prev(tokens, pivot);
            int derivedClose = Prev(tokens, alias);
            int derivedOpen = derivedClose;
            for (int depth = 0; derivedOpen >= 0; derivedOpen--)
            {
                if (tokens[derivedOpen].Type == TSqlTokenType.RightParenthesis) depth++;
                if (tokens[derivedOpen].Type == TSqlTokenType.LeftParenthesis && --depth == 0) break;
            }
            int open = Next(tokens, pivot);
            int close = Close(tokens, open);
            int newAlias = Next(tokens, close);

            var inner = tokens.Skip(open + 1).Take(close - open - 1).Where(t => t.Type != TSqlTokenType.WhiteSpace).ToList();
            string aggregate = inner[0].Text;
            string value = inner[2].Text;
            string column = inner[5].Text;
            var names = inner.Skip(8).TakeWhile(t => t.Type != TSqlTokenType.RightParenthesis)
                             .Where(t => t.Type != TSqlTokenType.Comma).Select(t => t.Text.Trim('[', ']')).ToList();

            // the derived table's columns, but the pivoted and the aggregated one
            var select = tokens.Skip(derivedOpen + 1).Take(derivedClose - derivedOpen - 1).ToList();
            int from = TopLevel(select, 0, select.Count, TSqlTokenType.From);
            var rest = new List<string>();
            string last = null;
            for (int i = 1; i <= from; i++)
            {
                if (i == from || select[i].Type == TSqlTokenType.Comma)
                {
                    if (last != null && !last.Equals(value, StringComparison.OrdinalIgnoreCase) && !last.Equals(column, StringComparison.OrdinalIgnoreCase))
                    {
                        rest.Add(last);
                    }
                    last = null;
                }
                else if (IsName(select[i]))
                {
                    last = select[i].Text;
                }
            }

            var head = "(SELECT " + string.Concat(rest.Select(r => r + ", "))
                       + string.Join(", ", names.Select(n => $"{aggregate}(CASE WHEN {column} = '{n.Replace("'", "''")}' THEN {value} END) AS [{n}]"))
                       + " FROM ";
            var tail = " GROUP BY " + (rest.Count > 0 ? string.Join(", ", rest) : "1") + ") ";
            var result = tokens.Take(derivedOpen).ToList();
            result.Add(new Tok { Type = TSqlTokenType.None, Text = head });
            result.AddRange(tokens.Skip(derivedOpen).Take(alias - derivedOpen + 1));
            result.Add(new Tok { Type = TSqlTokenType.None, Text = tail });
            result.AddRange(tokens.Skip(newAlias));
            return result;
        }

        private static bool IsName(Tok t) => t.Type == TSqlTokenType.Identifier || t.Type == TSqlTokenType.QuotedIdentifier;

        private static int Next(List<Tok> tokens, int i)
        {
            if (i < 0)
            {
                return -1;
            }
            for (int j = i + 1; j < tokens.Count; j++)
            {
                if (tokens[j].Type != TSqlTokenType.WhiteSpace)
                {
                    return j;
                }
            }
            return -1;
        }

        private static int Prev(List<Tok> tokens, int i)
        {
            for (int j = i - 1; j >= 0; j--)
            {
                if (tokens[j].Type != TSqlTokenType.WhiteSpace)
                {
                    return j;
                }
            }
            return -1;
        }

        private static int Close(List<Tok> tokens, int open)
        {
            int depth = 0;
            for (int j = open; j < tokens.Count; j++)
            {
                if (tokens[j].Type == TSqlTokenType.LeftParenthesis) depth++;
                if (tokens[j].Type == TSqlTokenType.RightParenthesis && --depth == 0) return j;
            }
            throw new SqlError(102, "Incorrect syntax: unbalanced parentheses.", 15);
        }

        private static bool IsComparison(List<Tok> tokens, int i) =>
            i >= 0 && (tokens[i].Type == TSqlTokenType.EqualsSign || tokens[i].Type == TSqlTokenType.LessThan || tokens[i].Type == TSqlTokenType.GreaterThan);

        private static bool IsStringLiteral(Tok t) => t.Type == TSqlTokenType.AsciiStringLiteral || t.Type == TSqlTokenType.UnicodeStringLiteral;

        /// <summary>
        /// Writes tokens [from, to) as SQLite text: functions renamed, CAST and CONVERT through the T-SQL
        /// conversions, + between strings as ||, variables in lower case.
        /// </summary>
        private static string Emit(List<Tok> tokens, int from, int to)
        {
            var sb = new StringBuilder();
            for (int i = from; i < to; i++)
            {
                var t = tokens[i];
                int n1 = Next(tokens, i);
                bool call = n1 >= 0 && n1 < to && tokens[n1].Type == TSqlTokenType.LeftParenthesis;
                if (call && (t.Type == TSqlTokenType.Convert || t.Is("cast") || t.Is("try_cast")))
                {
                    int close = Close(tokens, n1);
                    if (t.Type == TSqlTokenType.Convert)
                    {
                        int comma = TopLevel(tokens, n1 + 1, close, TSqlTokenType.Comma);
                        string type = string.Concat(tokens.Skip(n1 + 1).Take(comma - n1 - 1).Select(x => x.Text)).Trim();
                        sb.Append("tsql_convert('").Append(type).Append("', ").Append(Emit(tokens, comma + 1, close)).Append(')');
                    }
                    else
                    {
                        int asIndex = TopLevel(tokens, n1 + 1, close, TSqlTokenType.As, last: true);
                        string type = string.Concat(tokens.Skip(asIndex + 1).Take(close - asIndex - 1).Select(x => x.Text)).Trim();
                        sb.Append("tsql_cast(").Append(Emit(tokens, n1 + 1, asIndex)).Append(", '").Append(type).Append("')");
                    }
                    i = close;
                    continue;
                }
                if (call && IsName(t) && Functions.TryGetValue(t.Text, out string function))
                {
                    sb.Append(function);
                    continue;
                }
                if (call && t.Type == TSqlTokenType.Left)
                {
                    sb.Append("tsql_left");
                    continue;
                }
                if (call && t.Type == TSqlTokenType.Right)
                {
                    sb.Append("tsql_right");
                    continue;
                }
                // A + becomes || only when a string literal stands next to it or earlier in its
                // chain, so two string columns or variables added with no literal between them
                // stay numeric addition, while T-SQL concatenates them.
                if (t.Type == TSqlTokenType.Plus)
                {
                    int p = Prev(tokens, i);
                    if ((p >= 0 && IsStringLiteral(tokens[p])) || (n1 >= 0 && IsStringLiteral(tokens[n1])) || ConcatChain(tokens, i))
                    {
                        sb.Append("||");
                        continue;
                    }
                }
                // strings and variables compare as T-SQL compares them
                if (IsStringLiteral(t))
                {
                    sb.Append(t.Type == TSqlTokenType.UnicodeStringLiteral ? t.Text.Substring(1) : t.Text).Append(" COLLATE TSQL ");
                    continue;
                }
                if (t.Type == TSqlTokenType.Variable)
                {
                    sb.Append(t.Text.ToLowerInvariant()).Append(" COLLATE TSQL ");
                    continue;
                }
                // an integer compared with text: int outranks char
                if (t.Type == TSqlTokenType.Integer && (IsComparison(tokens, Prev(tokens, i)) || IsComparison(tokens, n1)))
                {
                    sb.Append(t.Text).Append(" COLLATE TSQLINT ");
                    continue;
                }
                sb.Append(t.Text);
            }
            return sb.ToString();
        }

        // a + that continues a chain of string concatenation: 'a' + b + c
        private static bool ConcatChain(List<Tok> tokens, int plus)
        {
            for (int j = plus - 1; j >= 0; j--)
            {
                var t = tokens[j];
                if (t.Type == TSqlTokenType.Plus)
                {
                    int p = Prev(tokens, j);
                    int n = Next(tokens, j);
                    if ((p >= 0 && IsStringLiteral(tokens[p])) || (n >= 0 && IsStringLiteral(tokens[n])))
                    {
                        return true;
                    }
                }
                if (t.Type == TSqlTokenType.Comma || t.Type == TSqlTokenType.Select || t.Type == TSqlTokenType.Where
                    || t.Type == TSqlTokenType.LeftParenthesis || t.Type == TSqlTokenType.EqualsSign || t.Type == TSqlTokenType.As)
                {
                    return false;
                }
            }
            return false;
        }

        private static int TopLevel(List<Tok> tokens, int from, int to, TSqlTokenType type, bool last = false)
        {
            int depth = 0, found = -1;
            for (int j = from; j < to; j++)
            {
                if (tokens[j].Type == TSqlTokenType.LeftParenthesis) depth++;
                else if (tokens[j].Type == TSqlTokenType.RightParenthesis) depth--;
                else if (depth == 0 && tokens[j].Type == type)
                {
                    found = j;
                    if (!last) break;
                }
            }
            if (found < 0)
            {
                throw new SqlError(102, $"Incorrect syntax: {type} expected.", 15);
            }
            return found;
        }
    }
}
