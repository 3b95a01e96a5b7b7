/*
 * Builds the Identity user manager for one OWIN request and sets the rules it enforces for user
 * names, passwords and tokens. It stores users through an Entity Framework user store over the
 * ApplicationDbContext held by the OWIN context.
 */
using LorraTia.RestfulAPI.Models;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin;

namespace LorraTia.RestfulAPI
{
    // Configure the application user manager which is used in this application.
    public class ApplicationUserManager : UserManager<ApplicationUser>
    {
        public ApplicationUserManager(IUserStore<ApplicationUser> store)
            : base(store)
        {
        }
        
        public static ApplicationUserManager Create(IdentityFactoryOptions<ApplicationUserManager> options, IOwinContext context) 
        {
            // The store reads and writes users through the ApplicationDbContext held in this
            // request's OWIN context, so that context must already be registered there.
            var manager = new ApplicationUserManager(new UserStore<ApplicationUser>(context.Get<ApplicationDbContext>()));

            manager.UserValidator = new UserValidator<ApplicationUser>(manager)
            {
                AllowOnlyAlphanumericUserNames = false,
                RequireUniqueEmail = true
            };

            // A password needs at least 6 characters, a digit, a lowercase letter, an uppercase
            // letter and a non-alphanumeric character. For example "Abc1!x" passes, while "abc123"
            // fails on both uppercase and symbol.
            manager.PasswordValidator = new PasswordValidator
            {
                RequiredLength = 6,
                RequireNonLetterOrDigit = true,
                RequireDigit = true,
                RequireLowercase = true,
                RequireUppercase = true,
            };

            var dataProtectionProvider = options.DataProtectionProvider;
            // With no data protection provider, no UserTokenProvider is set, so the manager has no
            // provider for token operations.
            if (dataProtectionProvider != null)
            {
                manager.UserTokenProvider = new DataProtectorTokenProvider<ApplicationUser>(dataProtectionProvider.Create("ASP.NET Identity"));
            }
            return manager;
        }
    }
}
