/*
 * Exception carrying a message, raised when a request asks for an unsupported response format.
 */
using System;

namespace OTExchange.Core.Client.OData {
    public class InvalidRequestException : Exception {
        public InvalidRequestException(string message)
            : base(message) {
        }
    }
}
