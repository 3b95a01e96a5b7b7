/*
 * Carries editable user fields on top of the inherited Id: first and last names, email address, an
 * array of Enums.UserRoles and a SendEmail flag.
 */
namespace LorraTia.HotDocsAdvance.Library
{
    public class UserEdit : Base
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmailAddress { get; set; }
        public Enums.UserRoles[] Roles { get; set; }
        public bool SendEmail { get; set; }
    }
}
