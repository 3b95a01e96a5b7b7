using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;
using LorraTia.Domain.Common.Service;
using LorraTia.Domain.LawCode.Model;

namespace LorraTia.Domain.User.Model
{
    /// <summary>
    /// This is used for the WhoAmI.
    /// </summary>
    public class UserAuthorizationModel 
    {
        /// <summary>
        /// The Domain of control
        /// </summary>
        public string Domain { get; set; }
        /// <summary>
        /// Can View
        /// </summary>
        public bool isView { get; set; }
        /// <summary>
        /// Can Insert
        /// </summary>
        public bool isInsert { get; set; } 
        /// <summary>
        /// Can update
        /// </summary>
        public bool isUpdate { get; set; } 
        /// <summary>
        /// Can Delete
        /// </summary>
        public bool isDelete { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public UserAuthorizationModel()
        {
            // Every permission starts denied, so an area with no loaded rule grants nothing.
            isView = false;
            isInsert = false;
            isUpdate = false;
            isDelete = false;
        }
    }
    /// <summary>
    /// Carries the fields for a relay token; all are plain strings copied from the user view model.
    /// </summary>
    public class RelayTokenModel
    {
        public string token { get; set; }
        public string companyId { get; set; }
        public string hostName { get; set; }
        public string clientId { get; set; }
        public string webUserId { get; set; }
    }
}
