/*
 * Logging contract: info messages, and errors with an exception or text details.
 */
using System;

namespace APX_Service.Utils
{
	public interface ILog
	{
		void Info(string message);
		void Error(string message, Exception exception = null);
		void Error(string message, string details);
	}
}
