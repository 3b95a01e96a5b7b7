/*
 * Lazily builds one process-wide Ninject kernel on first lookup and resolves types from it through
 * two static methods. Building it wires logging, then an AutoMapper mapper made from every Profile
 * type in this assembly, then loads the assembly's Ninject modules.
 */
using AutoMapper;
using Nancy.Hosting.Wcf;
using Ninject;
using OTExchange.Core.Bootstrapper;
using System;
using System.Linq;
using System.Reflection;
using System.Security;

namespace OTExchange.Core.Client.Kernel {
    public class Locator {
        /// <summary>
        /// Lazy&lt;T&gt; defaults to thread-safe creation, so concurrent first lookups still build
        /// a single Locator.
        /// </summary>
        private static Lazy<Locator> locator = new Lazy<Locator>(() => {
            return new Locator();
        });

        private readonly IKernel kernel;   
        
        private Locator()
        {
            kernel = new StandardKernel(); 
            kernel.ConfigureLogger();
            ConfigureMapper();
            kernel.Load(Assembly.GetAssembly(GetType()));            
        }

        ~Locator()
        {
            kernel.Dispose();
        }

        private void ConfigureMapper()
        {
            var profiles = new System.Collections.Generic.List<Profile>();
            var profileType = typeof(Profile);

            // Each profile is resolved through the kernel rather than constructed directly, so a
            // profile may take constructor dependencies.
            foreach(var cfg in Assembly.GetAssembly(GetType()).GetTypes().Where(x => profileType.IsAssignableFrom(x)))
            {
                var p =
                    kernel.Get(cfg);

                if(p is Profile)
                {
                    var profile = p as Profile;
                    profiles.Add(profile);
                }
            }
    
            // The configuration is built once here; the singleton binding creates one mapper from
            // it on the first request.
            var config = new MapperConfiguration(c => profiles.ForEach(c.AddProfile));
            kernel.Bind<IMapper>()
                  .ToMethod(ctx => config.CreateMapper())
                  .InSingletonScope();
        }

        public static T Locate<T>()
        {
            return locator.Value.kernel.Get<T>();
        }

        public static object Locate(Type objType)
        {
            return locator.Value.kernel.Get(objType);
        }

    }
}
