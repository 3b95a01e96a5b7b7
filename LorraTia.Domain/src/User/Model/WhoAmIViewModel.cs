using System.Collections.Generic;

namespace LorraTia.Domain.User.Model
{
    /// <summary>
    /// This is the data structure that is inputted into the web api layers. In addition the WhoAmI Controller was created to extend
    /// the data, but should eventually all be combined into one.
    /// </summary>
    public class WhoAmIViewModel
    {
        // The list of login user info that is loaded into a web api screen.
        public WebUser webuser { get; set; }
        /// <summary>
        /// List of Restrictions
        /// </summary>
        public Restrictions restriction { get; set; }
        /// <summary>
        /// List of who codes
        /// </summary>
        public Dictionary<string, string> whoCode {get; set;}
        /// <summary>
        /// List of Authorization
        /// </summary>
        public Dictionary<string, UserAuthorizationModel> userAuthorization { get; set;}
    
      /// <summary>
      /// Constructor
      /// </summary>
        public WhoAmIViewModel()
        {
            // These declare locals that shadow the properties, so webuser and userAuthorization
            // stay null after construction.
            WebUser webuser = new WebUser();
            List<UserAuthorizationModel> userAuthorization = new List<UserAuthorizationModel>();
        }
    }
}
