using System.Collections.Generic;
using System.Dynamic;
using Newtonsoft.Json;

namespace LorraTia.DataAccessLayer.Common
{
    /// <summary>
    /// Copy helpers of ObjectUtils that the domain services (018) use.
    /// </summary>
    public static partial class ObjectUtils
    {
        /// <summary>A copy that shares nothing with the original (a JSON round trip).</summary>
        public static T DeepCopy<T>(T source)
        {
            if (source == null) return default(T);
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source));
        }

        /// <summary>The object's public readable properties as an ExpandoObject (IDictionary&lt;string, object&gt;).</summary>
        public static dynamic ToDynamic(this object value)
        {
            IDictionary<string, object> expando = new ExpandoObject();
            if (value == null) return expando;
            foreach (var property in value.GetType().GetProperties())
                if (property.CanRead && property.GetIndexParameters().Length == 0)
                    expando[property.Name] = property.GetValue(value, null);
            return expando;
        }
    }
}
