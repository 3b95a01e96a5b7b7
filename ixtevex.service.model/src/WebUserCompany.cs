/*
 * Holds a company's ID and host name, a database path and a connection timeout.
 */
using System;

namespace ixtevex.service.model
{
	public class WebUserCompany
	{

		public String companyID { get; set; }
		public String companyHostName { get; set; }
		public String dbPath { get; set; }
		public Int32 connectionTimeout { get; set; }
	}
}
