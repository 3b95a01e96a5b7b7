/*
 * Holds a file name, the file as a string, and a length that may be null.
 */
using System;

namespace ixtevex.service.model
{
	public class FileDownload
	{

		public String fileName { get; set; }

		public String file { get; set; }

		public Int64? fileLength { get; set; }

	}
}
