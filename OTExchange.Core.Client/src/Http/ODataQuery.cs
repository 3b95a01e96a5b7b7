/*
 * Turns LINQ predicate expressions into OData $filter text. Each Where call walks its predicate
 * with ODataFilterExpressionVisitor, which appends to a shared StringBuilder as it goes. Binary
 * nodes become parenthesised infix operators, members of the lambda parameter become bare property
 * names, other values are evaluated and written as literals, and a few string methods become OData
 * functions. ToString joins the fragments with and under a single $filter key, and anything
 * outside this subset throws NotSupportedException during Where.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

namespace OTExchange.Core.Client.Http
{
    internal class ODataFilterExpressionVisitor<T> : ExpressionVisitor
    {
        private readonly StringBuilder builder;

        public ODataFilterExpressionVisitor(StringBuilder builder)
        {
            this.builder = builder;
        }
        /// <summary>
        /// Writes (left op right) with the operator in OData's two-letter form. E.g. x =&gt; x.Age
        /// &gt; 30 &amp;&amp; x.Name.StartsWith("A") becomes ((Age gt 30) and startswith(Name,
        /// 'A')), while arithmetic operators throw.
        /// </summary>
        protected override Expression VisitBinary(BinaryExpression node)
        {
            builder.Append("(");

            Visit(node.Left);

            switch (node.NodeType)
            {
                case ExpressionType.And:
                case ExpressionType.AndAlso:
                    builder.Append(" and ");
                    break;
                case ExpressionType.Or:
                case ExpressionType.OrElse:
                    builder.Append(" or ");
                    break;
                case ExpressionType.LessThan:
                    builder.Append(" lt ");
                    break;
                case ExpressionType.GreaterThan:
                    builder.Append(" gt ");
                    break;
                case ExpressionType.LessThanOrEqual:
                    builder.Append(" le ");
                    break;
                case ExpressionType.GreaterThanOrEqual:
                    builder.Append(" ge ");
                    break;
                case ExpressionType.Equal:
                    builder.Append(" eq ");
                    break;
                case ExpressionType.NotEqual:
                    builder.Append(" ne ");
                    break;
                default:
                    throw new NotSupportedException($"The binary operator '{node.NodeType}' is not supported");
            }

            Visit(node.Right);
            builder.Append(")");

            return node;
        }

        /// <summary>
        /// Formats literals: null as null, booleans in lowercase, and strings quoted, so O'Brien
        /// gives 'O''Brien'. Numbers use invariant culture, so 3.5 stays 3.5 whatever the thread
        /// culture. Values whose type code is Object, such as a Guid, throw.
        /// </summary>
        protected override Expression VisitConstant(ConstantExpression node)
        {
            if (node.Value == null)
            {
                builder.Append("null");
            }
            else
            {
                switch (Type.GetTypeCode(node.Value.GetType()))
                {
                    case TypeCode.Boolean:
                        builder.Append(((bool) node.Value) ? "true" : "false");
                        break;
                    case TypeCode.String:
                        // The string is quoted and embedded quotes are doubled.
                        builder.Append("'" + node.Value.ToString().Replace("'", "''") + "'");
                        break;
                    case TypeCode.Object:
                        throw new NotSupportedException($"The constant for '{node.Value}' is not supported");
                    default:
                        // Other primitives are written with invariant culture formatting.
                        builder.Append(Convert.ToString(node.Value, CultureInfo.InvariantCulture));
                        break;
                }
            }

            return node;
        }

        protected override Expression VisitMember(MemberExpression node)
        {
            // Only members accessed on the lambda parameter become property names. Anything else is
            // evaluated now and written as a constant.
            if (!(node.Expression is ParameterExpression))
            {
                // Closure value.
                var member = Expression.Lambda<Func<object>>(Expression.Convert(node, typeof (object))).Compile();
                // The value is read once, when Where runs, so changing a captured variable later
                // does not alter the stored filter; e.g. with name = "Al", x => x.Name == name
                // yields (Name eq 'Al').
                VisitConstant(Expression.Constant(member()));
            }
            else
            {
                builder.Append(node.Member.Name);
            }

            return node;
        }

        protected override Expression VisitMethodCall(MethodCallExpression node)
        {
            // Only methods declared on string are translated; e.g. a list's Contains throws even
            // inside a filter.
            if (node.Method.DeclaringType == typeof (string))
            {
                switch (node.Method.Name)
                {
                    case "EndsWith":
                    case "StartsWith":
                        // Lowercased method name with the target first, giving output such as
                        // endswith(Name, 'x').
                        builder.Append(node.Method.Name.ToLower() + "(");
                        Visit(node.Object);
                        builder.Append(", ");
                        Visit(node.Arguments[0]);
                        builder.Append(")");
                        break;
                    case "Contains":
                        // The argument and the target are visited like any other operand.
                        builder.Append("substringof(");
                        // substringof takes the searched-for text first, so x.Name.Contains("ab")
                        // gives substringof('ab', Name).
                        Visit(node.Arguments[0]);
                        builder.Append(", ");
                        Visit(node.Object);
                        builder.Append(")");
                        break;
                    default:
                        throw new NotSupportedException("The method '" + node.Method.Name + "' is not supported");
                }
            }
            else
            {
                throw new NotSupportedException("The method '" + node.Method.Name + "' is not supported");
            }

            return node;
        }
    }

    public class ODataQuery<T>
    {
        private readonly List<string> where;

        public ODataQuery()
        {
            where = new List<string>();

        }

        /// <summary>
        /// Returns an empty string when no filter was added; otherwise e.g. two Where calls give
        /// $filter=(A eq 1) and (B eq 2).
        /// </summary>
        public override string ToString()
        {
            string query = string.Empty;
            if (where.Count > 0)
            {
                if (query != string.Empty)
                {
                    query += "&";
                }
                query += "$filter=" + string.Join(" and ", where);
            }
            return query;
        }

        /// <summary>
        /// Mutates this query and returns it so calls can be chained; each predicate becomes one
        /// and-joined fragment.
        /// </summary>
        public ODataQuery<T> Where(Expression<Func<T, bool>> filter)
        {
            var builder = new StringBuilder();
            new ODataFilterExpressionVisitor<T>(builder).Visit(filter);
            where.Add(builder.ToString());
            return this;
        }
    }

}
