/*
 * Exception raised when fetching Azure resources fails; the three constructors follow the standard
 * pattern, and the last keeps the underlying failure as InnerException.
 */
using System;

namespace OTExchange.Core.Client.Authentication.Exceptions
{
    public class AuthenticationFailedException : Exception
    {
        public AuthenticationFailedException()
        {
        }

        public AuthenticationFailedException(string message) : base(message)
        {
        }

        public AuthenticationFailedException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
