/*
 * Translates LINQ expression trees into Couchbase Lite query objects. A single predicate becomes
 * an IExpression, and a chain of query calls (Where, Skip, Take, Join and member-init projections)
 * becomes a full IQuery. ToCouchbaseLiteQueryExpression first lets ProcessQueryExpression walk the
 * call chain recursively, filling one shared QueryDetails with columns, join keys, conditions and
 * paging. Only then does it build SELECT, FROM "outer", an optional inner JOIN on "inner", WHERE
 * and LIMIT/OFFSET. Predicates go through ConvertPredicateToCouchbaseLiteExpression, which
 * dispatches on node type to helpers for constants, members, Contains, Any and string calls. Any
 * subexpression that reads no lambda parameter is compiled and run at once, and its value enters
 * the query as a literal.
 */
using Couchbase.Lite;
using Couchbase.Lite.Query;
using PribeVio.Ignite.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.Serialization;

using Expression = Couchbase.Lite.Query.Expression;
using JsonPropertyAttribute = Newtonsoft.Json.JsonPropertyAttribute;
using LinqExpression = System.Linq.Expressions.Expression;

namespace PribeVio.Ignite.Repositories.CouchbaseLite.Extensions
{
	/// <summary>
	/// Holds no static state; the only state carried between the private converters is the
	/// QueryDetails passed through a single query build.
	/// </summary>
	public static class ExpressionExtensions
	{
		/// <summary>
		/// Converts a lone predicate with no alias, so document properties come out unqualified; a
		/// lambda is first unwrapped to its body.
		/// </summary>
		public static IExpression ToCouchbaseLiteExpression(this LinqExpression expression)
		{
			return ConvertPredicateToCouchbaseLiteExpression(expression);
		}

		/// <summary>
		/// Uses the same database for both the "outer" source and the joined "inner" source. Throws
		/// IgniteException for any call, lambda shape or operator the converters do not handle.
		/// </summary>
		public static IQuery ToCouchbaseLiteQueryExpression(this LinqExpression expression, Database database)
		{
			var queryDetails = ProcessQueryExpression(expression, database);

			if (queryDetails != null)
			{
				// Every projected column is read from the alias the projection reads (the joined
				// document when the Join's result selector takes its members from it); its "id" is
				// that document's Meta.ID.
				var selectResults = queryDetails.Columns.Select(x => SelectResult.Expression(x == "id" ? Meta.ID.From(queryDetails.ResultAlias) : Expression.Property(x).From(queryDetails.ResultAlias))).ToArray();
				// The "outer" alias must match the alias used by AddCondition and the Join key
				// selector, or the generated property references would name no source.
				IQuery from = QueryBuilder.Select(selectResults).From(DataSource.Database(database).As("outer"));

				if (queryDetails.OuterTableKey != null)
				{
					// OuterTableKey reads the outer key member from "outer", and InnerTableKey is
					// the joined document's Meta.ID, so a join matches an outer property against
					// document ids.
					var joinOn = queryDetails.OuterTableKey.EqualTo(queryDetails.InnerTableKey);
					// The join clause also ANDs in the extra conditions, if any, from the Join's
					// own lambdas, which use the "inner" alias.
					var join = Join.InnerJoin(DataSource.Database(database).As("inner")).On(queryDetails.JoinConditions != null ? joinOn.And(queryDetails.JoinConditions) : joinOn);

					// The Select().From() result is an IFrom until a join is added; after Join it
					// is an IJoins, which the later steps test for.
					from = ((IFrom)from).Join(join);
				}

				if (queryDetails.Conditions != null)
				{
					// Couchbase Lite exposes Where on separate stage interfaces, so the call goes
					// through whichever stage the builder has reached.
					if (from is IJoins)
					{
						from = ((IJoins)from).Where(queryDetails.Conditions);
					}
					else
					{
						from = ((IFrom)from).Where(queryDetails.Conditions);
					}				
				}

				// Apply limit; a Skip without a Take still needs a count, so it takes all the rows
				// after the offset.
				if ((queryDetails.Limit > 0) || (queryDetails.Skip > 0))
				{
					// Example: Skip(20) alone gives LIMIT int.MaxValue OFFSET 20, and Take(10)
					// with Skip(5) gives LIMIT 10 OFFSET 5. Take(0) or a negative Take with no
					// Skip adds no LIMIT at all.
					var limit = Expression.Int(queryDetails.Limit > 0 ? queryDetails.Limit : int.MaxValue);

					// Limit is called on the latest stage the builder reached: joins, where, or
					// plain from.
					if (from is IJoins)
					{
						from = ((IJoins)from).Limit(limit, Expression.Int(queryDetails.Skip));
					}
					else if (from is IWhere)
					{
						from = ((IWhere)from).Limit(limit, Expression.Int(queryDetails.Skip));
					}
					else
					{
						from = ((IFrom)from).Limit(limit, Expression.Int(queryDetails.Skip));
					}
				}

				return from;
			}

			return null;
		}

		/// <summary>
		/// Applies one binary operator to an already converted left side and converts the right
		/// side with the same alias. Arithmetic, coalesce and any other operator not listed throw
		/// IgniteException.
		/// </summary>
		static IExpression ConvertBinaryPredicateToCouchbaseExpression(IExpression leftCouchbaseLiteExpression, ExpressionType operation, LinqExpression rightExpression, string alias = null)
		{
			switch (operation)
			{
				case ExpressionType.AndAlso:
					// The left operand already holds the whole converted left subtree, so a && b
					// && c, which C# nests as (a && b) && c, ANDs one term per recursion level.
					leftCouchbaseLiteExpression = leftCouchbaseLiteExpression.And(ConvertPredicateToCouchbaseLiteExpression(rightExpression, alias));
					break;

				case ExpressionType.Equal:
					if (rightExpression is NewArrayExpression newArrayExpression)
					{
						// Comparing an array property to an inline array literal compares its
						// elements, in order, with the literal's values.
						leftCouchbaseLiteExpression = leftCouchbaseLiteExpression.EqualTo(CreateCouchbaseLiteCapturedValueExpression(Evaluate(newArrayExpression)));
					}
					else if ((rightExpression is ConstantExpression constantExpression) && (constantExpression.Value is string[] stringArray) && (stringArray.Length == 0))
					{
						// A string[] constant with no elements is matched by length, so the test
						// becomes ARRAY_LENGTH(property) = 0.
						leftCouchbaseLiteExpression = ArrayFunction.Length(leftCouchbaseLiteExpression).EqualTo(Expression.Int(0));
					}
					else
					{
						// Every other right side, including a member or a nested call, goes
						// through the general dispatcher.
						leftCouchbaseLiteExpression = leftCouchbaseLiteExpression.EqualTo(ConvertPredicateToCouchbaseLiteExpression(rightExpression, alias));
					}										
					break;

				case ExpressionType.GreaterThan:
					leftCouchbaseLiteExpression = leftCouchbaseLiteExpression.GreaterThan(ConvertPredicateToCouchbaseLiteExpression(rightExpression, alias));
					break;

				case ExpressionType.GreaterThanOrEqual:
					leftCouchbaseLiteExpression = leftCouchbaseLiteExpression.GreaterThanOrEqualTo(ConvertPredicateToCouchbaseLiteExpression(rightExpression, alias));
					break;

				case ExpressionType.LessThan:
					leftCouchbaseLiteExpression = leftCouchbaseLiteExpression.LessThan(ConvertPredicateToCouchbaseLiteExpression(rightExpression, alias));
					break;

				case ExpressionType.LessThanOrEqual:
					leftCouchbaseLiteExpression = leftCouchbaseLiteExpression.LessThanOrEqualTo(ConvertPredicateToCouchbaseLiteExpression(rightExpression, alias));
					break;

				case ExpressionType.NotEqual:
					leftCouchbaseLiteExpression = leftCouchbaseLiteExpression.NotEqualTo(ConvertPredicateToCouchbaseLiteExpression(rightExpression, alias));
					break;

				case ExpressionType.OrElse:
					leftCouchbaseLiteExpression = leftCouchbaseLiteExpression.Or(ConvertPredicateToCouchbaseLiteExpression(rightExpression, alias));
					break;

				default:
					throw new IgniteException($"Unsupported operation type {operation}.");
			}

			return leftCouchbaseLiteExpression;
		}

