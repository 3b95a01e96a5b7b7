// Writes the try customer under the service's registry key (Mono keeps HKLM in /etc/mono/registry).
// Run: csharp TeltaLix/try/register.csx
using Microsoft.Win32;
var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\WOW6432Node\Abacus Data Systems\v23\ExchangePG");
key.SetValue("TRY:firm1", "{\"Host\":\"127.0.0.1\",\"Port\":\"5432\",\"Database\":\"lt_teltalix_try\",\"Username\":\"postgres\",\"Password\":\"\",\"Prefix\":\"AAAA\",\"Schema\":\"firm1\",\"Interval\":\"1\",\"Guid\":\"7f3c2a9e0b2d4c1e9a55c0ffee000001\",\"PMDataDir\":\"\"}");
key.Close();
print("registered TRY:firm1");
