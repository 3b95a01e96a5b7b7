/*
 * Public fields giving a document's name, guid and two paths.
 */
namespace ixtevex.service.model
{
	public class DocResponse
	{
		public string fileName;
		public string guid;
		public string filePath;
		public string filePath_full;
	}
}
