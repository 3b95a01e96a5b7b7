/*
 * COM-visible contract whose Apply takes an APX URL and token and reports success.
 */
namespace ZalsaLix.APX.UI
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("deaee46a-ed6b-4f26-81f9-7ad71a764708")]
    [ComVisible(true)]
    public interface IRegistration
    {
        bool Apply(string apxUrl, string token);
    }
}
