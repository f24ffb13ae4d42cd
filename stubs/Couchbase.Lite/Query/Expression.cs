// Stands in for Couchbase Lite: query expressions (Expression, IExpression and its operators),
// evaluated against documents with N1QL's rules.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Couchbase.Lite.Internal;
using Newtonsoft.Json;

namespace Couchbase.Lite.Query
{
    /// <summary>
    /// Expression nodes here compute their own value for each row, whereas Couchbase Lite hands the
    /// built query to its native engine. IExpression carries only part of Couchbase Lite's operator
    /// set. Add, Multiply, Between, Is, IsNot, Collate and Regex, among others, are absent, so code
    /// that calls them will not build against this stub.
    /// </summary>
    public interface IExpression
    {
        IExpression And(IExpression expression);

        IExpression EqualTo(IExpression expression);

        IExpression GreaterThan(IExpression expression);

        IExpression GreaterThanOrEqualTo(IExpression expression);

        IExpression In(params IExpression[] expressions);

        IExpression IsNullOrMissing();

        IExpression LessThan(IExpression expression);

        IExpression LessThanOrEqualTo(IExpression expression);

        IExpression Like(IExpression expression);

        IExpression NotEqualTo(IExpression expression);

        IExpression Or(IExpression expression);
    }

    /// <summary>
    /// A document property that can be tied to a data source alias.
    /// </summary>
    public interface IPropertyExpression : IExpression
    {
        IExpression From(string alias);
    }

    /// <summary>
    /// Document metadata (the id) that can be tied to a data source alias.
    /// </summary>
    public interface IMetaExpression : IExpression
    {
        IExpression From(string alias);
    }

    /// <summary>
    /// Factory of the basic expressions.
    /// </summary>
    public static class Expression
    {
        public static IExpression Boolean(bool value) => new ConstantNode(value);

        /// <summary>
        /// A date is written the way the stored dates are, as UTC text to the second.
        /// </summary>
        public static IExpression Date(DateTimeOffset? value) => new ConstantNode(value.HasValue ? Values.FormatDate(value.Value) : null);

        public static IExpression Int(int value) => new ConstantNode((long)value);

        public static IExpression Not(IExpression expression)
        {
            var operand = QueryNode.Of(expression, nameof(expression));
            return new OperatorNode("NOT", context => Values.Truth(operand.Evaluate(context)) switch
            {
                bool b => !b,
                var other => other
            }, operand);
        }

        /// <summary>
        /// A named query parameter; none is ever bound, so it is MISSING.
        /// </summary>
        public static IExpression Parameter(string name) => new ParameterNode(name);

        /// <summary>
        /// A property of the document, by path ("address.country.name").
        /// </summary>
        public static IPropertyExpression Property(string property) => new PropertyNode(property ?? throw new ArgumentNullException(nameof(property)), null);

        public static IExpression String(string value) => new ConstantNode(value);

        public static IExpression Value(object value) => new ConstantNode(Values.Normalize(value));
    }

    /// <summary>
    /// What an expression is evaluated against: the current document of each data source (by
    /// alias) and the bound array variables.
    /// </summary>
    internal sealed class EvaluationContext
    {
        private readonly Dictionary<string, object> _variables;

        public EvaluationContext(string mainAlias, Dictionary<string, StoredDocument> sources)
            : this(mainAlias, sources, new Dictionary<string, object>(StringComparer.Ordinal))
        {
        }

        private EvaluationContext(string mainAlias, Dictionary<string, StoredDocument> sources, Dictionary<string, object> variables)
        {
            MainAlias = mainAlias;
            Sources = sources;
            _variables = variables;
        }

        public string MainAlias { get; }

        public Dictionary<string, StoredDocument> Sources { get; }

        public StoredDocument Source(string alias)
        {
            if (alias == null)
            {
                alias = MainAlias;
            }

            return alias != null && Sources.TryGetValue(alias, out var document) ? document : null;
        }

        public EvaluationContext With(string alias, StoredDocument document)
        {
            return new EvaluationContext(MainAlias, new Dictionary<string, StoredDocument>(Sources, StringComparer.Ordinal) { [alias] = document }, _variables);
        }

