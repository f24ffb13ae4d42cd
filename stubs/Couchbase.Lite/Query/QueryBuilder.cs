// Stands in for Couchbase Lite: the query builder (Select, From, Join, Where, OrderBy, Limit)
// and its execution against the documents of a database.
using System;
using System.Collections.Generic;
using System.Linq;
using Couchbase.Lite.Internal;
using Newtonsoft.Json;

namespace Couchbase.Lite.Query
{
    /// <summary>
    /// Builds a query through chained interfaces, where each stage exposes only the clauses that
    /// may follow it, and runs that query in memory. The builder calls from Select up to OrderBy
    /// all record their clauses on one XQuery object and return it, while Limit returns a wrapper
    /// that can only execute or explain. Execute starts with a row for each document in the main
    /// source's Store.Snapshot(). Each join then pairs every row with every document of the joined
    /// source and keeps only the pairs whose On condition is true. After that the rows pass through
    /// Where, are sorted with Values.Collate, cut by the offset and then the limit, and each row is
    /// projected into named columns: a MISSING value is dropped and every other value is
    /// deep-copied.
    /// </summary>
    public interface IQuery
    {
        /// <summary>
        /// The values of the named parameters ($name) the query reads.
        /// </summary>
        Parameters Parameters { get; set; }

        IResultSet Execute();

        string Explain();
    }

    public interface IFromRouter
    {
        IFrom From(IDataSource dataSource);
    }

    public interface IJoinRouter
    {
        IJoins Join(params IJoin[] joins);
    }

    public interface IWhereRouter
    {
        IWhere Where(IExpression expression);
    }

    public interface IOrderByRouter
    {
        IOrderBy OrderBy(params IOrdering[] orderings);
    }

    public interface ILimitRouter
    {
        ILimit Limit(IExpression limit);

        ILimit Limit(IExpression limit, IExpression offset);
    }

    public interface ISelect : IQuery, IFromRouter
    {
    }

    public interface IFrom : IQuery, IJoinRouter, IWhereRouter, IOrderByRouter, ILimitRouter
    {
    }

    public interface IJoins : IQuery, IWhereRouter, IOrderByRouter, ILimitRouter
    {
    }

    public interface IWhere : IQuery, IOrderByRouter, ILimitRouter
    {
    }

    public interface IOrderBy : IQuery, ILimitRouter
    {
    }

    public interface ILimit : IQuery
    {
    }

    public interface IDataSource
    {
    }

    public interface IDataSourceAs : IDataSource
    {
        IDataSource As(string alias);
    }

    public interface IJoin
    {
    }

    public interface IJoinOn : IJoin
    {
        IJoin On(IExpression expression);
    }

    public interface IOrdering
    {
    }

    public interface ISortOrder : IOrdering
    {
        IOrdering Ascending();

        IOrdering Descending();
    }

    public interface ISelectResult
    {
    }

    public interface ISelectResultAs : ISelectResult
    {
        ISelectResult As(string alias);
    }

    public interface ISelectResultFrom : ISelectResult
    {
        ISelectResult From(string alias);
    }

    public static class QueryBuilder
    {
        public static ISelect Select(params ISelectResult[] results)
        {
            if (results == null)
            {
                throw new ArgumentNullException(nameof(results));
            }

            return new XQuery(results.Select(r => r as SelectResultItem ?? throw new ArgumentException("Select result was not made by this library.", nameof(results))).ToArray());
        }
    }

    public static class DataSource
    {
        public static IDataSourceAs Database(Database database)
        {
            return new DatabaseSource(database ?? throw new ArgumentNullException(nameof(database)), null);
        }
    }

    public static class Join
    {
        public static IJoinOn InnerJoin(IDataSource dataSource)
        {
            return new JoinClause(dataSource as DatabaseSource ?? throw new ArgumentNullException(nameof(dataSource)), null);
        }
    }

    public static class Ordering
    {
        /// <summary>
        /// Orders by the expression, ascending unless Descending() is called.
        /// </summary>
        public static ISortOrder Expression(IExpression expression)
        {
            return new SortOrder(QueryNode.Of(expression, nameof(expression)), true);
        }
    }

    public static class SelectResult
    {
        /// <summary>
        /// The whole document of the main data source, or of the source named with From; the
        /// column is named after that source's alias.
        /// </summary>
        public static ISelectResultFrom All() => new SelectResultItem(null, null, true, null);

        public static ISelectResultAs Expression(IExpression expression) => new SelectResultItem(QueryNode.Of(expression, nameof(expression)), null, false, null);

        public static ISelectResultAs Property(string property) => Expression(Query.Expression.Property(property));
    }

