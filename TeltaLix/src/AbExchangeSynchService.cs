using System;
using System.Threading;
using System.Threading.Tasks;
using Topshelf;
using Topshelf.Logging;
using Topshelf.HostConfigurators;


namespace TeltaLix
{
    public class AbExchangeSynchService : ServiceControl
    {
        Task mainTask;
        CancellationTokenSource tokenSource;
        CancellationToken token;
        bool IsConsoleApp = false;
        CustomLogger logger;
        public String BaseLogPath;
        public String LogName;

        public bool Start(HostControl hostControl)
        {
            if (hostControl is Topshelf.Hosts.ConsoleRunHost)
            {
                IsConsoleApp = true;
            }

            tokenSource = new CancellationTokenSource();
            token = tokenSource.Token;

            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var assemblyInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(assembly.Location);
            LogLine($"Starting Abacus Exchange365 Service {assemblyInfo.FileVersion}");
            mainTask = Task.Factory.StartNew(() => { MainLoop(token); }, token).ContinueWith(t1 =>
            {
                Console.WriteLine("MAIN LOOP Task ended");
            });


            return true;
        }

        public bool Stop(HostControl hostControl)
        {
            Console.WriteLine("STOPPING Abacus Exchange365 service....");

            tokenSource.Cancel();
            mainTask.Wait();

            Console.WriteLine("STOPPED Abacus Exchange365 service!");
            if(hostControl is Topshelf.Hosts.ConsoleRunHost)
            {
                Console.WriteLine("Press any key to exit");
                Console.ReadKey();
            }

            return true;
        }

        private bool MainLoop(CancellationToken token)
        {
            ExchangeSyncScheduler exSyncScheduler;
            try
            {
#if DEBUG
                BaseLogPath = Properties.Settings.Default.BaseLogPath;
                LogName = "ExchangeSynch";
#else
                BaseLogPath = Properties.Settings.Default.BaseLogPath;
                LogName = "ExchangeSynch";
#endif
                logger = new CustomLogger(LogName, BaseLogPath);
                exSyncScheduler = null;

                while(!token.IsCancellationRequested)
                {
                  // One failed pass (a missing registry key, an unreachable database) is logged and
                  // the next minute tries again; only a stop ends the loop.
                  try
                  {
                    Task.Delay(60000, token).Wait();
                    LogLine(DateTime.Now.ToString("s") + " Running...");

                    // Check the schedule every minute--not every task or cycle!

                    if (exSyncScheduler == null)
                    {
                        exSyncScheduler = new ExchangeSyncScheduler()
                        {
                            log = (String l) => LogLine(l),
                            BaseLogPath = this.BaseLogPath
                        };
                    }

                    exSyncScheduler.ReadConfig();
                    exSyncScheduler.Run(token);
                    LogLine(DateTime.Now.ToString("s") + " Run finished.");
                  }
                  catch (Exception ex) when (!token.IsCancellationRequested)
                  {
                    LogLine(DateTime.Now.ToString("s") + " Run failed: " + ex.Message);
                  }
                }
            }
            catch (TaskCanceledException)
            { }
            catch (Exception)
            { }

            return true;
        }

        void LogLine(string line)
        {
            if(IsConsoleApp)
            {
                Console.WriteLine(line);
            }
            logger?.LogInfo(line, LogName);
        }
    }

}