		/// <summary>
		/// Recursive core of all predicate conversion; when an alias is given, it qualifies every
		/// document property produced underneath. Node kinds are tried in a fixed order, and
		/// anything unmatched throws IgniteException naming the node's type.
		/// </summary>
		static IExpression ConvertPredicateToCouchbaseLiteExpression(LinqExpression predicate, string alias = null)
		{
			if (predicate is ConstantExpression constantExpression)
			{
				return CreateCouchbaseLiteConstantExpression(constantExpression);
			}

			if (predicate is BinaryExpression binaryExpression)
			{
				var leftBinaryExpression = binaryExpression.Left;
				var rightBinaryExpression = binaryExpression.Right;
				var binaryType = binaryExpression.NodeType;

				// Check for expression comparing "constantExpression == null"
				if ((rightBinaryExpression is ConstantExpression rightConstantExpression) && (rightConstantExpression.Value == null) && (binaryType == ExpressionType.Equal))
				{
					// Convert expression to "memberExpression IS NULL" (also for a call on a member,
					// such as x.Type.Trim().ToLower() == null)
					if (leftBinaryExpression is MemberExpression || leftBinaryExpression is MethodCallExpression)
					{
						// The result is TRUE AND (operand IS NULL OR MISSING), which holds exactly
						// when the operand holds, so a document lacking the property also matches.
						return Expression.Boolean(true).And(ConvertPredicateToCouchbaseLiteExpression(leftBinaryExpression, alias).IsNullOrMissing());
					}
				}

				// Convert "memberExpression != null" to "NOT (memberExpression IS NULL OR MISSING)": in N1QL "!= NULL" is never true.
				// The document itself ("x != null") always exists.
				if ((rightBinaryExpression is ConstantExpression rightNullConstantExpression) && (rightNullConstantExpression.Value == null) && (binaryType == ExpressionType.NotEqual))
				{
					if (leftBinaryExpression is MemberExpression || leftBinaryExpression is MethodCallExpression)
					{
						return Expression.Boolean(true).And(Expression.Not(ConvertPredicateToCouchbaseLiteExpression(leftBinaryExpression, alias).IsNullOrMissing()));
					}

					if (leftBinaryExpression is ParameterExpression)
					{
						return Expression.Boolean(true);
					}
				}

				// Check for expression containing "enumMemberExpression == value"
				if ((leftBinaryExpression is UnaryExpression leftUnaryExpression) && (leftUnaryExpression.Operand.Type.IsEnum) && rightBinaryExpression is ConstantExpression rightConstantExpression2)
				{
					var enumValue = Enum.ToObject(leftUnaryExpression.Operand.Type, rightConstantExpression2.Value);

					rightBinaryExpression = System.Linq.Expressions.Expression.Constant(enumValue);
				}

				var leftCouchbaseLiteExpression = ConvertPredicateToCouchbaseLiteExpression(leftBinaryExpression, alias);
				var couchbaseExpression = ConvertBinaryPredicateToCouchbaseExpression(leftCouchbaseLiteExpression, binaryType, rightBinaryExpression, alias);

				return couchbaseExpression;
			}

			if (predicate is MemberExpression memberExpression)
			{
				return CreateCouchbaseLiteMemberExpression(memberExpression, alias);
			}

			// Method calls are tried in this order: fully captured calls, Contains, Any, then the
			// string functions in CreateMethodCallExpression.
			if (predicate is MethodCallExpression methodCallExpression)
			{
				// A call that reads no lambda parameter (query.Trim().ToLower(), status.ToString()) is a value known before the query runs.
				if (IsParameterFree(methodCallExpression))
				{
					return CreateCouchbaseLiteCapturedValueExpression(Evaluate(methodCallExpression));
				}

				// With one argument, Contains is an instance method (string.Contains or a list's
				// Contains). With two it is a static form such as Enumerable.Contains, handled
				// entirely by CreateCouchbaseLiteContainsExpression.
				if (methodCallExpression.Method.Name == "Contains")
				{
					if (methodCallExpression.Arguments.Count == 1)
					{
						// The instance form is handled here when its argument is a literal or a
						// value known before the query runs (a captured variable), or when a captured
						// list is searched; other arguments fall through to CreateMethodCallExpression
						// with no argument array.
						if (methodCallExpression.Arguments[0] is ConstantExpression linqConstantExpression)
						{
							// Example: x.Name.Contains("abc") becomes CONTAINS(name, "abc")
							// through CreateMethodCallExpression, which converts the receiver.
							var expression = CreateCouchbaseLiteConstantExpression(linqConstantExpression);

							return CreateMethodCallExpression(methodCallExpression, new[] { expression }, alias);
						}

						if (IsParameterFree(methodCallExpression.Arguments[0]))
						{
							var expression = CreateCouchbaseLiteCapturedValueExpression(Evaluate(methodCallExpression.Arguments[0]));

							return CreateMethodCallExpression(methodCallExpression, new[] { expression }, alias);
						}

						// A captured list searched for a document value (ids.Contains(x.TenantId)) is
						// an IN list, as in the static form.
						if (methodCallExpression.Object != null && methodCallExpression.Object.Type != typeof(string) && IsParameterFree(methodCallExpression.Object))
						{
							return ConvertPredicateToCouchbaseLiteExpression(methodCallExpression.Arguments[0], alias).In(CreateCouchbaseLiteCapturedArrayExpression(Evaluate(methodCallExpression.Object)));
						}
					}
					else if (methodCallExpression.Arguments.Count == 2)
					{
						return CreateCouchbaseLiteContainsExpression(methodCallExpression, alias);
					}
				}

				if (methodCallExpression.Method.Name == "Any")
				{
					if (methodCallExpression.Arguments.Count == 2)
					{
						// Two arguments mean Enumerable.Any(source, predicate).
						return CreateCouchbaseLiteAnyExpression(methodCallExpression);
					}

					// x.Items.Any(): the array has at least one item.
					if (methodCallExpression.Arguments.Count == 1)
					{
						return ArrayFunction.Length(ConvertPredicateToCouchbaseLiteExpression(methodCallExpression.Arguments[0], alias)).GreaterThan(Expression.Int(0));
					}
				}

				// Any other call, such as ToLower, Trim, StartsWith or EndsWith, is built from its
				// receiver. No argument array is passed, so those calls read their own arguments.
				return CreateMethodCallExpression(methodCallExpression, null, alias);
			}

			if (predicate is ParameterExpression parameterExpression)
			{
				// A bare lambda parameter becomes a named query parameter reference carrying the
				// parameter's name.
				return Expression.Parameter(parameterExpression.Name);
			}

			if (predicate is UnaryExpression unaryExpression)
			{
				// Any bool-typed unary over a member is read as negation, so !x.IsDeleted becomes
				// NOT on that property. Conversions of a member to int, int?, DateTime or
				// DateTime? are dropped and the member is read as is, which lets enum and
				// nullable-lifted comparisons work. Any other unary over a member falls through to
				// the IgniteException below.
				if (unaryExpression.Operand is MemberExpression operandMemberExpression)
				{
					if (unaryExpression.Type == typeof(bool))
					{
						return Expression.Not(CreateCouchbaseLiteMemberExpression(operandMemberExpression, alias));
					}
					else if ((unaryExpression.Type == typeof(int)) || (unaryExpression.Type == typeof(int?)))
					{
						return CreateCouchbaseLiteMemberExpression(operandMemberExpression, alias);
					}
					else if ((unaryExpression.Type == typeof(DateTime)) || (unaryExpression.Type == typeof(DateTime?)))
					{
						return CreateCouchbaseLiteMemberExpression(operandMemberExpression, alias);
					}
				}
				else if (unaryExpression.Operand is ConstantExpression operandConstantExpression)
				{
					// A converted constant, such as the lifted right side of a nullable
					// comparison, is mapped by its operand's own type, so Convert(5, int?) emits
					// 5.
					return CreateCouchbaseLiteConstant(operandConstantExpression.Type, operandConstantExpression.Value);
				}
			}

			if (predicate is LambdaExpression lambdaExpression)
			{
				// Lambda parameters are not bound here; parameter references in the body become
				// document properties through the member branch.
				return ConvertPredicateToCouchbaseLiteExpression(lambdaExpression.Body, alias);
			}

			throw new IgniteException($"Unsupported expression type {predicate.Type}.");
		}

