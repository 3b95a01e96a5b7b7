// Own code written from its callers (004 HttpService, 006 ClientLicence): the request marker interfaces.
namespace OTExchange.Common.ServiceModel.Http.Requests
{
    /// <summary>Marker for every request the REST client sends.</summary>
    public interface IRestRequest { }

    public interface IGet : IRestRequest { }
    public interface IPost : IRestRequest { }
    public interface IPut : IRestRequest { }
    public interface IPatch : IRestRequest { }
    public interface IDelete : IRestRequest { }

    /// <summary>The type parameter names the reply the request expects.</summary>
    public interface IGet<TResponse> : IGet { }
    public interface IPost<TResponse> : IPost { }
    public interface IPut<TResponse> : IPut { }
    public interface IPatch<TResponse> : IPatch { }
    public interface IDelete<TResponse> : IDelete { }
}
