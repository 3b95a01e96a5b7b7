using System.Collections.Generic;
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.Domain.Common.Service;
using ApplicationSecurity = LorraTia.Common.Models.ApplicationSecurity;


namespace LorraTia.Domain.User.Model
{
    /// <summary>
    /// This is the data structure that is inputted into the web api layers. In addition the WhoAmI Controller was created to extend
    /// the data, but should eventually all be combined into one.
    /// </summary>
    public class UserViewModel
    {
        // The list of login user info that is loaded into a web api screen.
        public WebUser user;
        /// <summary>
        /// List of Restrictions
        /// </summary>
        public Restrictions restrictions;
        //what can be accessed by who
        public WebUserCompany userCompany;
        //Powers the Authorization
        public Dictionary<string, UserAuthorizationModel> userAuthorization { get; set; }
        /// <summary>
        /// The application
        /// </summary>
        public ApplicationSecurity application { get; set; }
        /// <summary>
        /// The log level for the operation
        /// </summary>
        public LogLevel logLevel { get; set; }
        /// <summary>
        /// The constructor, it is mandatory to have user and user company loaded as per convention in the web api framework.
        /// </summary>
        public UserViewModel()
        {
            // Every member is created up front so callers can read user, company and restrictions
            // without null checks.
            user = new WebUser();
            restrictions = new Restrictions();
            userCompany = new WebUserCompany();
            userAuthorization = new Dictionary<string, UserAuthorizationModel>();
            application = new ApplicationSecurity();
            // Defaults to logging errors only.
            logLevel = LogLevel.Error;
        }
    }
}