        public EvaluationContext Bind(string variable, object value)
        {
            return new EvaluationContext(MainAlias, Sources, new Dictionary<string, object>(_variables, StringComparer.Ordinal) { [variable] = value });
        }

        public bool TryGetVariable(string name, out object value) => _variables.TryGetValue(name, out value);
    }

    /// <summary>
    /// Base of every expression node: the operators build new nodes, Evaluate computes the value
    /// for one row, and ToString gives the JSON form Couchbase Lite prints.
    /// </summary>
    internal abstract class QueryNode : IExpression
    {
        internal abstract object Evaluate(EvaluationContext context);

        internal abstract object ToJson();

        internal static QueryNode Of(IExpression expression, string name)
        {
            if (expression == null)
            {
                throw new ArgumentNullException(name);
            }

            return expression as QueryNode ?? throw new ArgumentException("Expression was not made by this library.", name);
        }

        public override string ToString() => JsonConvert.SerializeObject(ToJson());

        public IExpression And(IExpression expression)
        {
            var right = Of(expression, nameof(expression));
            return new OperatorNode("AND", context =>
            {
                var l = Values.Truth(Evaluate(context));
                if (l is bool lb && !lb)
                {
                    return false;
                }

                var r = Values.Truth(right.Evaluate(context));
                if (r is bool rb && !rb)
                {
                    return false;
                }

                if (l is Missing || r is Missing)
                {
                    return Missing.Value;
                }

                if (l == null || r == null)
                {
                    return null;
                }

                return true;
            }, this, right);
        }

        public IExpression Or(IExpression expression)
        {
            var right = Of(expression, nameof(expression));
            return new OperatorNode("OR", context =>
            {
                var l = Values.Truth(Evaluate(context));
                if (l is bool lb && lb)
                {
                    return true;
                }

                var r = Values.Truth(right.Evaluate(context));
                if (r is bool rb && rb)
                {
                    return true;
                }

                if (l is Missing || r is Missing)
                {
                    return Missing.Value;
                }

                if (l == null || r == null)
                {
                    return null;
                }

                return false;
            }, this, right);
        }

        public IExpression EqualTo(IExpression expression) => Binary("=", expression, Values.EqualTo);

        public IExpression NotEqualTo(IExpression expression) => Binary("!=", expression, (l, r) => Values.EqualTo(l, r) switch
        {
            bool b => !b,
            var other => other
        });

        public IExpression GreaterThan(IExpression expression) => Binary(">", expression, (l, r) => Values.Compare(l, r, c => c > 0));

        public IExpression GreaterThanOrEqualTo(IExpression expression) => Binary(">=", expression, (l, r) => Values.Compare(l, r, c => c >= 0));

        public IExpression LessThan(IExpression expression) => Binary("<", expression, (l, r) => Values.Compare(l, r, c => c < 0));

        public IExpression LessThanOrEqualTo(IExpression expression) => Binary("<=", expression, (l, r) => Values.Compare(l, r, c => c <= 0));

        /// <summary>
        /// True when the value equals one of the listed values. A listed value that is itself an
        /// array is compared as a whole, not searched.
        /// </summary>
        public IExpression In(params IExpression[] expressions)
        {
            if (expressions == null)
            {
                throw new ArgumentNullException(nameof(expressions));
            }

            var items = expressions.Select((e, i) => Of(e, nameof(expressions))).ToArray();
            return new InNode(this, items);
        }

        public IExpression IsNullOrMissing()
        {
            return new OperatorNode("IS NULL OR MISSING", context =>
            {
                var value = Evaluate(context);
                return value == null || value is Missing;
            }, this);
        }

        /// <summary>
        /// N1QL LIKE: "%" matches any run of characters, "_" one character; case-sensitive.
        /// </summary>
        public IExpression Like(IExpression expression) => Binary("LIKE", expression, (l, r) =>
        {
            if (l is Missing || r is Missing)
            {
                return Missing.Value;
            }

            if (l is string text && r is string pattern)
            {
                return LikeRegex(pattern).IsMatch(text);
            }

            return null;
        });

        private IExpression Binary(string op, IExpression expression, Func<object, object, object> evaluate)
        {
            var right = Of(expression, nameof(expression));
            return new OperatorNode(op, context => evaluate(Evaluate(context), right.Evaluate(context)), this, right);
        }

