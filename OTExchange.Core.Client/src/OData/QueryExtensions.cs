/*
 * Applies the current Nancy request's query string to an IQueryable, letting LinqToQuerystring
 * turn OData-style options such as filtering and ordering into LINQ operators.
 */
using System.Dynamic;
using System.Linq;

namespace OTExchange.Core.Client.OData {
    using System.Net.Http.Headers;

    using LinqToQuerystring;

    using Nancy;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Newtonsoft.Json.Serialization;

    public static class QueryExtensions {
        public static IQueryable<TEntity> ApplyQuery<TEntity>(this IQueryable<TEntity> queryable, NancyContext context) {
            return queryable.LinqToQuerystring(context.Request.Url.Query);
        }
    }
}
