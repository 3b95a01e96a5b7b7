/*
 * Carries an uploaded file's raw bytes and name together with a token.
 */
namespace LantaDor.Models
{
    public class UploadDataParameters
    {
        public byte[] UploadFileData { get; set; }
        public string FileName { get; set; }
        public string PayNowToken { get; set; }
    }
}
