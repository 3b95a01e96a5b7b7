namespace LorraTia.Common
{
    /// <summary>StringUtils' cipher calls in the extension form that their callers use.</summary>
    public static class StringExtensions
    {
        public static string AddBlankSpaces(this string word)
        {
            return StringUtils.AddBlankSpaces(word);
        }

        public static string RemoveBlankSpaces(this string word)
        {
            return StringUtils.RemoveBlankSpaces(word);
        }
    }
}
