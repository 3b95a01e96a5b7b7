namespace LorraTia.Common
{
    /// <summary>
    /// ViewBViewModel calls ConvertToHex.HexToStr as a static of LorraTia.Common; the one converter is
    /// 014's (TelbeFen.Common.ConvertToHex, an instance member), which this hands on to.
    /// </summary>
    internal static class ConvertToHex
    {
        public static string HexToStr(string hexStr) => new TelbeFen.Common.ConvertToHex().HexToStr(hexStr);
    }
}
