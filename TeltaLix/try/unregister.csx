// Removes the try customer from the service's registry key.
// Run: csharp TeltaLix/try/unregister.csx
using Microsoft.Win32;
var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Abacus Data Systems\v23\ExchangePG", true);
if (key != null && System.Array.IndexOf(key.GetValueNames(), "TRY:firm1") >= 0) key.DeleteValue("TRY:firm1");
key?.Close();
print("removed TRY:firm1");