		/// <summary>
		/// The argument of array type is taken as the source. When neither argument is an array (a
		/// List property, for example), the predicate lambda lands in inArrayExpression and the
		/// source in inWhereExpression, which the second block below expects. No alias is passed,
		/// so properties built here are unqualified; unmatched shapes throw IgniteException.
		/// </summary>
		static IExpression CreateCouchbaseLiteAnyExpression(MethodCallExpression methodCallExpression)
		{
			var inArrayExpression = methodCallExpression.Arguments[0].Type.IsArray ? methodCallExpression.Arguments[0] : methodCallExpression.Arguments[1];
			var inWhereExpression = methodCallExpression.Arguments[0].Type.IsArray ? methodCallExpression.Arguments[1] : methodCallExpression.Arguments[0];

			if (inArrayExpression is MemberExpression memberExpression1)
			{
				if (memberExpression1.Member is PropertyInfo)
				{
					if (inWhereExpression is LambdaExpression linqLambdaExpression)
					{
						var inArray = CreateCouchbaseLiteMemberExpression(memberExpression1);

						// The element test is emitted as ARRAY_CONTAINS of the array and the
						// lambda's right-hand constant.
						if (linqLambdaExpression.Body is BinaryExpression linqBinaryExpression && linqBinaryExpression.Right is ConstantExpression linqConstantExpression0)
						{
							// Example: r.Values.Any(val => val == 67);

							var inWhere = CreateCouchbaseLiteConstantExpression(linqConstantExpression0);

							return ArrayFunction.Contains(inArray, inWhere);
						}
						else if (linqLambdaExpression.Body is MethodCallExpression linqMethodCallExpression && linqMethodCallExpression.Method.Name == "Contains")
						{
							// UnwrapSpanConversion lets the same shape match whether Contains
							// binds to Enumerable.Contains or to the span overload.
							if (UnwrapSpanConversion(linqMethodCallExpression.Arguments[0]) is MemberExpression linqMemberExpression1)
							{
								// Example: r.Emails.Any(x => r.SupportedEmails.Contains(x));

								var inWhereArray = CreateCouchbaseLiteConstantArrayExpression(linqMemberExpression1.Member.Name, linqMemberExpression1);
								var variableExpression = ArrayExpression.Variable("x");

								return ArrayExpression.Any(variableExpression).In(inArray).Satisfies(variableExpression.In(inWhereArray));
							}
							else if (UnwrapSpanConversion(linqMethodCallExpression.Arguments[0]) is ConstantExpression linqConstantExpression)
							{
								// Example: r.Emails.Any(x => new[] { "bob@example.com", "ted@example.com" }.Contains(x));

								var inWhereArray = CreateCouchbaseLiteConstantArrayExpression(string.Empty, linqConstantExpression);
								var variableExpression = ArrayExpression.Variable("x");

								return ArrayExpression.Any(variableExpression).In(inArray).Satisfies(variableExpression.In(inWhereArray));
							}
						}
					}
				}
			}

			if (methodCallExpression.Method.Name == "Any")
			{
				// Reached when the source was not an array, so the swap above has put the
				// predicate lambda here and the source call in inWhereExpression.
				if (inArrayExpression is LambdaExpression linqInLambdaExpression)
				{
					if (linqInLambdaExpression.Body is MethodCallExpression linqInMethodCallExpression)
					{
						if (linqInMethodCallExpression.Arguments[0] is ConstantExpression linqConstantExpression)
						{
							if (inWhereExpression is MethodCallExpression linqMethodCallExpression)
							{
								if (linqMethodCallExpression.Arguments[0] is MemberExpression linqInMemberExpression)
								{
									if (linqMethodCallExpression.Arguments[1] is LambdaExpression linqLambdaExpression)
									{
										// m.Patent("USA").Any(language => language.Name == "English");

										if (linqLambdaExpression.Body is MemberExpression linqMemberExpression)
										{
											var inArray = CreateCouchbaseLiteMemberExpression(linqInMemberExpression);
											var inArrayName = CreateCouchbaseLiteMemberExpression(linqMemberExpression);
											// The element member's text form is stripped of dots,
											// brackets and quotes and appended to "x." to address
											// that field on each element. The source member
											// supplies the array, and the predicate's constant
											// array supplies the IN list.
											var inArrayNameString = inArrayName.ToString().Replace(".", string.Empty).Replace("[", string.Empty).Replace("]", string.Empty).Replace("\"", string.Empty);
											var inWhereArray = CreateCouchbaseLiteConstantArrayExpression(string.Empty, linqConstantExpression);
											var variableExpression = ArrayExpression.Variable("x");
											var whereExpression = ArrayExpression.Any(variableExpression).In(inArray).Satisfies(ArrayExpression.Variable("x." + inArrayNameString).In(inWhereArray));

											return whereExpression;
										}
									}
								}
							}
						}
					}
				}
				else if (inArrayExpression is MemberExpression linqInMemberExpression)
				{
					// Matches member compared with a captured value, for example r.Options.Any(o
					// => o.Name == name). The left member names the element field, and the right
					// member must be a field read straight off the closure constant.
					if (inWhereExpression is LambdaExpression linqLambdaExpression)
					{
						if (linqLambdaExpression.Body is BinaryExpression linqBinaryExpression)
						{
							LinqExpression linqBinaryExpressionLeft = linqBinaryExpression.Left;

							// When a side is itself a binary node, its outer operand is taken
							// instead: the left of the left side, or the right of the right side.
							if (linqBinaryExpression.Left is BinaryExpression linqBinaryExpressionLeftBinaryExpression)
							{
								linqBinaryExpressionLeft = linqBinaryExpressionLeftBinaryExpression.Left;
							}

							if (linqBinaryExpressionLeft is MemberExpression linqMemberExpression)
							{
								LinqExpression linqBinaryExpressionRight = linqBinaryExpression.Right;

								if (linqBinaryExpression.Right is BinaryExpression linqBinaryExpressionRightBinaryExpression)
								{
									linqBinaryExpressionRight = linqBinaryExpressionRightBinaryExpression.Right;
								}

								if (linqBinaryExpressionRight is MemberExpression linqMemberExpression2)
								{
									if (linqMemberExpression2.Expression is ConstantExpression linqConstantExpression)
									{
										var inArray = CreateCouchbaseLiteMemberExpression(linqInMemberExpression);
										var inArrayName = CreateCouchbaseLiteMemberExpression(linqMemberExpression);
										var inArrayNameString = inArrayName.ToString().Replace(".", string.Empty).Replace("[", string.Empty).Replace("]", string.Empty).Replace("\"", string.Empty);
										// The captured value is read from the closure field by
										// name and mapped by its runtime type, then compared with
										// EqualTo.
										var inWhere = CreateCouchbaseLiteConstantExpression(linqMemberExpression2.Member.Name, linqConstantExpression);

										var variableExpression = ArrayExpression.Variable("x");
										var whereExpression = ArrayExpression.Any(variableExpression).In(inArray).Satisfies(ArrayExpression.Variable("x." + inArrayNameString).EqualTo(inWhere));

										return whereExpression;
									}
								}
							}
						}
					}
				}
			}

			// Reached only if the earlier blocks returned nothing, for example when the AndAlso's
			// right side is a Contains call rather than a captured member.
			if (methodCallExpression.Method.Name == "Any" && inArrayExpression is MemberExpression linqArrayMemberExpression && inWhereExpression is LambdaExpression linqElementLambdaExpression
				&& linqElementLambdaExpression.Body is BinaryExpression linqAndAlsoExpression && linqAndAlsoExpression.NodeType == ExpressionType.AndAlso)
			{
				// Example: r.Options.Any(x => x.OptionName == optionName && x.TenantIds.Contains(tenantId));

				var variableExpression = ArrayExpression.Variable("x");

				// With optionName "a", tenantId 7 and JsonProperty names optionName and tenantIds,
				// this yields ANY x IN options SATISFIES (x.optionName = "a" AND
				// ARRAY_CONTAINS(x.tenantIds, 7)).
				return ArrayExpression.Any(variableExpression).In(CreateCouchbaseLiteMemberExpression(linqArrayMemberExpression)).Satisfies(CreateCouchbaseLiteElementExpression(linqAndAlsoExpression));
			}

			throw new IgniteException("Unsupported MethodCallExpression.");
		}

