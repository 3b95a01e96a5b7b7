/*
 * AddEnc turns plain text into ciphertext with a key, and RemoveEnc reverses it.
 */
using System.Security.Cryptography;

namespace LorraTia.HotDocsAdvance.Library.Util
{
    public interface IEnc
    {
        string RemoveEnc(string ciphertext, string key);
        string AddEnc(string plainText, string key);
    }
}
