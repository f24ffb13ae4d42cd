// Stands in for Couchbase Lite: queries given as SQL++ (N1QL) text (Database.CreateQuery) and their
// named parameters ($name, Parameters), evaluated against the documents of the database with the same
// N1QL rules as the query builder. The text its callers send: SELECT [DISTINCT] [RAW] ... FROM a
// keyspace or a subquery [AS alias], [INNER] JOIN ... ON ..., WHERE, GROUP BY, ORDER BY, LIMIT, OFFSET,
// UNION [ALL], object and array constructors, IN / NOT IN (also a subquery), IS [NOT] NULL / MISSING /
// VALUED, [NOT] LIKE, ANY / EVERY ... SATISFIES ... END, META(), LOWER, UPPER, TRIM, ARRAY_LENGTH,
// ARRAY_CONTAINS, ARRAY_INTERSECT and the aggregates MIN, MAX, COUNT, SUM.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Couchbase.Lite.Internal;
using Newtonsoft.Json;

namespace Couchbase.Lite.Query
{
    /// <summary>
    /// The values of a query's named parameters; the text reads one as $name.
    /// </summary>
    public sealed class Parameters
    {
        /// <summary>
        /// SQL++ text is parsed into this stub's own tree of SELECT blocks and evaluated in memory,
        /// where Couchbase Lite hands the text to its native engine. Execute reruns the tree over a
        /// fresh snapshot of the store each time. Parameters are read through a closure when the
        /// query runs, so values set after the query is created still apply.
        /// </summary>
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.Ordinal);

        public object GetValue(string name) => _values.TryGetValue(name, out var value) ? Values.Copy(value) : null;

        public Parameters SetBoolean(string name, bool value) => SetValue(name, value);

        public Parameters SetInt(string name, int value) => SetValue(name, value);

        public Parameters SetString(string name, string value) => SetValue(name, value);

