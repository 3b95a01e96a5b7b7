/*
 * Plain settable implementation of IOTXContent that holds the content, its name and its file name.
 */
using System.Net.Http;

namespace OTExchange.Core.Client.Http
{
    public class IXTEVEXContent : IOTXContent
    {
        public HttpContent Content { get; set; }
        public string Name { get; set; }
        public string FileName { get; set; }
    }
}
