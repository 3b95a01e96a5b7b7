/*
 * Adds first and last names, a login name and a nullable last-login time to the inherited Id.
 */
using System;

namespace LorraTia.HotDocsAdvance.Library
{
    public class User : Base
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string LoginName { get; set; }
        public DateTime? LastLoginDate { get; set; }
    }
}
