/*
 * Defines three serializable exception types of identical shape, each adding two string reference
 * properties that are carried through serialization, plus a helper that throws the first of them.
 * For each type, the protected constructor reads the two properties back under the same keys that
 * GetObjectData writes, so renaming a key in only one place breaks round-tripping.
 * Exceptions.ThrowAdvanceException is where HotDocsAPIException is raised in this file.
 */
using System;
using System.Runtime.Serialization;
using System.Text;

namespace LorraTia.HotDocsAdvance.Library
{
    [Serializable]
    public class HotDocsAPIException : Exception
    {
        public string ResourceReferenceProperty { get; set; }

        public string ErrorNumberReferenceProperty { get; set; }

        public HotDocsAPIException() { }
        public HotDocsAPIException(string message) : base(message) { }
        public HotDocsAPIException (string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Deserialization constructor; info.GetString throws a SerializationException if either
        /// key is absent, so it needs data written by this type's GetObjectData.
        /// </summary>
        protected HotDocsAPIException(
          SerializationInfo info,
          StreamingContext context) : base(info, context)
        {
            ResourceReferenceProperty = info.GetString("ResourceReferenceProperty");
            ErrorNumberReferenceProperty = info.GetString("ErrorNumberReferenceProperty");
        }

        /// <summary>
        /// Adds the two properties first, then calls the base, which stores the message, inner
        /// exception and stack data; a null info is rejected before anything is written.
        /// </summary>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new ArgumentNullException("info");

            info.AddValue("ResourceReferenceProperty", ResourceReferenceProperty);
            info.AddValue("ErrorNumberReferenceProperty", ErrorNumberReferenceProperty);

            base.GetObjectData(info, context);
        }
    }

    /// <summary>
    /// Uses the same key pair as HotDocsAPIException; the three classes share no base type beyond
    /// Exception, so a catch block must name each type it wants to handle.
    /// </summary>
    [Serializable]
    public class HotDocsMissingResponseDataException : Exception
    {
        public string ResourceReferenceProperty { get; set; }

        public string ErrorNumberReferenceProperty { get; set; }

        public HotDocsMissingResponseDataException() { }
        public HotDocsMissingResponseDataException(string message) : base(message) { }
        public HotDocsMissingResponseDataException(string message, Exception inner) : base(message, inner) { }
        protected HotDocsMissingResponseDataException(
          SerializationInfo info,
          StreamingContext context) : base(info, context)
        {
            ResourceReferenceProperty = info.GetString("ResourceReferenceProperty");
            ErrorNumberReferenceProperty = info.GetString("ErrorNumberReferenceProperty");
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new ArgumentNullException("info");

            info.AddValue("ResourceReferenceProperty", ResourceReferenceProperty);
            info.AddValue("ErrorNumberReferenceProperty", ErrorNumberReferenceProperty);

            base.GetObjectData(info, context);
        }
    }

    /// <summary>
    /// Also derives directly from Exception, so a catch for HotDocsAPIException does not catch this
    /// type.
    /// </summary>
    [Serializable]
    public class HotDocsServiceException : Exception
        {
        public string ResourceReferenceProperty { get; set; }

        public string ErrorNumberReferenceProperty { get; set; }

            public HotDocsServiceException() { }
            public HotDocsServiceException(string message) : base(message) { }
            public HotDocsServiceException(string message, Exception inner) : base(message, inner) { }
            protected HotDocsServiceException(
              SerializationInfo info,
              StreamingContext context) : base(info, context)
            {
            ResourceReferenceProperty = info.GetString("ResourceReferenceProperty");
            ErrorNumberReferenceProperty = info.GetString("ErrorNumberReferenceProperty");
        }

            [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
            public override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                if (info == null)
                    throw new ArgumentNullException("info");

            info.AddValue("ResourceReferenceProperty", ResourceReferenceProperty);
            info.AddValue("ErrorNumberReferenceProperty", ErrorNumberReferenceProperty);

            base.GetObjectData(info, context);
            }
        }

    internal static class Exceptions
    {
        /// <summary>
        /// Always throws. The result string becomes the exception's Message, extraData goes into
        /// ResourceReferenceProperty, ErrorNumberReferenceProperty is left null, and a
        /// fixed-message Exception is attached as the inner exception. When extraData is omitted
        /// the property is an empty string rather than null.
        /// </summary>
        internal static void ThrowAdvanceException(string result, string extraData = "")
        {
            var e = new Exception("There was a problem communicating with the HotDocs Advance API");

            // For example, ThrowAdvanceException("404", "workItem") throws with Message "404" and
            // ResourceReferenceProperty "workItem".
            throw new HotDocsAPIException(result, e) { ResourceReferenceProperty = extraData };
        }
    }
}