        /// <summary>
        /// Any JSON-like value; an array or list becomes an array.
        /// </summary>
        public Parameters SetValue(string name, object value)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("A parameter name is required.", nameof(name));
            }

            _values[name] = Values.Normalize(value);
            return this;
        }

        /// <summary>
        /// A parameter that was never set is MISSING.
        /// </summary>
        internal object Read(string name) => _values.TryGetValue(name, out var value) ? value : Missing.Value;
    }

    /// <summary>
    /// A query made from text: parsed when it is created, run by Execute against the database's
    /// documents as they are then.
    /// </summary>
    internal sealed class TextQuery : IQuery
    {
        private readonly Database _database;
        private readonly string _text;
        private readonly TextStatement _statement;

        public TextQuery(Database database, string text)
        {
            _database = database;
            _text = text ?? throw new ArgumentNullException(nameof(text));
            _statement = new TextParser(text, database, () => Parameters).ParseQuery();
        }

        public Parameters Parameters { get; set; }

        public IResultSet Execute()
        {
            var rows = _statement.Run(_database, null);
            return new ResultSet(rows.Select(row => row is Dictionary<string, object> columns
                ? new Result(columns)
                : new Result(new[] { new KeyValuePair<string, object>("$1", row) })).ToList());
        }

        /// <summary>
        /// This returns the query text itself, whereas Couchbase Lite's Explain returns the plan
        /// its engine would use.
        /// </summary>
        public string Explain() => _text;
    }

    /// <summary>
    /// SELECT ... [UNION [ALL] SELECT ...] [ORDER BY] [LIMIT] [OFFSET]; a lone SELECT keeps its own
    /// clauses, a union orders and limits its combined rows.
    /// </summary>
    internal sealed class TextStatement
    {
        public List<TextSelect> Selects { get; } = new List<TextSelect>();

        public List<bool> UnionAll { get; } = new List<bool>();

        public List<(QueryNode Node, bool Ascending)> OrderBy { get; set; }

        public QueryNode Limit { get; set; }

        public QueryNode Offset { get; set; }

        public List<object> Run(Database database, EvaluationContext outer)
        {
            var rows = Selects[0].Run(database, outer);
            for (int i = 1; i < Selects.Count; i++)
            {
                rows.AddRange(Selects[i].Run(database, outer));
                if (!UnionAll[i - 1])
                {
                    rows = TextSelect.Distinct(rows);
                }
            }

            if (OrderBy != null)
            {
                var order = OrderBy;
                var empty = new EvaluationContext("$row", new Dictionary<string, StoredDocument>(StringComparer.Ordinal));
                rows = TextSelect.Sort(rows.Select(r => (Row: r, Context: empty.With("$row", new StoredDocument(null, 0, r as Dictionary<string, object> ?? new Dictionary<string, object>())))).ToList(), order).Select(x => x.Row).ToList();
            }

            return TextSelect.Page(rows, Offset, Limit, outer);
        }
    }

    /// <summary>
    /// One SELECT block.
    /// </summary>
    internal sealed class TextSelect
    {
        internal const string GroupVariable = "\0group";

        public bool IsDistinct { get; set; }

        public bool IsRaw { get; set; }

        public List<(QueryNode Node, string Alias)> Results { get; } = new List<(QueryNode, string)>();

        public List<(TextSource Source, QueryNode On)> From { get; } = new List<(TextSource, QueryNode)>();

        public QueryNode Where { get; set; }

        public List<QueryNode> GroupBy { get; set; }

        public bool HasAggregates { get; set; }

        public List<(QueryNode Node, bool Ascending)> OrderBy { get; set; }

        public QueryNode Limit { get; set; }

        public QueryNode Offset { get; set; }

        public List<object> Run(Database database, EvaluationContext outer)
        {
            var first = From[0].Source;
            var sources = outer == null
                ? new Dictionary<string, StoredDocument>(StringComparer.Ordinal)
                : new Dictionary<string, StoredDocument>(outer.Sources, StringComparer.Ordinal);
            var start = new EvaluationContext(first.Alias, sources);

            IEnumerable<EvaluationContext> rows = first.Documents(database, start).Select(d => start.With(first.Alias, d)).ToList();
            foreach (var (source, on) in From.Skip(1))
            {
                rows = rows.SelectMany(row => source.Documents(database, row).Select(d => row.With(source.Alias, d)).Where(r => Values.IsTrue(on.Evaluate(r)))).ToList();
            }

            if (Where != null)
            {
                rows = rows.Where(r => Values.IsTrue(Where.Evaluate(r))).ToList();
            }

            var contexts = rows.ToList();
            if (GroupBy != null || HasAggregates)
            {
                // One row per group, read from the group's first row; the aggregates read every row
                // of the group. Without GROUP BY all rows form one group, even when there are none.
                var groups = GroupBy == null
                    ? new List<List<EvaluationContext>> { contexts }
                    : contexts.GroupBy(c => JsonConvert.SerializeObject(GroupBy.Select(g => Key(g.Evaluate(c))).ToArray())).Select(g => g.ToList()).ToList();
                contexts = groups.Select(g => (g.Count > 0 ? g[0] : start).Bind(GroupVariable, g)).ToList();
            }

            if (OrderBy != null)
            {
                contexts = Sort(contexts.Select(c => (Row: c, Context: c)).ToList(), OrderBy).Select(x => x.Row).ToList();
            }

            var projected = new List<object>();
            foreach (var context in contexts)
            {
                if (IsRaw)
                {
                    var value = Results[0].Node.Evaluate(context);
                    if (!(value is Missing))
                    {
                        projected.Add(Values.Copy(value));
                    }

                    continue;
                }

                var row = new Dictionary<string, object>(StringComparer.Ordinal);
                for (int i = 0; i < Results.Count; i++)
                {
                    var value = Results[i].Node.Evaluate(context);
                    if (!(value is Missing))
                    {
                        row[Results[i].Alias ?? ImplicitName(Results[i].Node, i)] = Values.Copy(value);
                    }
                }

                projected.Add(row);
            }

            if (IsDistinct)
            {
                projected = Distinct(projected);
            }

            return Page(projected, Offset, Limit, start);
        }

        /// <summary>
        /// The name N1QL gives an unnamed result: a path's last field, "id" for META().id, else $n.
        /// </summary>
        internal static string ImplicitName(QueryNode node, int position)
        {
            switch (node)
            {
                case TextPathNode path when path.Parts.Last() is string name:
                    return name;
                case MetaIdNode _:
                    return "id";
                default:
                    return "$" + (position + 1);
            }
        }

        internal static List<object> Distinct(List<object> rows)
        {
            var seen = new HashSet<string>(StringComparer.Ordinal);
            return rows.Where(r => seen.Add(JsonConvert.SerializeObject(r))).ToList();
        }

        internal static List<(T Row, EvaluationContext Context)> Sort<T>(List<(T Row, EvaluationContext Context)> rows, List<(QueryNode Node, bool Ascending)> orderBy)
        {
            var keyed = rows.Select(r => (Item: r, Keys: orderBy.Select(o => o.Node.Evaluate(r.Context)).ToArray())).ToList();
            return keyed.OrderBy(k => k.Keys, Comparer<object[]>.Create((a, b) =>
            {
                for (int i = 0; i < orderBy.Count; i++)
                {
                    int c = Values.Collate(a[i], b[i]);
                    if (c != 0)
                    {
                        return orderBy[i].Ascending ? c : -c;
                    }
                }

                return 0;
            })).Select(k => k.Item).ToList();
        }

        internal static List<object> Page(List<object> rows, QueryNode offset, QueryNode limit, EvaluationContext context)
        {
            if (offset != null)
            {
                rows = rows.Skip(Count(offset.Evaluate(context))).ToList();
            }

            if (limit != null)
            {
                rows = rows.Take(Count(limit.Evaluate(context))).ToList();
            }

            return rows;
        }

        private static int Count(object value) => value is long l ? (int)Math.Max(0, l) : value is double d ? (int)Math.Max(0, Math.Floor(d)) : 0;

        private static object Key(object value) => value is Missing ? "\0missing" : value;
    }

    /// <summary>
    /// A FROM or JOIN term: the database's documents, or the rows of a subquery.
    /// </summary>
    internal sealed class TextSource
    {
        public string Alias { get; set; }

        public TextStatement Subquery { get; set; }

        public IEnumerable<StoredDocument> Documents(Database database, EvaluationContext context)
        {
            if (Subquery == null)
            {
                return database.Store.Snapshot();
            }

            return Subquery.Run(database, context).OfType<Dictionary<string, object>>().Select(r => new StoredDocument(null, 0, r)).ToList();
        }
    }

    /// <summary>
    /// A path such as a.`number` or lastOperation.assetId: its first part is a variable of ANY ...
    /// SATISFIES, else a source alias, else a field of the main source.
    /// </summary>
    internal sealed class TextPathNode : QueryNode
    {
        public TextPathNode(List<object> parts)
        {
            Parts = parts;
        }

        public List<object> Parts { get; }

        internal override object Evaluate(EvaluationContext context)
        {
            if (Parts[0] is string first)
            {
                if (context.TryGetVariable(first, out var variable))
                {
                    return Walk(variable, 1);
                }

                if (context.Sources.TryGetValue(first, out var source))
                {
                    return source == null ? Missing.Value : Walk(source.Body, 1);
                }
            }

            var main = context.Source(null);
            return main == null ? Missing.Value : Walk(main.Body, 0);
        }

        private object Walk(object value, int from)
        {
            for (int i = from; i < Parts.Count; i++)
            {
                if (Parts[i] is string key)
                {
                    if (!(value is Dictionary<string, object> dictionary) || !dictionary.TryGetValue(key, out value))
                    {
                        return Missing.Value;
                    }
                }
                else if (value is List<object> list)
                {
                    int index = (int)Parts[i] < 0 ? (int)Parts[i] + list.Count : (int)Parts[i];
                    if (index < 0 || index >= list.Count)
                    {
                        return Missing.Value;
                    }

                    value = list[index];
                }
                else
                {
                    return Missing.Value;
                }
            }

            return value;
        }

        internal override object ToJson() => new object[] { "." + string.Join(".", Parts) };
    }

    /// <summary>
    /// A node whose value is computed by a function of the row; for constructors, IN over an
    /// array, IS tests, subqueries, parameters and aggregates.
    /// </summary>
    internal sealed class TextNode : QueryNode
    {
        private readonly string _name;
        private readonly Func<EvaluationContext, object> _evaluate;

        public TextNode(string name, Func<EvaluationContext, object> evaluate)
        {
            _name = name;
            _evaluate = evaluate;
        }

        internal override object Evaluate(EvaluationContext context) => _evaluate(context);

        internal override object ToJson() => new object[] { _name };
    }

    internal sealed class TextParser
    {
        private static readonly HashSet<string> Reserved = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SELECT", "DISTINCT", "RAW", "ELEMENT", "VALUE", "FROM", "AS", "INNER", "LEFT", "JOIN", "ON", "WHERE", "GROUP",
            "BY", "HAVING", "ORDER", "ASC", "DESC", "LIMIT", "OFFSET", "UNION", "ALL", "AND", "OR", "NOT", "IN", "IS",
            "NULL", "MISSING", "VALUED", "LIKE", "TRUE", "FALSE", "ANY", "SOME", "EVERY", "SATISFIES", "END"
        };

        private readonly List<(char Kind, string Text)> _tokens;
        private readonly Database _database;
        private readonly Func<Parameters> _parameters;
        private readonly Stack<TextSelect> _selects = new Stack<TextSelect>();
        private int _position;

        public TextParser(string text, Database database, Func<Parameters> parameters)
        {
            _tokens = Tokenize(text);
            _database = database;
            _parameters = parameters;
        }

        public TextStatement ParseQuery()
        {
            var statement = ParseStatement();
            Accept(";");
            if (Peek.Kind != 'E')
            {
                throw Error("unexpected '" + Peek.Text + "'");
            }

            return statement;
        }

        private (char Kind, string Text) Peek => _tokens[_position];

        private (char Kind, string Text) PeekAt(int offset) => _tokens[Math.Min(_position + offset, _tokens.Count - 1)];

        private TextStatement ParseStatement()
        {
            var statement = new TextStatement();
            statement.Selects.Add(ParseTerm());
            while (AcceptWord("UNION"))
            {
                statement.UnionAll.Add(AcceptWord("ALL"));
                statement.Selects.Add(ParseTerm());
            }

            statement.OrderBy = ParseOrderBy();
            statement.Limit = AcceptWord("LIMIT") ? ParseExpression() : null;
            statement.Offset = AcceptWord("OFFSET") ? ParseExpression() : null;
            return statement;
        }

        /// <summary>
        /// A SELECT, or a parenthesized statement standing as one (its rows, ordered and limited).
        /// </summary>
        private TextSelect ParseTerm()
        {
            if (Peek.Text == "(" && Peek.Kind == 'S')
            {
                Expect("(");
                var inner = ParseStatement();
                Expect(")");
                var wrapper = new TextSelect { IsRaw = true };
                wrapper.From.Add((new TextSource { Alias = "$term", Subquery = inner }, null));
                wrapper.Results.Add((new TextPathNode(new List<object> { "$term" }), null));
                return wrapper;
            }

            return ParseSelect();
        }

        private TextSelect ParseSelect()
        {
            ExpectWord("SELECT");
            var select = new TextSelect();
            _selects.Push(select);
            select.IsDistinct = AcceptWord("DISTINCT");
            select.IsRaw = AcceptWord("RAW") || AcceptWord("ELEMENT") || AcceptWord("VALUE");
            do
            {
                var node = ParseExpression();
                select.Results.Add((node, select.IsRaw ? null : ParseAlias()));
            }
            while (!select.IsRaw && Accept(","));

            ExpectWord("FROM");
            select.From.Add((ParseSource(), null));
            // Only inner joins are read. Couchbase Lite also accepts LEFT [OUTER] JOIN, which this
            // parser leaves unconsumed, so such a query is then rejected as invalid.
            while (IsWord("INNER") || IsWord("JOIN"))
            {
                AcceptWord("INNER");
                ExpectWord("JOIN");
                var source = ParseSource();
                ExpectWord("ON");
                select.From.Add((source, ParseExpression()));
            }

            select.Where = AcceptWord("WHERE") ? ParseExpression() : null;
            // HAVING is reserved but never parsed here, so GROUP BY ... HAVING fails. Couchbase
            // Lite filters groups with it.
            if (AcceptWord("GROUP"))
            {
                ExpectWord("BY");
                select.GroupBy = new List<QueryNode>();
                do
                {
                    select.GroupBy.Add(ParseExpression());
                }
                while (Accept(","));
            }

            select.OrderBy = ParseOrderBy();
            select.Limit = AcceptWord("LIMIT") ? ParseExpression() : null;
            select.Offset = AcceptWord("OFFSET") ? ParseExpression() : null;
            _selects.Pop();
            return select;
        }

        private TextSource ParseSource()
        {
            var source = new TextSource();
            if (Accept("("))
            {
                source.Subquery = ParseStatement();
                Expect(")");
            }
            else
            {
                source.Alias = Name();
            }

            source.Alias = ParseAlias() ?? source.Alias ?? throw Error("a subquery in FROM needs an alias");
            return source;
        }

        private List<(QueryNode, bool)> ParseOrderBy()
        {
            if (!AcceptWord("ORDER"))
            {
                return null;
            }

            ExpectWord("BY");
            var orderings = new List<(QueryNode, bool)>();
            do
            {
                var node = ParseExpression();
                bool ascending = !AcceptWord("DESC");
                if (ascending)
                {
                    AcceptWord("ASC");
                }

                orderings.Add((node, ascending));
            }
            while (Accept(","));

            return orderings;
        }

        /// <summary>
        /// [AS] alias, where the alias is a quoted name or a word that is not a keyword.
        /// </summary>
        private string ParseAlias()
        {
            if (AcceptWord("AS"))
            {
                return Name();
            }

            if (Peek.Kind == 'Q' || (Peek.Kind == 'W' && !Reserved.Contains(Peek.Text)))
            {
                return Name();
            }

            return null;
        }

        private QueryNode ParseExpression()
        {
            var left = ParseAnd();
            while (AcceptWord("OR"))
            {
                left = (QueryNode)left.Or(ParseAnd());
            }

            return left;
        }

        private QueryNode ParseAnd()
        {
            var left = ParseNot();
            while (AcceptWord("AND"))
            {
                left = (QueryNode)left.And(ParseNot());
            }

            return left;
        }

        private QueryNode ParseNot()
        {
            if (AcceptWord("NOT"))
            {
                return (QueryNode)Expression.Not(ParseNot());
            }

            return ParseComparison();
        }

        private QueryNode ParseComparison()
        {
            var left = ParsePostfix();
            if (Accept("=") || Accept("=="))
            {
                return (QueryNode)left.EqualTo(ParsePostfix());
            }

            if (Accept("!=") || Accept("<>"))
            {
                return (QueryNode)left.NotEqualTo(ParsePostfix());
            }

            if (Accept("<="))
            {
                return (QueryNode)left.LessThanOrEqualTo(ParsePostfix());
            }

            if (Accept(">="))
            {
                return (QueryNode)left.GreaterThanOrEqualTo(ParsePostfix());
            }

            if (Accept("<"))
            {
                return (QueryNode)left.LessThan(ParsePostfix());
            }

            if (Accept(">"))
            {
                return (QueryNode)left.GreaterThan(ParsePostfix());
            }

            bool not = IsWord("NOT") && (PeekAt(1).Text.Equals("LIKE", StringComparison.OrdinalIgnoreCase) || PeekAt(1).Text.Equals("IN", StringComparison.OrdinalIgnoreCase)) && AcceptWord("NOT");
            if (AcceptWord("LIKE"))
            {
                var like = (QueryNode)left.Like(ParsePostfix());
                return not ? (QueryNode)Expression.Not(like) : like;
            }

            if (AcceptWord("IN"))
            {
                var inArray = InArray(left, ParsePostfix());
                return not ? (QueryNode)Expression.Not(inArray) : inArray;
            }

            if (AcceptWord("IS"))
            {
                bool isNot = AcceptWord("NOT");
                var operand = left;
                Func<object, object> test;
                if (AcceptWord("NULL"))
                {
                    test = v => v is Missing ? Missing.Value : (object)(isNot ? v != null : v == null);
                }
                else if (AcceptWord("MISSING"))
                {
                    test = v => isNot ? !(v is Missing) : v is Missing;
                }
                else
                {
                    ExpectWord("VALUED");
                    test = v => isNot ? v == null || v is Missing : !(v == null || v is Missing);
                }

                return new TextNode("IS", context => test(operand.Evaluate(context)));
            }

            return left;
        }

        /// <summary>
        /// value IN array: whether an element of the array equals the value.
        /// </summary>
        private static QueryNode InArray(QueryNode value, QueryNode array)
        {
            return new TextNode("IN", context =>
            {
                var left = value.Evaluate(context);
                var right = array.Evaluate(context);
                if (left is Missing || right is Missing)
                {
                    return Missing.Value;
                }

                if (left == null || !(right is List<object> elements))
                {
                    return null;
                }

                return elements.Any(e => Values.EqualTo(left, e) is bool b && b);
            });
        }

        private QueryNode ParsePostfix()
        {
            var node = ParsePrimary();
            while (Peek.Text == "." && Peek.Kind == 'S' && (PeekAt(1).Kind == 'W' || PeekAt(1).Kind == 'Q'))
            {
                Expect(".");
                var field = Name();
                var target = node;
                node = new TextNode("." + field, context => FieldOf(target.Evaluate(context), field));
            }

            return node;
        }

        private static object FieldOf(object value, string field)
        {
            return value is Dictionary<string, object> dictionary && dictionary.TryGetValue(field, out var result) ? result : Missing.Value;
        }

        private QueryNode ParsePrimary()
        {
            var token = Peek;
            switch (token.Kind)
            {
                case 'T':
                    _position++;
                    return new ConstantNode(token.Text);
                case 'N':
                    _position++;
                    return new ConstantNode(token.Text.Contains('.') || token.Text.Contains('e') || token.Text.Contains('E')
                        ? double.Parse(token.Text, CultureInfo.InvariantCulture)
                        : (object)long.Parse(token.Text, CultureInfo.InvariantCulture));
                case 'P':
                    {
                        _position++;
                        var name = token.Text;
                        var parameters = _parameters;
                        return new TextNode("$" + name, context => parameters() is Parameters bound ? bound.Read(name) : Missing.Value);
                    }
            }

            if (Accept("("))
            {
                if (IsWord("SELECT"))
                {
                    var subquery = ParseStatement();
                    Expect(")");
                    var database = _database;
                    return new TextNode("SELECT", context => subquery.Run(database, context));
                }

                var inner = ParseExpression();
                Expect(")");
                return inner;
            }

            if (Accept("["))
            {
                var elements = new List<QueryNode>();
                if (!Accept("]"))
                {
                    do
                    {
                        elements.Add(ParseExpression());
                    }
                    while (Accept(","));
                    Expect("]");
                }

                return new TextNode("[]", context => elements.Select(e => e.Evaluate(context)).Select(v => v is Missing ? null : v).ToList());
            }

            if (Accept("{"))
            {
                var members = new List<(string Name, QueryNode Value)>();
                if (!Accept("}"))
                {
                    do
                    {
                        var key = ParseExpression();
                        if (Accept(":"))
                        {
                            var name = key is ConstantNode constant ? constant.Evaluate(null) as string : (key as TextPathNode)?.Parts.Last() as string;
                            members.Add((name ?? throw Error("an object member needs a name"), ParseExpression()));
                        }
                        else
                        {
                            members.Add((TextSelect.ImplicitName(key, members.Count), key));
                        }
                    }
                    while (Accept(","));
                    Expect("}");
                }

                return new TextNode("{}", context =>
                {
                    var result = new Dictionary<string, object>(StringComparer.Ordinal);
                    foreach (var (name, value) in members)
                    {
                        var v = value.Evaluate(context);
                        if (!(v is Missing))
                        {
                            result[name] = v;
                        }
                    }

                    return result;
                });
            }

            if (AcceptWord("TRUE"))
            {
                return new ConstantNode(true);
            }

            if (AcceptWord("FALSE"))
            {
                return new ConstantNode(false);
            }

            if (AcceptWord("NULL"))
            {
                return new ConstantNode(null);
            }

            if (AcceptWord("MISSING"))
            {
                return new TextNode("MISSING", context => Missing.Value);
            }

            if (IsWord("ANY") || IsWord("SOME") || IsWord("EVERY"))
            {
                bool every = AcceptWord("EVERY");
                if (!every)
                {
                    _position++;
                }

                var variable = Name();
                ExpectWord("IN");
                var array = ParsePostfix();
                ExpectWord("SATISFIES");
                var condition = ParseExpression();
                ExpectWord("END");
                if (!every)
                {
                    return (QueryNode)ArrayExpression.Any(ArrayExpression.Variable(variable)).In(array).Satisfies(condition);
                }

                return new TextNode("EVERY", context => array.Evaluate(context) switch
                {
                    Missing _ => Missing.Value,
                    List<object> elements => elements.All(e => Values.IsTrue(condition.Evaluate(context.Bind(variable, e)))),
                    _ => null
                });
            }

            if (token.Kind == 'W' && PeekAt(1).Text == "(" && PeekAt(1).Kind == 'S')
            {
                return ParseFunction();
            }

            if (token.Kind == 'W' || token.Kind == 'Q')
            {
                var parts = new List<object> { Name() };
                while (true)
                {
                    if (Peek.Text == "." && Peek.Kind == 'S' && (PeekAt(1).Kind == 'W' || PeekAt(1).Kind == 'Q'))
                    {
                        _position++;
                        parts.Add(Name());
                    }
                    else if (Peek.Text == "[" && Peek.Kind == 'S' && PeekAt(1).Kind == 'N' && PeekAt(2).Text == "]")
                    {
                        _position++;
                        parts.Add(int.Parse(Peek.Text, CultureInfo.InvariantCulture));
                        _position += 2;
                    }
                    else
                    {
                        break;
                    }
                }

                return new TextPathNode(parts);
            }

            throw Error("unexpected '" + token.Text + "'");
        }

        private QueryNode ParseFunction()
        {
            var name = Peek.Text.ToUpperInvariant();
            _position++;
            Expect("(");
            if (name == "META")
            {
                string alias = Accept(")") ? null : Name();
                if (alias != null)
                {
                    Expect(")");
                }

                Expect(".");
                var field = Name();
                // Couchbase Lite also exposes sequence, expiration, deletion and revision metadata
                // through META(). Only id is accepted here.
                if (!field.Equals("id", StringComparison.OrdinalIgnoreCase))
                {
                    throw Error("META()." + field + " is not supported");
                }

                return (QueryNode)(alias == null ? Meta.ID : Meta.ID.From(alias));
            }

            bool distinct = AcceptWord("DISTINCT");
            var arguments = new List<QueryNode>();
            bool star = Accept("*");
            if (!star && !Accept(")"))
            {
                do
                {
                    arguments.Add(ParseExpression());
                }
                while (Accept(","));
                Expect(")");
            }
            else if (star)
            {
                Expect(")");
            }

            switch (name)
            {
                case "LOWER":
                    return (QueryNode)Function.Lower(Single(arguments, name));
                case "TRIM":
                    return (QueryNode)Function.Trim(Single(arguments, name));
                case "UPPER":
                    {
                        var operand = Single(arguments, name);
                        return new TextNode("UPPER()", context => operand.Evaluate(context) switch
                        {
                            Missing _ => Missing.Value,
                            string s => s.ToUpperInvariant(),
                            _ => null
                        });
                    }
                case "ARRAY_LENGTH":
                    return (QueryNode)ArrayFunction.Length(Single(arguments, name));
                case "ARRAY_CONTAINS":
                    return (QueryNode)ArrayFunction.Contains(arguments[0], arguments[1]);
                case "ARRAY_INTERSECT":
                    return new TextNode("ARRAY_INTERSECT()", context =>
                    {
                        var arrays = arguments.Select(a => a.Evaluate(context)).ToList();
                        if (arrays.Any(a => a is Missing))
                        {
                            return Missing.Value;
                        }

                        if (arrays.Any(a => !(a is List<object>)))
                        {
                            return null;
                        }

                        var lists = arrays.Cast<List<object>>().ToList();
                        return TextSelect.Distinct(lists[0].Where(e => lists.Skip(1).All(l => l.Any(x => Values.EqualTo(e, x) is bool b && b))).ToList());
                    });
                case "MIN":
                case "MAX":
                case "COUNT":
                case "SUM":
                    _selects.Peek().HasAggregates = true;
                    return Aggregate(name, star ? null : Single(arguments, name), distinct);
                default:
                    // Other functions, such as AVG, LENGTH or ROUND, are rejected here even though
                    // Couchbase Lite supports them.
                    throw Error("function " + name + "() is not supported");
            }
        }

        /// <summary>
        /// An aggregate over the rows of the group being projected; NULL and MISSING values are
        /// left out (COUNT(*) counts rows).
        /// </summary>
        private static QueryNode Aggregate(string name, QueryNode argument, bool distinct)
        {
            return new TextNode(name + "()", context =>
            {
                var group = context.TryGetVariable(TextSelect.GroupVariable, out var rows) ? (List<EvaluationContext>)rows : new List<EvaluationContext> { context };
                if (argument == null)
                {
                    return (long)group.Count;
                }

                var values = group.Select(c => argument.Evaluate(c)).Where(v => v != null && !(v is Missing)).ToList();
                if (distinct)
                {
                    values = TextSelect.Distinct(values);
                }

                switch (name)
                {
                    case "COUNT":
                        return (long)values.Count;
                    case "SUM":
                        return values.All(v => v is long) ? (object)values.Sum(v => (long)v) : values.Where(v => v is long || v is double).Sum(v => Convert.ToDouble(v, CultureInfo.InvariantCulture));
                    default:
                        if (values.Count == 0)
                        {
                            return null;
                        }

                        var ordered = values.OrderBy(v => v, Comparer<object>.Create(Values.Collate)).ToList();
                        return name == "MIN" ? ordered.First() : ordered.Last();
                }
            });
        }

        private QueryNode Single(List<QueryNode> arguments, string name)
        {
            if (arguments.Count != 1)
            {
                throw Error(name + "() takes one argument");
            }

            return arguments[0];
        }

        private string Name()
        {
            var token = Peek;
            if (token.Kind != 'W' && token.Kind != 'Q')
            {
                throw Error("a name was expected, not '" + token.Text + "'");
            }

            _position++;
            return token.Text;
        }

        private bool IsWord(string word) => Peek.Kind == 'W' && Peek.Text.Equals(word, StringComparison.OrdinalIgnoreCase);

        private bool AcceptWord(string word)
        {
            if (IsWord(word))
            {
                _position++;
                return true;
            }

            return false;
        }

        private void ExpectWord(string word)
        {
            if (!AcceptWord(word))
            {
                throw Error(word + " was expected, not '" + Peek.Text + "'");
            }
        }

        private bool Accept(string symbol)
        {
            if (Peek.Kind == 'S' && Peek.Text == symbol)
            {
                _position++;
                return true;
            }

            return false;
        }

        private void Expect(string symbol)
        {
            if (!Accept(symbol))
            {
                throw Error("'" + symbol + "' was expected, not '" + Peek.Text + "'");
            }
        }

        private Exception Error(string message) => new InvalidOperationException("Invalid query: " + message + " (token " + (_position + 1) + ").");

        /// <summary>
        /// Tokens: W word, Q `quoted name`, T text literal, N number, P $parameter, S symbol, E end.
        /// </summary>
        private static List<(char, string)> Tokenize(string text)
        {
            var tokens = new List<(char, string)>();
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                }
                else if (char.IsLetter(c) || c == '_')
                {
                    int start = i;
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_'))
                    {
                        i++;
                    }

                    tokens.Add(('W', text.Substring(start, i - start)));
                }
                else if (char.IsDigit(c))
                {
                    int start = i;
                    while (i < text.Length && (char.IsDigit(text[i]) || text[i] == '.' || text[i] == 'e' || text[i] == 'E'))
                    {
                        i++;
                    }

                    tokens.Add(('N', text.Substring(start, i - start)));
                }
                else if (c == '$')
                {
                    int start = ++i;
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_'))
                    {
                        i++;
                    }

                    tokens.Add(('P', text.Substring(start, i - start)));
                }
                else if (c == '`' || c == '\'' || c == '"')
                {
                    var value = new StringBuilder();
                    i++;
                    while (true)
                    {
                        if (i >= text.Length)
                        {
                            throw new InvalidOperationException("Invalid query: an unclosed " + c + ".");
                        }

                        if (text[i] == c)
                        {
                            if (i + 1 < text.Length && text[i + 1] == c)
                            {
                                value.Append(c);
                                i += 2;
                                continue;
                            }

                            i++;
                            break;
                        }

                        if (text[i] == '\\' && c != '`' && i + 1 < text.Length)
                        {
                            char escaped = text[i + 1];
                            value.Append(escaped == 'n' ? '\n' : escaped == 't' ? '\t' : escaped == 'r' ? '\r' : escaped);
                            i += 2;
                            continue;
                        }

                        value.Append(text[i++]);
                    }

                    tokens.Add((c == '`' ? 'Q' : 'T', value.ToString()));
                }
                else
                {
                    string two = i + 1 < text.Length ? text.Substring(i, 2) : null;
                    if (two == "<=" || two == ">=" || two == "<>" || two == "!=" || two == "==")
                    {
                        tokens.Add(('S', two));
                        i += 2;
                    }
                    else if ("()[]{},.:=<>*;".IndexOf(c) >= 0)
                    {
                        tokens.Add(('S', c.ToString()));
                        i++;
                    }
                    else
                    {
                        // Characters outside this set are rejected here, although Couchbase Lite's
                        // SQL++ accepts them. These include the arithmetic signs + - / %, which
                        // also rules out a literal such as -1.
                        throw new InvalidOperationException("Invalid query: unexpected '" + c + "'.");
                    }
                }
            }

            tokens.Add(('E', "end of the query"));
            return tokens;
        }
    }
}
