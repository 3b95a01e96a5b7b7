/*
 * AutoMapper profile mapping AzureResourceResponse to AzureResources and back, naming the relay,
 * hybrid connection and service bus resource collections explicitly in both directions. Locator
 * finds it because it derives from Profile.
 */
using AutoMapper;
using OTExchange.Core.Client.Azure;
using OTExchange.Common.ServiceModel.Authentication;
using OTExchange.Common.ServiceModel.Azure;

namespace OTExchange.Core.Client.ObjectMappings {
    public class AzureResourceMappings : AutoMapper.Profile {
        public AzureResourceMappings()
        {
            // Members not listed here fall back to AutoMapper's default matching by name.
            CreateMap<AzureResourceResponse, AzureResources>()
                .ForMember(x => x.RelayResources, y => y.MapFrom(z => z.RelayResources))

                .ForMember(x => x.HybridConnectionResources, y => y.MapFrom(z => z.HybridConnectionResources))

                .ForMember(x => x.ServiceBusResources, y => y.MapFrom(z => z.ServiceBusResources));

            CreateMap<AzureResources, AzureResourceResponse>()            
                .ForMember(x => x.RelayResources, y => y.MapFrom(z => z.RelayResources))

                .ForMember(x => x.HybridConnectionResources, y => y.MapFrom(z => z.HybridConnectionResources))

                .ForMember(x => x.ServiceBusResources, y => y.MapFrom(z => z.ServiceBusResources));
        }

    }
}
