/*
 * Request body for the authentication route named in its attribute, answered with an
 * AzureResourceResponse; the constructor presets the key and version.
 */
using System;
using OTExchange.Common.ServiceModel.Authentication;
using OTExchange.Common.ServiceModel.Http.Requests;

namespace ixtevex.service.model
{

	[RequestRoute("https://auth-service.example/api/app/authenticate")]
	public class ClientLicence: IAuthRequest,IPost<AzureResourceResponse>
	{
		public String applicationKey { get; set; }
		public Int32 modelVersion { get; set; }
		/// <summary>
		/// Left null by the constructor until set.
		/// </summary>
		public License license { get; set; }

		public ClientLicence()
		{
			applicationKey = "SampleApplication";
			modelVersion = 1;
		}
			
	}

}
