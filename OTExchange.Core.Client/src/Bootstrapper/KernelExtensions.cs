using Common.Logging;
using Ninject;

namespace OTExchange.Core.Bootstrapper
{
    public static class KernelExtensions
    {
        /// <summary>
        /// Binds the logger factory every service takes: the Common.Logging adapter named in the
        /// program's configuration (none configured gives the no-op adapter).
        /// </summary>
        public static void ConfigureLogger(this IKernel kernel)
        {
            kernel.Bind<ILoggerFactoryAdapter>().ToMethod(ctx => LogManager.Adapter).InSingletonScope();
        }
    }
}