		/// <summary>
		/// A condition on the element "x" of ANY ... SATISFIES: a member of the element equal to a captured value, a
		/// captured value contained in an array member of the element, and AND of such conditions.
		/// </summary>
		static IExpression CreateCouchbaseLiteElementExpression(LinqExpression expression)
		{
			if (expression is BinaryExpression binaryExpression && binaryExpression.NodeType == ExpressionType.AndAlso)
			{
				return CreateCouchbaseLiteElementExpression(binaryExpression.Left).And(CreateCouchbaseLiteElementExpression(binaryExpression.Right));
			}

			// The right side must read no lambda parameter. It is evaluated now, so a captured
			// optionName of "a" becomes the string literal "a".
			if (expression is BinaryExpression equalExpression && equalExpression.NodeType == ExpressionType.Equal && equalExpression.Left is MemberExpression linqMemberExpression && IsParameterFree(equalExpression.Right))
			{
				return CreateCouchbaseLiteElementMemberExpression(linqMemberExpression).EqualTo(CreateCouchbaseLiteCapturedValueExpression(Evaluate(equalExpression.Right)));
			}

			if (expression is MethodCallExpression methodCallExpression && methodCallExpression.Method.Name == "Contains")
			{
				// Contains may be an instance call (array member as Object, value as the only
				// argument) or a static call (array first, value last). Either way the last
				// argument is the searched value, unwrapped from any span conversion.
				var arguments = methodCallExpression.Arguments.Select(UnwrapSpanConversion).ToArray();

				if ((methodCallExpression.Object ?? arguments[0]) is MemberExpression linqArrayMemberExpression && IsParameterFree(arguments.Last()))
				{
					return ArrayFunction.Contains(CreateCouchbaseLiteElementMemberExpression(linqArrayMemberExpression), CreateCouchbaseLiteCapturedValueExpression(Evaluate(arguments.Last())));
				}
			}

			throw new IgniteException("Unsupported MethodCallExpression.");
		}

		static IExpression CreateCouchbaseLiteElementMemberExpression(MemberExpression memberExpression)
		{
			// Uses the same flattening as the Any helper: the member's text form without dots,
			// brackets or quotes, prefixed with the ANY variable "x.".
			var memberName = CreateCouchbaseLiteMemberExpression(memberExpression).ToString().Replace(".", string.Empty).Replace("[", string.Empty).Replace("]", string.Empty).Replace("\"", string.Empty);

			return ArrayExpression.Variable("x." + memberName);
		}

