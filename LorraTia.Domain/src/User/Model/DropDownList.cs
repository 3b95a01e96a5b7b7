/*
 * Constant strings for dropdown choices, grouped per list; UserType holds the calcUserType values.
 */
namespace LorraTia.Domain.User.Model
{
    public static class DropDownList
    {
        /// <summary>The calcUserType values.</summary>
        public static class UserType
        {
            public const string User = "User";
            public const string UserClient = "UserClient";
        }
    }
}