    internal sealed class DatabaseSource : IDataSourceAs
    {
        public DatabaseSource(Database database, string alias)
        {
            Database = database;
            Alias = alias;
        }

        public string Alias { get; }

        public Database Database { get; }

        /// <summary>
        /// Without an alias a data source is known by its database's name.
        /// </summary>
        public string Name => Alias ?? Database.Name;

        public IDataSource As(string alias) => new DatabaseSource(Database, alias);
    }

    internal sealed class JoinClause : IJoinOn
    {
        public JoinClause(DatabaseSource source, QueryNode on)
        {
            Source = source;
            On = on;
        }

        public QueryNode On { get; }

        public DatabaseSource Source { get; }

        IJoin IJoinOn.On(IExpression expression) => new JoinClause(Source, QueryNode.Of(expression, nameof(expression)));
    }

    internal sealed class SortOrder : ISortOrder
    {
        public SortOrder(QueryNode expression, bool ascending)
        {
            Node = expression;
            IsAscending = ascending;
        }

        public bool IsAscending { get; }

        public QueryNode Node { get; }

        public IOrdering Ascending() => new SortOrder(Node, true);

        public IOrdering Descending() => new SortOrder(Node, false);
    }

    internal sealed class SelectResultItem : ISelectResultAs, ISelectResultFrom
    {
        public SelectResultItem(QueryNode expression, string alias, bool all, string from)
        {
            Node = expression;
            Alias = alias;
            IsAll = all;
            FromAlias = from;
        }

        public string Alias { get; }

        public string FromAlias { get; }

        public bool IsAll { get; }

        public QueryNode Node { get; }

        public ISelectResult As(string alias) => new SelectResultItem(Node, alias, IsAll, FromAlias);

        public ISelectResult From(string alias) => new SelectResultItem(Node, Alias, IsAll, alias);

        /// <summary>
        /// The column name Couchbase Lite gives: the alias given with As, the last component of
        /// a property path, "id" for Meta.ID, the source alias for All(), else "$n".
        /// </summary>
        public string ColumnName(int position, string mainAlias)
        {
            if (Alias != null)
            {
                return Alias;
            }

            if (IsAll)
            {
                return FromAlias ?? mainAlias;
            }

            switch (Node)
            {
                case PropertyNode property:
                    return Values.LastPathComponent(property.Path);
                case MetaIdNode _:
                    return "id";
                default:
                    return "$" + (position + 1);
            }
        }

        public object Evaluate(EvaluationContext context)
        {
            if (IsAll)
            {
                var document = context.Source(FromAlias);
                return document == null ? Missing.Value : document.Body;
            }

            return Node.Evaluate(context);
        }

        public object ToJson() => IsAll ? new object[] { "." + (FromAlias ?? string.Empty) } : Node.ToJson();
    }

    /// <summary>
    /// The query: one object plays every stage of the builder up to Limit, so those clauses may
    /// be added in any order; Limit ends the chain, as in Couchbase Lite, and returns a stage that
    /// routes to no other clause. It runs join, where, order, offset/limit and then the projection.
    /// </summary>
    internal sealed class XQuery : ISelect, IFrom, IJoins, IWhere, IOrderBy, ILimit
    {
        private readonly SelectResultItem[] _select;
        private readonly List<JoinClause> _joins = new List<JoinClause>();
        private DatabaseSource _from;
        private QueryNode _where;
        private SortOrder[] _orderBy;
        private QueryNode _limit;
        private QueryNode _offset;

        public XQuery(SelectResultItem[] select)
        {
            _select = select;
        }

        /// <summary>
        /// Kept for the caller; the builder's Expression.Parameter nodes read none (see there).
        /// </summary>
        public Parameters Parameters { get; set; }

        public IFrom From(IDataSource dataSource)
        {
            _from = dataSource as DatabaseSource ?? throw new ArgumentNullException(nameof(dataSource));
            return this;
        }

        public IJoins Join(params IJoin[] joins)
        {
            if (joins == null)
            {
                throw new ArgumentNullException(nameof(joins));
            }

            foreach (var join in joins)
            {
                var clause = join as JoinClause ?? throw new ArgumentNullException(nameof(joins));
                if (clause.On == null)
                {
                    throw new InvalidOperationException("A join needs an On condition.");
                }

                _joins.Add(clause);
            }

            return this;
        }

        public IWhere Where(IExpression expression)
        {
            _where = QueryNode.Of(expression, nameof(expression));
            return this;
        }

        public IOrderBy OrderBy(params IOrdering[] orderings)
        {
            if (orderings == null)
            {
                throw new ArgumentNullException(nameof(orderings));
            }

            _orderBy = orderings.Select(o => o as SortOrder ?? throw new ArgumentNullException(nameof(orderings))).ToArray();
            return this;
        }