		/// <summary>
		/// Maps a CLR constant by its declared type, testing in this order: null, bool, int,
		/// string, DateTime or DateTime?, object, then enums. Other types such as long, double or
		/// Guid throw IgniteException.
		/// </summary>
		static IExpression CreateCouchbaseLiteConstant(Type constantType, object constantValue)
		{
			if (constantValue == null)
			{
				return Expression.Value(null);
			}

			if ((constantType == typeof(bool)) && (constantValue is bool constantValueBool))
			{
				return Expression.Boolean(constantValueBool);
			}

			if ((constantType == typeof(int)) && (constantValue is int constantValueInt))
			{
				return Expression.Int(constantValueInt);
			}

			if (constantType == typeof(string))
			{
				if (constantValue is string constantValueString)
				{
					return Expression.String(constantValueString);
				}

				return Expression.String(null);
			}

			if (((constantType == typeof(DateTime?)) || (constantType == typeof(DateTime))) && (constantValue is DateTime constantValueDateTime))
			{
				return Expression.Date(constantValueDateTime);
			}

			// A declared object type passes the value through Expression.Value untouched.
			if ((constantType == typeof(object)) && (constantValue != null))
			{
				return Expression.Value(constantValue);
			}

			if (constantType.IsEnum)
			{
				// Example: Status.Active with [EnumMember(Value = "active")] emits "active", while
				// a member with no EnumMember, say Priority.High = 3, emits 3. The name match
				// ignores case. A combined flags value whose ToString lists several names matches
				// no field and falls back to the number.
				var enumMemberAttributeValue = constantType.GetFields()
															.Where(n => n.Name.ToLower() == constantValue.ToString().ToLower() && n.GetCustomAttribute<EnumMemberAttribute>() != null)
															.Select(n => n.GetCustomAttribute<EnumMemberAttribute>()).FirstOrDefault();

				if (enumMemberAttributeValue == null)
				{
					// The unboxing cast needs an int-backed enum; a long or byte underlying type
					// throws InvalidCastException here.
					return Expression.Int((int)constantValue);
				}

				return Expression.String(enumMemberAttributeValue.Value);
			}

			throw new IgniteException($"Constant type {constantType} is not supported.");
		}

		/// <summary>
		/// Turns a Linq.Expression that refers to an array with [ConstantExpression] as its root into a Couchbase Lite Constant Expression Array ([IExpression]).
		/// </summary>
		/// <returns>
		/// The new constant expression array.
		/// </returns>
		/// <exception cref="IgniteException">Array property not found on ConstantExpression parameter.</exception>
		static IExpression[] CreateCouchbaseLiteConstantArrayExpression(string name, MemberExpression linqArrayMemberExpression)
		{
			if (linqArrayMemberExpression.Expression is ConstantExpression linqArrayConstantExpression)
			{
				return CreateCouchbaseLiteConstantArrayExpression(name, linqArrayConstantExpression);
			}
			else if ((linqArrayMemberExpression.Expression is MemberExpression linqMemberExpression2) && (linqMemberExpression2.Expression is ConstantExpression linqArrayConstantExpression2))
			{
				return CreateCouchbaseLiteConstantArrayExpression(name, linqArrayConstantExpression2);
			}

			return null;
		}

		/// <summary>
		/// Turns a Linq.Expression that refers to an array with [ConstantExpression] as its root into a Couchbase Lite Constant Expression Array ([IExpression]).
		/// </summary>
		/// <param name="linqArrayConstantExpression">The Linq.Expression.</param>
		/// <returns>
		/// The new constant expression array.
		/// </returns>
		/// <exception cref="IgniteException">Array property not found on ConstantExpression parameter.</exception>
		static IExpression[] CreateCouchbaseLiteConstantArrayExpression(string name, ConstantExpression linqArrayConstantExpression)
		{
			// A constant that is already an array is used as is. Otherwise it is treated as a
			// closure object and the array is looked up among its public fields.
			object linqArray = null;
			var constantValueType = linqArrayConstantExpression.Value.GetType();

			if (constantValueType.IsArray)
			{
				linqArray = linqArrayConstantExpression.Value;
			}
			else
			{
				if (String.IsNullOrEmpty(name))
				{
					throw new IgniteException("Name '" + name + "' not found.");
				}

				var arrayPropertyFound = false;
				var constantValueFields = constantValueType.GetFields();

				// A closure with exactly one field yields that field, whatever its name or type.
				// With several fields, the field must match the name and be an array.
				if (constantValueFields.Length == 1)
				{
					arrayPropertyFound = true;
					linqArray = constantValueFields[0].GetValue(linqArrayConstantExpression.Value);
				}
				else
				{
					foreach (var field in constantValueFields)
					{
						if (field.Name == name)
						{
							if (field.FieldType.IsArray)
							{
								arrayPropertyFound = true;
								linqArray = field.GetValue(linqArrayConstantExpression.Value);

								break;
							}
						}
					}
				}

				if (arrayPropertyFound == false)
				{
					throw new IgniteException("Array property not found on ConstantExpression parameter.");
				}
			}

			var couchbaseLiteArray = new List<IExpression>();

			// Every element is cast to string, so only string arrays are supported; each one
			// becomes a string literal in the IN list.
			foreach (string variable in (string[])linqArray)
			{
				couchbaseLiteArray.Add(Expression.String(variable));
			}

			return couchbaseLiteArray.ToArray();
		}

		static IExpression CreateCouchbaseLiteConstantExpression(ConstantExpression constantExpression)
		{
			return CreateCouchbaseLiteConstant(constantExpression.Type, constantExpression.Value);
		}

		/// <summary>
		/// Reads the named field from the closure object and maps it by its runtime type. Without a
		/// name, the constant is mapped by its declared type instead.
		/// </summary>
		static IExpression CreateCouchbaseLiteConstantExpression(string memberName, ConstantExpression constantExpression)
		{
			if (!String.IsNullOrEmpty(memberName))
			{
				var constantValue = constantExpression.Value.GetType().GetField(memberName).GetValue(constantExpression.Value);

				if (constantValue is string constantValueString)
				{
					return Expression.String(constantValueString);
				}
				else if (constantValue is bool constantValueBool)
				{
					return Expression.Boolean(constantValueBool);
				}
				else if (constantValue is DateTime constantValueDateTime)
				{
					return Expression.Date(constantValueDateTime);
				}
				else if (constantValue is Enum)
				{
					// A captured enum maps like an enum literal, to its EnumMember string.
					return CreateCouchbaseLiteConstant(constantValue.GetType(), constantValue);
				}
				else
				{
					// Numbers and any other runtime type go through Expression.Value unchanged.
					return Expression.Value(constantValue);
				}
			}

			return CreateCouchbaseLiteConstant(constantExpression.Type, constantExpression.Value);
		}