        private static readonly ConcurrentDictionary<string, Regex> LikePatterns = new ConcurrentDictionary<string, Regex>(StringComparer.Ordinal);

        private static Regex LikeRegex(string pattern) => LikePatterns.GetOrAdd(pattern, BuildLikeRegex);

        private static Regex BuildLikeRegex(string pattern)
        {
            var builder = new StringBuilder("^");
            for (int i = 0; i < pattern.Length; i++)
            {
                char c = pattern[i];
                if (c == '\\' && i + 1 < pattern.Length)
                {
                    builder.Append(Regex.Escape(pattern[++i].ToString()));
                }
                else if (c == '%')
                {
                    builder.Append(".*");
                }
                else if (c == '_')
                {
                    builder.Append('.');
                }
                else
                {
                    builder.Append(Regex.Escape(c.ToString()));
                }
            }

            builder.Append('$');
            return new Regex(builder.ToString(), RegexOptions.Singleline | RegexOptions.CultureInvariant);
        }
    }

    internal sealed class ConstantNode : QueryNode
    {
        private readonly object _value;

        public ConstantNode(object value)
        {
            _value = value;
        }

        internal override object Evaluate(EvaluationContext context) => _value;

        internal override object ToJson() => _value;
    }

    internal sealed class ParameterNode : QueryNode
    {
        private readonly string _name;

        public ParameterNode(string name)
        {
            _name = name;
        }

        /// <summary>
        /// In Couchbase Lite a parameter takes the value set under this name in the query's
        /// Parameters. Here that value is never looked up.
        /// </summary>
        internal override object Evaluate(EvaluationContext context) => Missing.Value;

        internal override object ToJson() => new object[] { "$" + _name };
    }

    internal sealed class PropertyNode : QueryNode, IPropertyExpression
    {
        public PropertyNode(string path, string alias)
        {
            Path = path;
            Alias = alias;
        }

        public string Alias { get; }

        public string Path { get; }

        public IExpression From(string alias) => new PropertyNode(Path, alias);

        internal override object Evaluate(EvaluationContext context)
        {
            var document = context.Source(Alias);
            return document == null ? Missing.Value : Values.Walk(document.Body, Path);
        }

        internal override object ToJson() => new object[] { "." + (Alias != null ? Alias + "." : string.Empty) + Path };
    }

    internal sealed class MetaIdNode : QueryNode, IMetaExpression
    {
        public MetaIdNode(string alias)
        {
            Alias = alias;
        }

        public string Alias { get; }

        public IExpression From(string alias) => new MetaIdNode(alias);

        internal override object Evaluate(EvaluationContext context)
        {
            var document = context.Source(Alias);
            return document == null ? Missing.Value : document.Id;
        }

        internal override object ToJson() => new object[] { "." + (Alias != null ? Alias + "." : string.Empty) + "_id" };
    }

    internal sealed class OperatorNode : QueryNode
    {
        private readonly Func<EvaluationContext, object> _evaluate;
        private readonly string _operator;
        private readonly QueryNode[] _operands;

        public OperatorNode(string op, Func<EvaluationContext, object> evaluate, params QueryNode[] operands)
        {
            _operator = op;
            _evaluate = evaluate;
            _operands = operands;
        }

        internal override object Evaluate(EvaluationContext context) => _evaluate(context);

        internal override object ToJson() => new object[] { _operator }.Concat(_operands.Select(o => o.ToJson())).ToArray();
    }

    internal sealed class InNode : QueryNode
    {
        private readonly QueryNode _value;
        private readonly QueryNode[] _items;

        public InNode(QueryNode value, QueryNode[] items)
        {
            _value = value;
            _items = items;
        }

        internal override object Evaluate(EvaluationContext context)
        {
            var value = _value.Evaluate(context);
            if (value is Missing)
            {
                return Missing.Value;
            }

            if (value == null)
            {
                return null;
            }

            foreach (var item in _items)
            {
                if (Values.EqualTo(value, item.Evaluate(context)) is bool b && b)
                {
                    return true;
                }
            }

            return false;
        }

        internal override object ToJson() => new object[] { "IN", _value.ToJson(), new object[] { "[]" }.Concat(_items.Select(i => i.ToJson())).ToArray() };
    }
}
