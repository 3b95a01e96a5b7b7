/*
 * Carries matter and contact ids, a file name, a list of chunk ids and a 64-bit file size.
 */
using System;
using System.Collections.Generic;

namespace ixtevex.service.model
{
	public class DocumentUpdateEnd
	{
		public String matterId { get; set; }
		public String contactId { get; set; }
		public String fileName { get; set; }
		public List<String> chunkIdList  { get; set; }
		public Int64 fileSize { get; set; }
	}
}