		/// <summary>
		/// Arguments are unwrapped from span conversions first, then the side of array type is
		/// treated as the array. Two shortcuts for captured values run first. The remaining paths
		/// take the array from a constant, a document property or a closure field, and the value
		/// from a nested call, a constant or a member.
		/// </summary>
		static IExpression CreateCouchbaseLiteContainsExpression(MethodCallExpression methodCallExpression, string alias = null)
		{
			var arguments = methodCallExpression.Arguments.Select(UnwrapSpanConversion).ToArray();
			var inArrayExpression = arguments[0].Type.IsArray ? arguments[0] : arguments[1];
			var inWhereExpression = arguments[0].Type.IsArray ? arguments[1] : arguments[0];
			object inArray = null;

			// Only static calls take the shortcuts; an instance call with two arguments goes
			// straight to the array and value analysis below.
			if (methodCallExpression.Object == null)
			{
				// Enumerable.Contains(source, value): a captured source (ids.Contains(x.TenantId)) is read before the query
				// runs, and its elements form the IN list.
				if (IsParameterFree(arguments[0]) && !IsParameterFree(arguments[1]))
				{
					return ConvertPredicateToCouchbaseLiteExpression(arguments[1], alias).In(CreateCouchbaseLiteCapturedArrayExpression(Evaluate(arguments[0])));
				}

				// A captured value searched for in an array property (x.Tags.Contains(tag)) becomes ARRAY_CONTAINS.
				if (!IsParameterFree(arguments[0]) && IsParameterFree(arguments[1]) && !(arguments[1] is ConstantExpression))
				{
					return ArrayFunction.Contains(ConvertPredicateToCouchbaseLiteExpression(arguments[0], alias), CreateCouchbaseLiteCapturedValueExpression(Evaluate(arguments[1])));
				}
			}

			// The two checks are independent: a constant array gives a list of string literals,
			// and a member array is resolved next.
			if (inArrayExpression is ConstantExpression linqConstantExpression)
			{
				inArray = CreateCouchbaseLiteConstantArrayExpression(string.Empty, linqConstantExpression);
			}

			// Get array reference from member expression
			if (inArrayExpression is MemberExpression linqMemberExpression1)
			{
				// A property is taken as a document array; a field is taken as a captured array
				// read from the closure.
				if (linqMemberExpression1.Member is PropertyInfo)
				{
					inArray = CreateCouchbaseLiteMemberExpression(linqMemberExpression1);
				}
				else
				{
					var fieldInfo = linqMemberExpression1.Member;

					if (fieldInfo != null)
					{
						inArray = CreateCouchbaseLiteConstantArrayExpression(fieldInfo.Name, linqMemberExpression1);
					}
				}
			}

			// Get in criteria from (nested) method call  expression
			if (inWhereExpression is MethodCallExpression linqMethodCallExpression)
			{
				if (inArray is IExpression[] inArray2)
				{
					IExpression inWhere = null;

					while ((linqMethodCallExpression.Object is MethodCallExpression linqMethodCallExpressionNested))
					{
						linqMethodCallExpression = linqMethodCallExpressionNested;
					}

					if ((linqMethodCallExpression.Object is MemberExpression linqMemberExpression))
					{
						inWhere = CreateCouchbaseLiteMemberExpression(linqMemberExpression);
					}

					return inWhere.In(inArray2);
				}
			}

			// Get array contains criteria from constant expression 
			if (inWhereExpression is ConstantExpression linqConstantExpression2)
			{
				// Example: x.Tags.Contains("red") becomes ARRAY_CONTAINS(tags, "red").
				var inValue = CreateCouchbaseLiteConstantExpression(linqConstantExpression2);

				return ArrayFunction.Contains((IExpression)inArray, inValue);
			}

			if (inWhereExpression is MemberExpression linqMemberExpression2)
			{
				var inValue = CreateCouchbaseLiteMemberExpression(linqMemberExpression2, alias);

				// A document property on the array side makes a one-element IN list holding that
				// property expression.
				if (inArray is IExpression inArrayExpression2)
				{
					return inValue.In(new[] { inArrayExpression2 });
				}

				// Get array contains criteria from constant array 
				if (inArray is IExpression[] inArray2)
				{
					return inValue.In(inArray2);
				}
			}

			throw new IgniteException("Unsupported MethodCallExpression.");
		}

		/// <summary>
		/// Returns either a literal for a value known before the query runs or a property path
		/// built from JsonProperty names. Only members carrying JsonProperty contribute a path
		/// segment, so a mapped member needs the attribute.
		/// </summary>
		static IExpression CreateCouchbaseLiteMemberExpression(MemberExpression memberExpression, string alias = null)
		{
			// A member that reads no lambda parameter (a static member such as DateTime.UtcNow, or a member of a captured
			// object such as tag.Name) is a value known before the query runs, not a document property.
			if (!(memberExpression.Expression is ConstantExpression) && IsParameterFree(memberExpression))
			{
				return CreateCouchbaseLiteCapturedValueExpression(Evaluate(memberExpression));
			}

			// Build up the member name by walking up the expression tree, (e.g., .PrimaryAddress.Country.Name).
			var memberExpressionName = string.Empty;
			// Example: for x.PrimaryAddress.Country.Name with JsonProperty names primaryAddress,
			// country and name, the loop prepends "country." then "primaryAddress." and stops at
			// the parameter. The member's own name is then appended, giving
			// primaryAddress.country.name.
			var nestedMemberExpression = memberExpression.Expression as MemberExpression;

			if (nestedMemberExpression != null)
			{
				LinqExpression nestedMemberExpressionExpression = nestedMemberExpression;

				while (nestedMemberExpressionExpression != null && nestedMemberExpressionExpression is MemberExpression nestedMemberExpressionExpression2)
				{
					var jsonMemberAttribute = nestedMemberExpressionExpression2.Member.GetCustomAttribute<JsonPropertyAttribute>();

					if (jsonMemberAttribute != null)
					{
						memberExpressionName = jsonMemberAttribute.PropertyName + "." + memberExpressionName;
					}

					nestedMemberExpressionExpression = nestedMemberExpressionExpression2.Expression;
				}
			}

			// Handle PascalCase
			var jsonPropertyAttribute = memberExpression.Member.GetCustomAttribute<JsonPropertyAttribute>();

			if (jsonPropertyAttribute != null)
			{
				memberExpressionName += jsonPropertyAttribute.PropertyName;
			}

			if (memberExpression.Expression is ConstantExpression constantExpression)
			{
				// A member read off a null constant yields NULL instead of throwing.
				if (constantExpression.Value == null)
				{
					return Expression.Value(null);
				}
				else if (memberExpression.Member != null)
				{
					// Read as the member it is, so a property of the constant is read as well as a
					// closure field.
					return CreateCouchbaseLiteCapturedValueExpression(Evaluate(memberExpression));
				}

				return CreateCouchbaseLiteConstantExpression(constantExpression);
			}

			// The alias qualifies the property with its data source, as joins need; without an
			// alias the property is unqualified.
			if (!String.IsNullOrEmpty(alias))
				return Expression.Property(memberExpressionName).From(alias);
			else
				return Expression.Property(memberExpressionName);
		}

		/// <summary>
		/// Builds a string function from a call's receiver, recursing through a receiver chain, so
		/// x.Name.Trim().ToLower() becomes LOWER(TRIM(name)). The argument array is passed down the
		/// chain unchanged and only Contains reads it. Unknown method names throw IgniteException.
		/// </summary>
		static IExpression CreateMethodCallExpression(MethodCallExpression methodCallExpression, IExpression[] expression, string alias = null)
		{
			IExpression receiverExpression = null;

			if ((methodCallExpression.Object != null) && (methodCallExpression.Object is MethodCallExpression subMethodCallExpression))
			{
				receiverExpression = CreateMethodCallExpression(subMethodCallExpression, expression, alias);
			}

			if ((methodCallExpression.Object != null) && (methodCallExpression.Object is MemberExpression subPropertyExpression))
			{
				receiverExpression = CreateCouchbaseLiteMemberExpression(subPropertyExpression, alias);
			}

			if (methodCallExpression.Method.Name == "Contains")
			{
				return Function.Contains(receiverExpression, expression.First());
			}

			if (methodCallExpression.Method.Name == "ToLower")
			{
				return Function.Lower(receiverExpression);
			}

			if (methodCallExpression.Method.Name == "Trim")
			{
				return Function.Trim(receiverExpression);
			}

			if (methodCallExpression.Method.Name == "StartsWith")
			{
				// Only the first argument is read; extra overload arguments, such as a
				// StringComparison, are not used.
				var linqConstantExpression = methodCallExpression.Arguments.FirstOrDefault();

				if (linqConstantExpression == null)
				{
					throw new IgniteException("MethodCallExpression must have an argument.");
				}

				// The argument is a constant or a value known before the query runs (a captured
				// variable); any LIKE wildcards in it are not escaped.
				var like = Evaluate(linqConstantExpression).ToString();

				// Example: x.Name.StartsWith("Jo") becomes name LIKE "Jo%", and EndsWith("son")
				// below becomes LIKE "%son".
				return receiverExpression.Like(Expression.String(like + "%"));
			}

			if (methodCallExpression.Method.Name == "EndsWith")
			{
				var linqConstantExpression = methodCallExpression.Arguments.FirstOrDefault();

				if (linqConstantExpression == null)
				{
					throw new IgniteException("MethodCallExpression must have an argument.");
				}

				var like = Evaluate(linqConstantExpression).ToString();

				return receiverExpression.Like(Expression.String("%" + like));
			}

			throw new IgniteException("Unsupported MethodCallExpression.");
		}

