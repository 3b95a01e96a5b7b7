/*
 * Contract for a REST client over a shared HttpClient, with methods per HTTP verb that take a
 * request typed by verb, such as IGet, IPost, IPut, IPatch or IDelete. Overloads on a typed
 * request interface return the response as TResponse, and those on the untyped interface return a
 * string. The list form of GetAsync also takes an ODataQuery filter. The write methods accept
 * optional IOTXContent parts, while CreateHttpRequest and SendAsync expose the separate steps of
 * building and sending a message.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using OTExchange.Common.ServiceModel.Http.Requests;

namespace OTExchange.Core.Client.Http
{
    public interface IHttpService : IDisposable
    {
        HttpClient HttpClient { get; }

        Task<HttpRequestMessage> CreateHttpRequest<TResponse>(HttpMethod method, IRestRequest request);
        Task<TResponse> DeleteAsync<TResponse>(IDelete<TResponse> request);
        Task<string> DeleteAsync<TResponse>(IDelete request);
        Task<TResponse> GetAsync<TResponse>(IGet<TResponse> request);
        Task<List<TResponse>> GetAsync<TResponse>(IGet<List<TResponse>> request, ODataQuery<TResponse> query);
        Task<string> GetAsync<TResponse>(IGet request);
        Task<TResponse> PatchAsync<TResponse>(IPatch<TResponse> request, params IOTXContent[] contents);
        Task<string> PatchAsync<TResponse>(IPatch request, params IOTXContent[] contents);
        Task<TResponse> PostAsync<TResponse>(IPost<TResponse> request, params IOTXContent[] contents);
        Task<string> PostAsync<TResponse>(IPost request, params IOTXContent[] contents);
        Task<TResponse> PutAsync<TResponse>(IPut<TResponse> request, params IOTXContent[] contents);
        Task<string> PutAsync<TResponse>(IPut request, params IOTXContent[] contents);
        Task<string> SendAsync<TResponse>(HttpRequestMessage httpRequest, IRestRequest request, params IOTXContent[] contents);
        Task<string> SendAsync<TResponse>(HttpRequestMessage httpRequest, IRestRequest request, bool includeRequestJson = true, params IOTXContent[] contents);
    }

    /// <summary>
    /// One piece of request content: an HttpContent together with a name and a file name.
    /// </summary>
    public interface IOTXContent
    {
        HttpContent Content { get; set; }
        string Name { get; set; }
        string FileName { get; set; }
    }
}
