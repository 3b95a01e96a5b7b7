/*
 * Binds the JSON keys "entity", "entityId" and "name" onto the three matter and client properties.
 */
using Newtonsoft.Json;

namespace LantaDor.Common
{
	public class Matter
	{
		[JsonProperty("entity")]
		public string MatterName { get; set; }
		[JsonProperty("entityId")]
		public string MatterNumber { get; set; }
		[JsonProperty("name")]
		public string ClientNumber { get; set; }
	}
}