		/// <summary>
		/// Arguments are read in order, and an argument that is itself a call is recursed into at
		/// once, so calls earlier in the chain are processed first. One QueryDetails is shared and
		/// returned through the whole recursion. Once isProcessingJoin is set, it stays set for
		/// everything beneath the joined source.
		/// </summary>
		static QueryDetails ProcessQueryExpression(LinqExpression expression, Database database, QueryDetails queryDetails = null, bool isProcessingJoin = false)
		{
			if (queryDetails == null)
			{
				queryDetails = new QueryDetails();
			}

			if (expression is MethodCallExpression methodCallExpression)
			{
				var methodInfo = methodCallExpression.Method;

				foreach (var methodArgument in methodCallExpression.Arguments)
				{
					if (methodArgument is ConstantExpression methodArgumentConstantExpression)
					{
						// Under Skip and Take, a constant argument is read as the count; under
						// other methods, constants are ignored. A later Skip or Take overwrites an
						// earlier one rather than adding to it.
						if (methodInfo.Name == "Skip")
						{
							queryDetails.Skip = Convert.ToInt32(methodArgumentConstantExpression.Value);
						}
						else if (methodInfo.Name == "Take")
						{
							queryDetails.Limit = Convert.ToInt32(methodArgumentConstantExpression.Value);
						}
					}
					else if (methodArgument is MethodCallExpression methodArgumentMethodCallExpression)
					{
						// The joined source of a Join (not its first, outer source), down to its
						// innermost call, is marked so its predicates use the "inner" alias and go
						// into JoinConditions.
						queryDetails = ProcessQueryExpression(methodArgumentMethodCallExpression, database, queryDetails, isProcessingJoin || (methodInfo.Name == "Join" && methodArgument != methodCallExpression.Arguments[0]));
					}
					else if (methodArgument is UnaryExpression methodArgumentUnaryExpression)
					{
						if (methodArgumentUnaryExpression.Operand is LambdaExpression methodArgumentUnaryExpressionLambdaExpression)
						{
							if (methodArgumentUnaryExpressionLambdaExpression.Body is MemberInitExpression methodArgumentUnaryExpressionLambdaExpressionInitialization)
							{
								// Only bindings whose member carries JsonProperty become columns,
								// named by that attribute.
								queryDetails.Columns = methodArgumentUnaryExpressionLambdaExpressionInitialization.Bindings.Where(x => x.Member.GetCustomAttribute<JsonPropertyAttribute>() != null).Select(x => x.Member.GetCustomAttribute<JsonPropertyAttribute>().PropertyName).ToArray();

								// A Join's result selector that reads its second (joined) parameter
								// projects the joined document.
								if (methodInfo.Name == "Join" && methodArgumentUnaryExpressionLambdaExpressionInitialization.Bindings.OfType<MemberAssignment>().Any(x => x.Expression is MemberExpression member && member.Expression == methodArgumentUnaryExpressionLambdaExpression.Parameters[1]))
								{
									queryDetails.ResultAlias = "inner";
								}
							}
							else if (methodArgumentUnaryExpressionLambdaExpression.Body is BinaryExpression methodArgumentUnaryExpressionLambdaExpressionBinaryExpression)
							{
								// A binary-bodied lambda is a Where predicate; the flag decides
								// whether it belongs to the joined source.
								AddCondition(queryDetails, methodArgumentUnaryExpressionLambdaExpressionBinaryExpression, isProcessingJoin);
							}
							else if (methodArgumentUnaryExpressionLambdaExpression.Body is MemberExpression methodArgumentUnaryExpressionLambdaExpressionMemberExpression)
							{
								// A member-bodied lambda is accepted only as the Join's outer key
								// selector. A second one, such as an inner key selector that reads
								// a member, throws, so the inner key must be a constant-bodied
								// lambda.
								if (methodInfo.Name == "Join")
								{
									if (queryDetails.OuterTableKey == null)
									{
										queryDetails.OuterTableKey = CreateCouchbaseLiteMemberExpression(methodArgumentUnaryExpressionLambdaExpressionMemberExpression, "outer");
									}
									else
									{
										throw new IgniteException("Unsupported operation type OuterTableKey.");
									}
								}
								else
								{
									throw new IgniteException($"Unsupported operation type {methodInfo.Name}.");
								}
							}
							else if (methodArgumentUnaryExpressionLambdaExpression.Body is ConstantExpression methodArgumentUnaryExpressionLambdaExpressionConstantExpression)
							{
								// Any constant body sets the inner key to the joined document's
								// Meta.ID; the constant's value is not read.
								if (methodInfo.Name == "Join")
								{
									if (queryDetails.InnerTableKey == null)
									{
										queryDetails.InnerTableKey = Couchbase.Lite.Query.Meta.ID.From("inner");
									}
								}
							}
							else if (methodArgumentUnaryExpressionLambdaExpression.Body is MethodCallExpression methodArgumentUnaryExpressionLambdaExpressionMethodCallExpression)
							{
								// A call-bodied lambda, such as x => x.Name.StartsWith("a"), is
								// also a Where predicate.
								AddCondition(queryDetails, methodArgumentUnaryExpressionLambdaExpressionMethodCallExpression, isProcessingJoin);
							}
							else
							{
								throw new IgniteException($"Unsupported operation type {methodArgumentUnaryExpressionLambdaExpression.Body}.");
							}
						}
					}
					else
					{
						throw new IgniteException($"Unsupported operation type {methodArgument}.");
					}
				}
			}
			else if (expression is UnaryExpression elementUnaryExpression)
			{
				// A bare quoted lambda at the top level is a projection. Unlike projections found
				// inside a call, its columns are CLR member names, not JsonProperty names.
				if (elementUnaryExpression.Operand is LambdaExpression elementUnaryExpressionLambdaExpression)
				{
					if (elementUnaryExpressionLambdaExpression.Body is MemberInitExpression elementUnaryExpressionLambdaExpressionInitialization)
					{
						queryDetails.Columns = elementUnaryExpressionLambdaExpressionInitialization.Bindings.Select(x => x.Member.Name).ToArray();
					}
					else
					{
						throw new IgniteException($"Unsupported operation type {elementUnaryExpressionLambdaExpression.Body.Type}.");
					}
				}
				else
				{
					throw new IgniteException($"Unsupported operation type {elementUnaryExpression.Operand}.");
				}
			}
			else
			{
				throw new IgniteException($"Unsupported operation type {expression}.");
			}

			return queryDetails;
		}

