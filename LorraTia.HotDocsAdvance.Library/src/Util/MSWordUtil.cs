/*
 * Tests whether another process holds a file open by trying to open it for reading with no sharing
 * allowed.
 */
using System.IO;

namespace LorraTia.HotDocsAdvance.Library.Util
{
    public class MSWordUtil
    {

        public bool IsFileOpen(string path, out string msg)
        {
            FileStream stream = null;
            msg = "";
            try
            {
                // If the open succeeds, no other handle blocked exclusive access, so the method
                // returns false, and the finally block releases the stream.
                stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.None);
                msg = "IsFileOpen not completed";
                return false;
            }
            catch (FileNotFoundException ioException)
            {
                msg = ioException.Message + (ioException.InnerException?.Message != null ? "  " + ioException.InnerException?.Message : "");
                return false;
            }
            catch (IOException ioException)
            {
                // Any other IOException, such as a sharing violation, counts as open.
                // FileNotFoundException is also an IOException, so its catch must stay above this
                // one.
                msg = ioException.Message + (ioException.InnerException?.Message != null ? "  " + ioException.InnerException?.Message : "");
                return true;
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                    stream.Dispose();
                }
            }
        }
    }
}
