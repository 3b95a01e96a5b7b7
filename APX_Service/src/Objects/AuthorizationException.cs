/*
 * Exception type that RecurringPaymentsService catches on its own, so that it can refresh the
 * token.
 */
using System;

namespace APX_Service.Objects
{
	public class AuthorizationException : Exception
	{
		public AuthorizationException() { }

		public AuthorizationException(string message) : base(message) { }

		public AuthorizationException(string message, Exception e) : base(message, e) { }
	}
}
