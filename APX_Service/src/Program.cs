/*
 * Hosts the APX service as a Windows service through Topshelf and builds the Unity container that
 * creates it. Main runs Configure once and hands the container to Topshelf. Topshelf then
 * constructs APXService from that container and calls its Start and Stop. Provider-specific
 * implementations are registered under names made of "Authentication", "Authenticate", "PayNow" or
 * "RecurringPayments" plus an ApxVersion name. Code that learns the active version at run time can
 * therefore pick the matching set. SystemInfo and ApxAuthentication are singletons, so every
 * service the container builds sees the same instances.
 */
using AutoMapper;
using LantaDor.Models.RecurringPayments;
using APX_Service.Core.Constants;
using APX_Service.Core.Models;
using APX_Service.DAL.Interfaces;
using APX_Service.Interfaces;
using APX_Service.Objects.Singletons;
using APX_Service.PostgresProvider;
using APX_Service.Repository;
using APX_Service.Repository.Interfaces;
using APX_Service.Services;
using APX_Service.Utils;
using Topshelf;
using Topshelf.Unity;
using Unity;

namespace APX_Service
{
    class Program
    {
        static void Main(string[] args)
        {
            HostFactory.Run(hostConfig =>
            {
                var container = Configure();
                hostConfig.UseUnityContainer(container);
                hostConfig.UseAssemblyInfoForServiceInfo();
                hostConfig.StartAutomatically();
                hostConfig.RunAsLocalSystem();
                // Each RestartService call adds one recovery action. The first, second and any
                // later failure therefore all restart the service after a one-minute delay.
                hostConfig.EnableServiceRecovery(rc =>
                {
                    rc.RestartService(1);
                    rc.RestartService(1);
                    rc.RestartService(1);
                });
                hostConfig.Service<APXService>(serviceConfig =>
                {
                    // The container builds APXService, so its constructor arguments are injected
                    // here. These include the IUnityContainer that it later resolves the payment
                    // services from.
                    serviceConfig.ConstructUsingUnityContainer();
                    serviceConfig.WhenStarted(s => s.Start());
                    serviceConfig.WhenStopped(s => s.Stop());                    
                });
            });
        }

        internal static UnityContainer Configure()
        {
            var container = new UnityContainer();

            // core
            container.RegisterType<APXService>();
            // These are transient registrations, so each Resolve gives a new instance; APXService
            // keeps the one it resolves and initializes.
            container.RegisterType<PayNowService>();
            container.RegisterType<RecurringPaymentsService>();
            container.RegisterType<ILog, Log>();
            // This is a singleton, so the flags and ApxVersion that APXService writes are the same
            // ones the payment services read when they are resolved later.
            container.RegisterSingleton<SystemInfo>();
            // Filled by APXService with the operating merchant id that 1.0 recurring payments are booked by.
            container.RegisterSingleton<ApxAuthentication>();

            // dal
            container.RegisterSingleton<IConnectionInfo, PgConnectionInfo>();
            container.RegisterSingleton<PgConnectionInfo>();

            // objects
            container.RegisterSingleton<IAuthentication, Objects.APX.Authentication>("Authentication" + ApxVersion.APX.ToString());
            container.RegisterSingleton<IAuthentication, Objects.APXN.Authentication>("Authentication" + ApxVersion.APXN.ToString());

            container.RegisterType<LantaDor.IAuthentication, LantaDor.Authentication>();
            container.RegisterType<LantaDor.IPayNowNew, LantaDor.PayNowNew>();
            container.RegisterType<LantaDor.IRecurringPayments, LantaDor.RecurringPayments>();

            // These are transient and named per version. APXService and PayNowService resolve them
            // with the prefix plus the version held in SystemInfo, so a version with no matching
            // name here fails when it is resolved.
            container.RegisterType<IAuthenticate, Objects.APX.Authenticate>("Authenticate" + ApxVersion.APX.ToString());
            container.RegisterType<IProcessPayNow, Objects.APX.ProcessPayNow>("PayNow" + ApxVersion.APX.ToString());
            container.RegisterType<IProcessRecurringPayments, Objects.APX.RecurringPaymentsProcessor>("RecurringPayments" + ApxVersion.APX.ToString());

            container.RegisterType<LantaDor.APXN.IAuthenticate, LantaDor.APXN.Authentication>();
            container.RegisterType<LantaDor.APXN.IPayNow, LantaDor.APXN.PayNow>();
            container.RegisterType<LantaDor.APXN.IRecurringPayments, LantaDor.APXN.RecurringPayments>();

            container.RegisterType<IAuthenticate, Objects.APXN.Authenticate>("Authenticate" + ApxVersion.APXN.ToString());
            container.RegisterType<IProcessPayNow, Objects.APXN.ProcessPayNow>("PayNow" + ApxVersion.APXN.ToString());
            container.RegisterType<IProcessRecurringPayments, Objects.APXN.RecurringPaymentsProcessor>("RecurringPayments" + ApxVersion.APXN.ToString());

            // repository
            container.RegisterType<ILawsysiniRepository, LawsysiniRepository>();
            container.RegisterType<ISystemSetupRepository, SystemSetupRepository>();
            container.RegisterType<IPayNowRepository, PayNowRepository>();
            container.RegisterType<IRecurringPaymentRepository, RecurringPaymentRepository>();
            container.RegisterType<IPaymentScheduleRepository, PaymentScheduleRepository>();
            container.RegisterType<ISystemSetupRepository, SystemSetupRepository>();

            // dal dependencies
            container.RegisterType<IDataProvider, PgDatabase>();
            container.RegisterType<ISql, PgSql>();
            
            // The maps are built once. ReverseMap adds the opposite direction, so each pair
            // converts both ways.
            var mapperConfiguration = new MapperConfiguration(cfg => {
                cfg.CreateMap<RecurringPaymentSchedule, GetPaymentScheduleDto>().ReverseMap();
                cfg.CreateMap<RecurringPaymentDto, RecurringPayment>().ReverseMap();
            });
            IMapper mapper = mapperConfiguration.CreateMapper();
            // It is registered as an instance, so every resolve of IMapper returns this same
            // object.
            container.RegisterInstance(mapper);           

            return container;
        }
    }

    public static class Globals
    {
        public static bool AdditionalLogging = true;
    }
}
