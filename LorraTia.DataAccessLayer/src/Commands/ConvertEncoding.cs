using System.Text;

namespace LorraTia.DataAccessLayer.Commands
{
    /// <summary>
    /// Re-encodes text for the Windows-1252 company database: characters that code page 1252
    /// cannot hold become '?'.
    /// </summary>
    public static class ConvertEncoding
    {
        public static string Utf8toWin1252(string text)
        {
            if (text == null) return null;
            Encoding win1252 = Encoding.GetEncoding(1252);
            byte[] bytes = Encoding.Convert(Encoding.UTF8, win1252, Encoding.UTF8.GetBytes(text));
            return win1252.GetString(bytes);
        }
    }
}
