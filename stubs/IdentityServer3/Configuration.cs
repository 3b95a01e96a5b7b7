// Stand-in for IdentityServer3.Core.Configuration: the service factory, registrations and
// options that 016's Startup fills in before calling UseIdentityServer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using IdentityServer3.Core.Models;
using IdentityServer3.Core.Services;

namespace IdentityServer3.Core.Configuration
{
    /// <summary>How to get a T: a given instance, or a new TImpl (or T) for each use.</summary>
    public class Registration<T> where T : class
    {
        private readonly T instance;

        public Registration() : this(typeof(T)) { }

        public Registration(T singleton)
        {
            instance = singleton ?? throw new ArgumentNullException(nameof(singleton));
            Type = singleton.GetType();
        }

        protected Registration(Type type) { Type = type; }

        public Type Type { get; }

        public T Resolve() => instance ?? (T)Activator.CreateInstance(Type);
    }

    public class Registration<T, TImpl> : Registration<T> where T : class where TImpl : class, T
    {
        public Registration() : base(typeof(TImpl)) { }
    }

    public class IdentityServerServiceFactory
    {
        public Registration<IUserService> UserService { get; set; }
        public Registration<ICorsPolicyService> CorsPolicyService { get; set; }
        public IEnumerable<Scope> Scopes { get; set; } = Enumerable.Empty<Scope>();
        public IEnumerable<Client> Clients { get; set; } = Enumerable.Empty<Client>();
        /// <summary>Other services the host registers; kept with the factory.</summary>
        public IList<object> Registrations { get; } = new List<object>();

        public void Register<T>(Registration<T> registration) where T : class
        {
            Registrations.Add(registration ?? throw new ArgumentNullException(nameof(registration)));
        }
    }

    public static class IdentityServerServiceFactoryExtensions
    {
        public static IdentityServerServiceFactory UseInMemoryScopes(this IdentityServerServiceFactory factory, IEnumerable<Scope> scopes)
        {
            factory.Scopes = scopes.ToList();
            return factory;
        }

        public static IdentityServerServiceFactory UseInMemoryClients(this IdentityServerServiceFactory factory, IEnumerable<Client> clients)
        {
            factory.Clients = clients.ToList();
            return factory;
        }
    }

    public class IdentityServerOptions
    {
        /// <summary>Signs issued tokens (RS256); its public key is published at the jwks address.</summary>
        public X509Certificate2 SigningCertificate { get; set; }
        /// <summary>When set, requests that did not come over https are refused.</summary>
        public bool RequireSsl { get; set; } = true;
        public IdentityServerServiceFactory Factory { get; set; }
    }
}
