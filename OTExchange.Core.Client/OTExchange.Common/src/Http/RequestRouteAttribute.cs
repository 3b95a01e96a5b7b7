// Own code written from its callers (004 HttpService, HttpRelayClient; 006 ClientLicence).
using System;
using System.Configuration;

namespace OTExchange.Common.ServiceModel.Http.Requests
{
    /// <summary>
    /// The address a request is sent to; "{prop}" placeholders (lower case) are filled from the
    /// request's properties. An absolute address whose scheme and host are named in the program's
    /// appSettings as "route:scheme://host" is sent to the base address set there instead.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = true)]
    public class RequestRouteAttribute : Attribute
    {
        private readonly string uri;

        public RequestRouteAttribute(string uri)
        {
            this.uri = uri;
        }

        public string Uri
        {
            get
            {
                if (System.Uri.TryCreate(uri, UriKind.Absolute, out var absolute))
                {
                    string origin = absolute.GetLeftPart(UriPartial.Authority);
                    string rebased = ConfigurationManager.AppSettings["route:" + origin];
                    if (!string.IsNullOrEmpty(rebased))
                        return rebased.TrimEnd('/') + uri.Substring(origin.Length);
                }
                return uri;
            }
        }

        /// <summary>Joins a relay resource name and a relative route: ("ns-res", "/api/x") gives "ns-res/api/x".</summary>
        public static string Combine(string resourceName, string path)
        {
            return (resourceName ?? string.Empty).TrimEnd('/') + "/" + (path ?? string.Empty).TrimStart('/');
        }
    }
}