        public ILimit Limit(IExpression limit) => Limit(limit, null);

        public ILimit Limit(IExpression limit, IExpression offset)
        {
            _limit = QueryNode.Of(limit, nameof(limit));
            _offset = offset == null ? null : QueryNode.Of(offset, nameof(offset));
            return new LimitStage(this);
        }

        private sealed class LimitStage : ILimit
        {
            private readonly XQuery _query;

            public LimitStage(XQuery query)
            {
                _query = query;
            }

            public Parameters Parameters { get => _query.Parameters; set => _query.Parameters = value; }

            public IResultSet Execute() => _query.Execute();

            public string Explain() => _query.Explain();
        }

        public IResultSet Execute()
        {
            if (_from == null)
            {
                throw new InvalidOperationException("The query has no FROM clause.");
            }

            var mainAlias = _from.Name;
            var empty = new EvaluationContext(mainAlias, new Dictionary<string, StoredDocument>(StringComparer.Ordinal));

            IEnumerable<EvaluationContext> rows = _from.Database.Store.Snapshot().Select(d => empty.With(mainAlias, d));

            foreach (var join in _joins)
            {
                var joined = join.Source.Database.Store.Snapshot();
                var alias = join.Source.Name;
                var on = join.On;
                rows = rows.SelectMany(row => joined.Select(d => row.With(alias, d)).Where(r => Values.IsTrue(on.Evaluate(r))));
            }

            if (_where != null)
            {
                var where = _where;
                rows = rows.Where(r => Values.IsTrue(where.Evaluate(r)));
            }

            var list = rows.ToList();

            if (_orderBy != null && _orderBy.Length > 0)
            {
                var keyed = list.Select(r => (Row: r, Keys: _orderBy.Select(o => o.Node.Evaluate(r)).ToArray())).ToList();
                var orderings = _orderBy;
                list = keyed.OrderBy(k => k.Keys, Comparer<object[]>.Create((a, b) =>
                {
                    for (int i = 0; i < orderings.Length; i++)
                    {
                        int c = Values.Collate(a[i], b[i]);
                        if (c != 0)
                        {
                            return orderings[i].IsAscending ? c : -c;
                        }
                    }

                    return 0;
                })).Select(k => k.Row).ToList();
            }

            if (_offset != null)
            {
                list = list.Skip((int)Math.Max(0, Count(_offset.Evaluate(empty)))).ToList();
            }

            if (_limit != null)
            {
                list = list.Take((int)Math.Max(0, Count(_limit.Evaluate(empty)))).ToList();
            }

            var results = new List<Result>(list.Count);
            foreach (var row in list)
            {
                var columns = new List<KeyValuePair<string, object>>();
                for (int i = 0; i < _select.Length; i++)
                {
                    var value = _select[i].Evaluate(row);
                    if (value is Missing)
                    {
                        continue;
                    }

                    columns.Add(new KeyValuePair<string, object>(_select[i].ColumnName(i, mainAlias), Values.Copy(value)));
                }

                results.Add(new Result(columns));
            }

            return new ResultSet(results);
        }

        /// <summary>
        /// The query in Couchbase Lite's JSON form.
        /// </summary>
        public string Explain()
        {
            // Couchbase Lite's Explain returns the SQLite statement and its query plan along with
            // the JSON query; this stub builds only the JSON form from the recorded clauses.
            var query = new Dictionary<string, object>
            {
                ["WHAT"] = _select.Select(s => s.ToJson()).ToArray()
            };

            if (_from != null)
            {
                var from = new List<object> { new Dictionary<string, object> { ["AS"] = _from.Name } };
                from.AddRange(_joins.Select(j => new Dictionary<string, object> { ["AS"] = j.Source.Name, ["ON"] = j.On.ToJson() }));
                query["FROM"] = from;
            }

            if (_where != null)
            {
                query["WHERE"] = _where.ToJson();
            }

            if (_orderBy != null)
            {
                query["ORDER_BY"] = _orderBy.Select(o => o.IsAscending ? o.Node.ToJson() : new object[] { "DESC", o.Node.ToJson() }).ToArray();
            }

            if (_limit != null)
            {
                query["LIMIT"] = _limit.ToJson();
            }

            if (_offset != null)
            {
                query["OFFSET"] = _offset.ToJson();
            }

            return JsonConvert.SerializeObject(query);
        }

        private static double Count(object value)
        {
            switch (value)
            {
                case long l:
                    return l;
                case double d:
                    return Math.Floor(d);
                default:
                    return 0;
            }
        }
    }
}
