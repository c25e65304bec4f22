// Part of the SQL Server stand-in (see README): translates the T-SQL the project sends into MariaDB's dialect at run
// time, using Microsoft's T-SQL parser for tokens and statement bounds. Covers what the project's SQL uses: [brackets],
// the dbo schema (= the current database), '+' between strings, WITH (NOLOCK), statements without ';', N'...', ISNULL,
// T-SQL types (DDL and CAST), IDENTITY; for a schema deploy, CREATE/INSERT made repeatable.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace System.Data.SqlClient
{
    /// <summary>
    /// Rewrites T-SQL without building a new tree: the parsed script's token texts are copied into
    /// _text, the visitor methods and then Tokens() blank or replace entries, and extra text is
    /// queued in _before and _after around a token index. Each statement is rebuilt from its own
    /// token range with trailing semicolons dropped, and the statements are joined with ";\n". A
    /// script the parser rejects comes back unchanged. Results are cached under the input prefixed
    /// with "1" for a deploy or "0" otherwise, so each text is translated once per mode.
    /// </summary>
    internal static class TSqlTranslator
    {
        private static readonly ConcurrentDictionary<string, string> Cache = new ConcurrentDictionary<string, string>();

        public static string Translate(string sql, bool deploy)
        {
            if (string.IsNullOrWhiteSpace(sql))
                return sql;
            return Cache.GetOrAdd((deploy ? "1" : "0") + sql, _ => new Translation(sql, deploy).Result);
        }

        private class Translation : TSqlFragmentVisitor
        {
            private readonly IList<TSqlParserToken> _tokens;
            private readonly string[] _text;
            private readonly string[] _before;
            private readonly string[] _after;
            private readonly HashSet<TSqlFragment> _done = new HashSet<TSqlFragment>();
            private readonly bool _deploy;
            public readonly string Result;

            public Translation(string sql, bool deploy)
            {
                var script = (TSqlScript)new TSql160Parser(true).Parse(new StringReader(sql), out IList<ParseError> errors);
                if (errors.Count > 0)
                {
                    Result = sql;
                    return;
                }
                _deploy = deploy;
                _tokens = script.ScriptTokenStream;
                _text = _tokens.Select(t => t.Text).ToArray();
                _before = new string[_tokens.Count];
                _after = new string[_tokens.Count];
                script.Accept(this);
                Tokens();

                var statements = new List<string>();
                foreach (TSqlStatement statement in script.Batches.SelectMany(b => b.Statements))
                {
                    int last = statement.LastTokenIndex;
                    while (_tokens[last].TokenType == TSqlTokenType.Semicolon)
                        last--;
                    var text = new StringBuilder();
                    for (int i = statement.FirstTokenIndex; i <= last; i++)
                        text.Append(_before[i]).Append(_text[i]).Append(_after[i]);
                    statements.Add(text.ToString());
                }
                Result = string.Join(";\n", statements);
            }

            // Token rules: brackets, dbo., N'...', ISNULL, (NOLOCK), TABLE_SCHEMA = 'dbo', comments.
            private void Tokens()
            {
                for (int i = 0; i < _tokens.Count; i++)
                {
                    TSqlParserToken token = _tokens[i];
                    switch (token.TokenType)
                    {
                        case TSqlTokenType.QuotedIdentifier:
                        case TSqlTokenType.Identifier:
                            string name = token.TokenType == TSqlTokenType.QuotedIdentifier ? token.Text.Substring(1, token.Text.Length - 2) : token.Text;
                            if (name.Equals("dbo", StringComparison.OrdinalIgnoreCase) && i + 1 < _tokens.Count && _tokens[i + 1].TokenType == TSqlTokenType.Dot)
                                _text[i] = _text[i + 1] = "";
                            else if (token.TokenType == TSqlTokenType.QuotedIdentifier)
                                _text[i] = "`" + name.Replace("]]", "]").Replace("`", "``") + "`";
                            else if (name.Equals("ISNULL", StringComparison.OrdinalIgnoreCase) && Next(i) >= 0 && _tokens[Next(i)].TokenType == TSqlTokenType.LeftParenthesis)
                                _text[i] = "IFNULL";
                            else if (name.Equals("NOLOCK", StringComparison.OrdinalIgnoreCase) && _tokens[Previous(i)].TokenType == TSqlTokenType.LeftParenthesis)
                            {
                                int open = Previous(i), close = Next(i);
                                for (int j = open; j <= close; j++)
                                    _text[j] = "";
                                if (Previous(open) >= 0 && _tokens[Previous(open)].TokenType == TSqlTokenType.With)
                                    _text[Previous(open)] = "";
                            }
                            break;
                        case TSqlTokenType.UnicodeStringLiteral:
                        case TSqlTokenType.AsciiStringLiteral:
                            string literal = token.TokenType == TSqlTokenType.UnicodeStringLiteral ? token.Text.Substring(1) : token.Text;
                            int left = Previous(i);
                            if (literal.Equals("'dbo'", StringComparison.OrdinalIgnoreCase) && left > 0 && _tokens[left].TokenType == TSqlTokenType.EqualsSign
                                && Previous(left) >= 0 && _tokens[Previous(left)].Text.Equals("TABLE_SCHEMA", StringComparison.OrdinalIgnoreCase))
                                _text[i] = "DATABASE()";
                            else
                                _text[i] = literal.Replace("\\", "\\\\");
                            break;
                        case TSqlTokenType.SingleLineComment:
                            _text[i] = " ";
                            break;
                    }
                }
            }

            private int Previous(int i)
            {
                do i--; while (i >= 0 && IsBlank(_tokens[i]));
                return i;
            }

            private int Next(int i)
            {
                do i++; while (i < _tokens.Count && IsBlank(_tokens[i]));
                return i < _tokens.Count ? i : -1;
            }

            private static bool IsBlank(TSqlParserToken token) => token.TokenType == TSqlTokenType.WhiteSpace || token.TokenType == TSqlTokenType.SingleLineComment || token.TokenType == TSqlTokenType.MultilineComment;

            // '+' between strings becomes CONCAT(...).
            public override void Visit(BinaryExpression node)
            {
                if (_done.Contains(node) || !IsString(node))
                    return;
                var operands = new List<ScalarExpression>();
                Flatten(node, operands);
                _before[node.FirstTokenIndex] = "CONCAT(" + _before[node.FirstTokenIndex];
                _after[node.LastTokenIndex] += ")";
                for (int k = 1; k < operands.Count; k++)
                    for (int j = operands[k - 1].LastTokenIndex + 1; j < operands[k].FirstTokenIndex; j++)
                        if (_tokens[j].TokenType == TSqlTokenType.Plus)
                            _text[j] = ",";
            }

            private void Flatten(ScalarExpression expression, List<ScalarExpression> operands)
            {
                if (expression is BinaryExpression binary && IsString(binary))
                {
                    _done.Add(binary);
                    Flatten(binary.FirstExpression, operands);
                    Flatten(binary.SecondExpression, operands);
                }
                else
                    operands.Add(expression);
            }

            private static bool IsString(ScalarExpression expression)
            {
                switch (expression)
                {
                    case StringLiteral _:
                        return true;
                    case ParenthesisExpression parenthesis:
                        return IsString(parenthesis.Expression);
                    case BinaryExpression binary:
                        return binary.BinaryExpressionType == BinaryExpressionType.Add && (IsString(binary.FirstExpression) || IsString(binary.SecondExpression));
                    default:
                        return false;
                }
            }

            // T-SQL types: in DDL the MariaDB column type, in CAST the MariaDB cast target.
            public override void Visit(CastCall node) => _done.Add(node.DataType);

            public override void Visit(SqlDataTypeReference node)
            {
                bool cast = _done.Contains(node);
                string length = node.Parameters.Count == 0 ? "" : "(" + string.Join(",", node.Parameters.Select(p => p.Value)) + ")";
                bool max = node.Parameters.Any(p => p is MaxLiteral);
                string type;
                switch (node.SqlDataTypeOption)
                {
                    case SqlDataTypeOption.UniqueIdentifier: type = "CHAR(36)"; break;
                    case SqlDataTypeOption.NVarChar:
                    case SqlDataTypeOption.VarChar:
                    case SqlDataTypeOption.NChar:
                    case SqlDataTypeOption.Char: type = cast ? "CHAR" + (max ? "" : length) : max ? "LONGTEXT" : "VARCHAR" + length; break;
                    case SqlDataTypeOption.NText:
                    case SqlDataTypeOption.Text: type = cast ? "CHAR" : "LONGTEXT"; break;
                    case SqlDataTypeOption.Bit: type = cast ? "UNSIGNED" : "TINYINT(1)"; break;
                    case SqlDataTypeOption.TinyInt: type = cast ? "UNSIGNED" : "TINYINT UNSIGNED"; break;
                    case SqlDataTypeOption.SmallInt:
                    case SqlDataTypeOption.Int:
                    case SqlDataTypeOption.BigInt: type = cast ? "SIGNED" : node.SqlDataTypeOption.ToString().ToUpperInvariant(); break;
                    case SqlDataTypeOption.DateTime:
                    case SqlDataTypeOption.DateTime2:
                    case SqlDataTypeOption.DateTimeOffset: type = "DATETIME(6)"; break;
                    case SqlDataTypeOption.VarBinary: type = max ? "LONGBLOB" : "VARBINARY" + length; break;
                    case SqlDataTypeOption.Float: type = "DOUBLE"; break;
                    default: type = node.SqlDataTypeOption.ToString().ToUpperInvariant() + length; break;
                }
                _text[node.FirstTokenIndex] = type;
                for (int i = node.FirstTokenIndex + 1; i <= node.LastTokenIndex; i++)
                    _text[i] = "";
            }

            public override void Visit(ColumnDefinition node)
            {
                if (node.IdentityOptions == null)
                    return;
                _text[node.IdentityOptions.FirstTokenIndex] = "AUTO_INCREMENT";
                for (int i = node.IdentityOptions.FirstTokenIndex + 1; i <= node.IdentityOptions.LastTokenIndex; i++)
                    _text[i] = "";
            }

            // A schema deploy may run again on an existing database: its statements are made repeatable.
            public override void Visit(CreateTableStatement node)
            {
                if (_deploy)
                    _after[Next(node.FirstTokenIndex)] += " IF NOT EXISTS";
            }

            public override void Visit(CreateIndexStatement node)
            {
                if (_deploy)
                    _before[node.Name.FirstTokenIndex] += "IF NOT EXISTS ";
            }

            public override void Visit(ViewStatementBody node)
            {
                if (_deploy)
                    _after[node.FirstTokenIndex] += " OR REPLACE";
            }

            public override void Visit(InsertStatement node)
            {
                if (_deploy)
                    _after[node.FirstTokenIndex] += " IGNORE";
            }
        }
    }
}
