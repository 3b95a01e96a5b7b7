/*
 * Defines the library's exception types and one helper that throws them. Request methods call
 * ThrowAdvanceException after a non-success HTTP response, passing a status summary as the message
 * and the response body as extra data. The helper always throws an APIException, so it never
 * returns to its caller. APIException and MissingResponseDataException have the same shape: two
 * string properties that travel through binary serialization alongside the base exception state.
 * GetObjectData writes them, and the protected constructor reads them back.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Text;

namespace LorraTia.ExternalAPIRepo
{
    internal static class Exceptions
    {
        /// <summary>
        /// Raise an API Exception using the result as message and extra data in the Resource Reference property.
        /// </summary>
        /// <param name="result">Message of the raised exception.</param>
        /// <param name="extraData"></param>
        internal static void ThrowAdvanceException(string result, string extraData = "")
        {

            // The inner exception always carries the same generic text, while the outer message
            // holds the specific status summary.
            var ex = new Exception("There was a problem communicating with the API");
            // The extra data, normally the response body, goes into ResourceReferenceProperty.
            // ErrorNumberReferenceProperty is never set on this path.
            throw new APIException(result, ex) { ResourceReferenceProperty = extraData };

        }
    }

    [Serializable]
    public class APIException : Exception
    {
        public string ResourceReferenceProperty { get; set; }
        public string ErrorNumberReferenceProperty { get; set; }

        public APIException()
        {
        }

        public APIException(string message) : base(message)
        {
        }

        public APIException(string message, Exception inner) : base(message, inner)
        {
        }

        protected APIException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // These keys must match the names used in GetObjectData. GetString throws a
            // SerializationException when a name is absent from the stored data.
            ResourceReferenceProperty = info.GetString("ResourceReferenceProperty");
            ErrorNumberReferenceProperty = info.GetString("ErrorNumberReferenceProperty");
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new System.ArgumentNullException("info");
            }
            
            // Both custom values are added before the base state. Together with the protected
            // constructor, these calls keep the two properties through a serialize and deserialize
            // round trip.
            info.AddValue("ResourceReferenceProperty", ResourceReferenceProperty);
            info.AddValue("ErrorNumberReferenceProperty", ErrorNumberReferenceProperty);
            base.GetObjectData(info, context);
        }
    }

    [Serializable]
    public class MissingResponseDataException : Exception
    {
        public string ResourceReferenceProperty { get; set; }
        public string ErrorNumberReferenceProperty { get; set; }

        public MissingResponseDataException()
        {
        }

        public MissingResponseDataException(string message) : base(message)
        {
        }

        public MissingResponseDataException(string message, Exception inner) : base(message, inner)
        {
        }

        protected MissingResponseDataException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            ResourceReferenceProperty = info.GetString("ResourceReferenceProperty");
            ErrorNumberReferenceProperty = info.GetString("ErrorNumberReferenceProperty");
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new System.ArgumentNullException("info");
            }

            info.AddValue("ResourceReferenceProperty", ResourceReferenceProperty);
            info.AddValue("ErrorNumberReferenceProperty", ErrorNumberReferenceProperty);
            base.GetObjectData(info, context);
        }
    }
}
