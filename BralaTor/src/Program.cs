/*
 * Hosts WinService as the Windows service BralaTor through Topshelf, running under the LocalSystem
 * account.
 */
using Topshelf;

namespace BralaTor
{
    class Program
    {
        static void Main(string[] args)
        {
            HostFactory.Run(x =>
            {
                x.Service<WinService>();
                x.RunAsLocalSystem();
                x.SetServiceName("BralaTor");
                x.SetDisplayName("BralaTor");
                x.SetDescription("Document storage service");
            });
        }
    }
}
