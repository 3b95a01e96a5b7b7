/*
 * Declares the COM interfaces, each with a fixed GUID that COM callers bind to, so changing a GUID
 * or a member's signature breaks callers built against it.
 */
using System.Runtime.InteropServices;

namespace TelbeFen.Common
{
    // The COM interfaces that the COM-visible classes implement, declared from their public members.

    [ComVisible(true)]
    [Guid("3b0f7a52-6a1e-4a44-9d1c-2f6e8c1d7a01")]
    public interface IStatistics
    {
        void RDPSession(string companyID, string userID, int numberOfUsers, bool isRDPSession);
        void PushUsageStats(string companyID, string items);
    }

    [ComVisible(true)]
    [Guid("3b0f7a52-6a1e-4a44-9d1c-2f6e8c1d7a02")]
    public interface ILDAP
    {
        string GetRoot();
    }

    [ComVisible(true)]
    [Guid("3b0f7a52-6a1e-4a44-9d1c-2f6e8c1d7a03")]
    public interface IStmpHelper
    {
        /// <summary>
        /// Initialize is called before the send methods, as the example caller chains them; each
        /// method returns success, and responseOut lets it hand back a text.
        /// </summary>
        bool Initialize(string host, int port, string user, string pw, bool authenticate, ref string responseOut);
        bool SendEmail(string toEmail, string fromName, string fromEmail, string subject, string body, bool isBodyHtml, ref string responseOut);
        bool SendEmailWithAttachment(string toEmail, string fromName, string fromEmail, string subject, string body, bool isBodyHtml, string file, ref string responseOut);
        bool SendEmailWithAttachments(string toEmail, string fromName, string fromEmail, string subject, string body, bool isBodyHtml, string[] files, ref string responseOut);
    }

    [ComVisible(true)]
    [Guid("3b0f7a52-6a1e-4a44-9d1c-2f6e8c1d7a04")]
    public interface IConvertToHex
    {
        string StrToHex(string str);
        string HexToStr(string hexStr);
    }

    [ComVisible(true)]
    [Guid("3b0f7a52-6a1e-4a44-9d1c-2f6e8c1d7a05")]
    public interface IALCrypt
    {
        /// <summary>
        /// Verify checks input against a hash that GetHash produced; workFactor is the BCrypt cost,
        /// 10 in the example caller.
        /// </summary>
        string GetHash(string input, int workFactor);
        bool Verify(string input, string hash);
        string Encrypt(string text);
        string Decrypt(string text);
        /// <summary>
        /// DecryptString gives back the text that EncryptString encrypted when both use the same
        /// key, as the example caller's round trip shows.
        /// </summary>
        string EncryptString(string text, string key);
        string DecryptString(string text, string key);
    }

    [ComVisible(true)]
    [Guid("3b0f7a52-6a1e-4a44-9d1c-2f6e8c1d7a06")]
    public interface IDocumentTagging
    {
        string SendTaggingRequest(string url, string token, string filePath);
    }
}