		/// <summary>
		/// ANDs a Where predicate into the query: a joined source's into JoinConditions ("inner"),
		/// the first source's into Conditions ("outer"), and one after the Join, on its result,
		/// into Conditions on the alias the result is read from.
		/// </summary>
		static void AddCondition(QueryDetails queryDetails, LinqExpression predicate, bool isProcessingJoin)
		{
			if (isProcessingJoin)
			{
				var newJoinCondition = ConvertPredicateToCouchbaseLiteExpression(predicate, "inner");
				// Successive Where calls are ANDed, so Where(a).Where(b) on the joined source
				// gives a AND b in the JOIN's ON clause.
				queryDetails.JoinConditions = queryDetails.JoinConditions != null ? queryDetails.JoinConditions.And(newJoinCondition) : newJoinCondition;
			}
			else
			{
				// A Where after the Join has the Join as its first argument, so OuterTableKey is
				// already set when it arrives here. The outer source's own Where is read before
				// the key selector and still gets "outer".
				var newCondition = ConvertPredicateToCouchbaseLiteExpression(predicate, queryDetails.OuterTableKey != null ? queryDetails.ResultAlias : "outer");
				queryDetails.Conditions = queryDetails.Conditions != null ? queryDetails.Conditions.And(newCondition) : newCondition;
			}
		}

		/// <summary>
		/// The values of a captured array or list, as an IN list.
		/// </summary>
		static IExpression[] CreateCouchbaseLiteCapturedArrayExpression(object array)
		{
			// A null captured collection yields an empty IN list.
			if (array == null)
			{
				return new IExpression[0];
			}

			// Each element is mapped by its runtime type, just as a single captured value is.
			return ((System.Collections.IEnumerable)array).Cast<object>().Select(CreateCouchbaseLiteCapturedValueExpression).ToArray();
		}

		/// <summary>
		/// A value read from a captured variable, mapped as CreateCouchbaseLiteConstantExpression maps a captured field.
		/// </summary>
		static IExpression CreateCouchbaseLiteCapturedValueExpression(object value)
		{
			// Strings, booleans and DateTime values get typed literals, and enums get their
			// EnumMember string or integer. Anything else, including null and numbers, goes
			// through Expression.Value.
			if (value is string valueString)
			{
				return Expression.String(valueString);
			}
			else if (value is bool valueBool)
			{
				return Expression.Boolean(valueBool);
			}
			else if (value is DateTime valueDateTime)
			{
				return Expression.Date(valueDateTime);
			}
			else if (value is Enum)
			{
				return CreateCouchbaseLiteConstant(value.GetType(), value);
			}

			return Expression.Value(value);
		}

		/// <summary>
		/// Computes an expression that reads no lambda parameter.
		/// </summary>
		static object Evaluate(LinqExpression expression)
		{
			// Wraps the expression in a parameterless lambda, compiles it and invokes it, with no
			// caching between calls. An expression that still reads a lambda parameter cannot
			// compile this way, so callers test IsParameterFree first. The StartsWith and EndsWith
			// paths skip that test and expect a constant or captured argument.
			return LinqExpression.Lambda(expression).Compile().DynamicInvoke();
		}

		/// <summary>
		/// True when the expression reads no lambda parameter, so its value is known before the query runs.
		/// </summary>
		static bool IsParameterFree(LinqExpression expression)
		{
			// A fresh finder is used per call, since Found is never reset. Any parameter counts,
			// including one declared by a nested lambda, so a captured list.Any(y => y > 0) is not
			// parameter-free.
			var parameterFinder = new ParameterFinder();
			parameterFinder.Visit(expression);
			return !parameterFinder.Found;
		}

		/// <summary>
		/// C# 14 binds array.Contains(x) to MemoryExtensions.Contains(ReadOnlySpan&lt;T&gt;, T); the array is the operand of
		/// the implicit span conversion.
		/// </summary>
		static LinqExpression UnwrapSpanConversion(LinqExpression expression)
		{
			// Matches two shapes: an explicit op_Implicit call whose single argument is an array,
			// and a conversion node whose method is op_Implicit over an array. Anything else comes
			// back unchanged.
			if (expression is MethodCallExpression callExpression && callExpression.Method.Name == "op_Implicit" && callExpression.Arguments.Count == 1 && callExpression.Arguments[0].Type.IsArray)
			{
				return callExpression.Arguments[0];
			}

			if (expression is UnaryExpression unaryExpression && unaryExpression.Method?.Name == "op_Implicit" && unaryExpression.Operand.Type.IsArray)
			{
				return unaryExpression.Operand;
			}

			return expression;
		}

		/// <summary>
		/// Records that some parameter was visited; the visit still walks the whole tree after the
		/// first hit.
		/// </summary>
		class ParameterFinder : ExpressionVisitor
		{
			public bool Found { get; private set; }

			protected override LinqExpression VisitParameter(ParameterExpression node)
			{
				Found = true;
				return node;
			}
		}

		/// <summary>
		/// Accumulator filled by ProcessQueryExpression and read once by
		/// ToCouchbaseLiteQueryExpression; each query build creates a fresh instance.
		/// </summary>
		public class QueryDetails
		{
			/// <summary>
			/// Holds JsonProperty names, or CLR member names for a bare top-level projection; stays
			/// null when no projection was found.
			/// </summary>
			public string[] Columns
			{
				get;
				set;
			}

			/// <summary>
			/// The outer WHERE clause; successive predicates are ANDed in.
			/// </summary>
			public IExpression Conditions
			{
				get;
				set;
			}

			/// <summary>
			/// Set to the joined document's Meta.ID by a constant-bodied inner key selector.
			/// </summary>
			public IExpression InnerTableKey
			{
				get;
				set;
			}

			/// <summary>
			/// Predicates of the joined source, ANDed into the JOIN's ON clause together with the
			/// key equality.
			/// </summary>
			public IExpression JoinConditions
			{
				get;
				set;
			}

			/// <summary>
			/// Zero means no Take; only a positive value is used as LIMIT.
			/// </summary>
			public int Limit
			{
				get;
				set;
			}

			/// <summary>
			/// The alias the projected columns (and the conditions after a Join) are read from.
			/// </summary>
			public string ResultAlias
			{
				get;
				set;
			} = "outer";

			/// <summary>
			/// Non-null means a Join was found: the builder adds the JOIN, and AddCondition
			/// switches post-join predicates to ResultAlias.
			/// </summary>
			public IExpression OuterTableKey
			{
				get;
				set;
			}

			/// <summary>
			/// The OFFSET, zero by default; a positive Skip with no Take forces a LIMIT of
			/// int.MaxValue.
			/// </summary>
			public int Skip
			{
				get;
				set;
			}
		}
	}
}
