// Stands in for Couchbase Lite: Meta, Function, ArrayFunction and ArrayExpression (ANY ... IN
// ... SATISFIES), evaluated with N1QL's rules.
using System;
using System.Collections.Generic;
using Couchbase.Lite.Internal;

namespace Couchbase.Lite.Query
{
    /// <summary>
    /// Meta.ID, a few string and array functions and ANY ... IN ... SATISFIES are evaluated in
    /// memory as nodes. Couchbase Lite offers more than these: Meta.Sequence and Meta.Expiration,
    /// math and date functions, and ArrayExpression.Every, none of which this stub has.
    /// </summary>
    public static class Meta
    {
        /// <summary>
        /// The document id; its result column is named "id".
        /// </summary>
        public static IMetaExpression ID => new MetaIdNode(null);
    }

    public static class Function
    {
        /// <summary>
        /// CONTAINS(str, sub): whether the string holds the substring (case-sensitive).
        /// </summary>
        public static IExpression Contains(IExpression str, IExpression substring)
        {
            var text = QueryNode.Of(str, nameof(str));
            var part = QueryNode.Of(substring, nameof(substring));
            return new OperatorNode("CONTAINS()", context =>
            {
                var l = text.Evaluate(context);
                var r = part.Evaluate(context);
                if (l is Missing || r is Missing)
                {
                    return Missing.Value;
                }

                if (l is string s && r is string p)
                {
                    return s.Contains(p, StringComparison.Ordinal);
                }

                return null;
            }, text, part);
        }

        public static IExpression Lower(IExpression expression) => StringFunction("LOWER()", expression, s => s.ToLowerInvariant());

        /// <summary>
        /// TRIM(str): the string without leading and trailing white space.
        /// </summary>
        public static IExpression Trim(IExpression expression) => StringFunction("TRIM()", expression, s => s.Trim());

        private static IExpression StringFunction(string name, IExpression expression, Func<string, string> apply)
        {
            var operand = QueryNode.Of(expression, nameof(expression));
            return new OperatorNode(name, context =>
            {
                var value = operand.Evaluate(context);
                switch (value)
                {
                    case Missing _:
                        return Missing.Value;
                    case string s:
                        return apply(s);
                    default:
                        return null;
                }
            }, operand);
        }
    }

    public static class ArrayFunction
    {
        /// <summary>
        /// ARRAY_CONTAINS(array, value): whether an element equals the value.
        /// </summary>
        public static IExpression Contains(IExpression expression, IExpression value)
        {
            var array = QueryNode.Of(expression, nameof(expression));
            var item = QueryNode.Of(value, nameof(value));
            return new OperatorNode("ARRAY_CONTAINS()", context =>
            {
                var list = array.Evaluate(context);
                var wanted = item.Evaluate(context);
                switch (list)
                {
                    case Missing _:
                        return Missing.Value;
                    case List<object> elements:
                        if (wanted is Missing)
                        {
                            return Missing.Value;
                        }

                        if (wanted == null)
                        {
                            return null;
                        }

                        foreach (var element in elements)
                        {
                            if (Values.EqualTo(element, wanted) is bool b && b)
                            {
                                return true;
                            }
                        }

                        return false;
                    default:
                        return null;
                }
            }, array, item);
        }

        /// <summary>
        /// ARRAY_LENGTH(array): the number of elements.
        /// </summary>
        public static IExpression Length(IExpression expression)
        {
            var array = QueryNode.Of(expression, nameof(expression));
            return new OperatorNode("ARRAY_LENGTH()", context =>
            {
                switch (array.Evaluate(context))
                {
                    case Missing _:
                        return Missing.Value;
                    case List<object> elements:
                        return (long)elements.Count;
                    default:
                        return null;
                }
            }, array);
        }
    }

    /// <summary>
    /// A variable of an ANY ... SATISFIES expression, optionally followed by a path into the
    /// element ("x.name").
    /// </summary>
    public interface IVariableExpression : IExpression
    {
    }

    public interface IArrayExpressionIn
    {
        IArrayExpressionSatisfies In(IExpression expression);
    }

    public interface IArrayExpressionSatisfies
    {
        IExpression Satisfies(IExpression expression);
    }

    public static class ArrayExpression
    {
        public static IArrayExpressionIn Any(IVariableExpression variable)
        {
            return new AnyBuilder((VariableNode)QueryNode.Of(variable, nameof(variable)));
        }

        public static IVariableExpression Variable(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("A variable name is required.", nameof(name));
            }

            return new VariableNode(name);
        }

        private sealed class AnyBuilder : IArrayExpressionIn, IArrayExpressionSatisfies
        {
            private readonly VariableNode _variable;
            private QueryNode _array;

            public AnyBuilder(VariableNode variable)
            {
                _variable = variable;
            }

            public IArrayExpressionSatisfies In(IExpression expression)
            {
                _array = QueryNode.Of(expression, nameof(expression));
                return this;
            }

            public IExpression Satisfies(IExpression expression)
            {
                var condition = QueryNode.Of(expression, nameof(expression));
                var array = _array;
                var name = _variable.Name;

                return new OperatorNode("ANY", context =>
                {
                    switch (array.Evaluate(context))
                    {
                        case Missing _:
                            return Missing.Value;
                        case List<object> elements:
                            foreach (var element in elements)
                            {
                                if (Values.IsTrue(condition.Evaluate(context.Bind(name, element))))
                                {
                                    return true;
                                }
                            }

                            return false;
                        default:
                            return null;
                    }
                }, new ConstantNode(name), array, condition);
            }
        }
    }

    internal sealed class VariableNode : QueryNode, IVariableExpression
    {
        public VariableNode(string path)
        {
            int dot = path.IndexOf('.');
            Name = dot < 0 ? path : path.Substring(0, dot);
            Path = dot < 0 ? string.Empty : path.Substring(dot + 1);
        }

        public string Name { get; }

        public string Path { get; }

        internal override object Evaluate(EvaluationContext context)
        {
            return context.TryGetVariable(Name, out var value) ? Values.Walk(value, Path) : Missing.Value;
        }

        internal override object ToJson() => new object[] { "?" + Name + (Path.Length > 0 ? "." + Path : string.Empty) };
    }
}
