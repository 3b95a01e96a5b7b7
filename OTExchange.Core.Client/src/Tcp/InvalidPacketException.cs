/*
 * Signals that bytes read as a packet fail the signature check. It offers the standard exception
 * constructors, including the protected one used for serialization.
 */
using System;
using System.Runtime.Serialization;

namespace OTExchange.Core.Client.Tcp
{
    [Serializable]
    public class InvalidPacketException : Exception
    {
        public InvalidPacketException()
        {
        }

        public InvalidPacketException(string message) : base(message)
        {
        }

        public InvalidPacketException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Together with the Serializable attribute, this constructor lets the exception be rebuilt
        /// from serialized data.
        /// </summary>
        protected InvalidPacketException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
