// Stand-in for the COM object "AbacusRedemption.AbSafeMailItem" (a safe-mail wrapper around a mail
// client item, a native COM server not to be had here). Only the members the add-in (023,
// GetSmtpAddress) calls late-bound: item, the wrapped mail item, and SenderEmailAddress, the
// wrapped item's sender address, read from the item itself.
using System.Reflection;
using System.Runtime.InteropServices;

namespace AbacusRedemption
{
    [ProgId("AbacusRedemption.AbSafeMailItem")]
    public class AbSafeMailItem
    {
        public object item { get; set; }

        public string SenderEmailAddress
        {
            get { return (string)item.GetType().InvokeMember("SenderEmailAddress", BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, item, null); }
        }
    }
}
