using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Query;
using LorraTia.Domain.Common.Service;

namespace LorraTia.Domain.User.Model
{
    /// <summary>
    /// This is the model that focus purely in the core layer and should be used for all login information the user and user company, in conjunction with the restrictions
    /// should provide enough information for control layers to control table authorization amongst other things
    /// </summary>
    public class WebUser
    {
        /// <summary>
        /// The user mapping to primary key
        /// </summary>
        public long? pk { get; set; }
        /// <summary>
        /// All login Authentication is based on this field, it is the pk according client portal.
        /// </summary>
        public string webUserID { get; set; }
        /// <summary>
        /// The password associated to the webUserID. As an option, the password can be encrypted in the database, and must be decrypted
        /// in the application layer before use.
        /// </summary>
        public string webPassword { get; set; }
        /// <summary>
        /// Each webuser had a context for matter restriction by default.
        /// </summary>
        public string username { get; set; }
        /// <summary>
        /// The display name with firstname
        /// </summary>
        public string firstname { get; set; }
        /// <summary>
        /// The display name with lastname
        /// </summary>
        public string lastname { get; set; }
        /// <summary>
        /// The email address
        /// </summary>
        public string email { get; set; }
        /// <summary>
        /// Not currently used, but will be used to disable a login.
        /// </summary>
        public bool? active { get; set; }
        /// <summary>
        /// The appOperator for this webuser
        /// </summary>
        public string appOperator { get; set; }
        /// <summary>
        /// The calcUserType for this webuser
        /// </summary>
        public string calcUserType { get; set; }
        /// <summary>
        /// The pwdFailCount for this webuser
        /// </summary>
        public int? pwdFailCount { get; set; }
        /// <summary>
        /// Flag to supress remote sync
        /// </summary>
        public bool? webRemoteWipe { get; set; }
        /// <summary>
        /// Is the contact a web enabled user?
        /// </summary>
        public bool? webEnabled { get; set; }
        /// <summary>
        /// Constructor
        /// </summary>
        public WebUser()
        {
            // A new user is typed as "User" until something else sets this.
            calcUserType = "User";
        }
    }
}
