/*
 * Entry point: hands one IXTEVEXClientService instance to the service control manager.
 */
using System.ServiceProcess;

namespace ixtevex.client
{
    class Program : ServiceBase
    {
        static void Main(string[] args)
        {
            ServiceBase.Run(new IXTEVEXClientService());
        }
    }
}
