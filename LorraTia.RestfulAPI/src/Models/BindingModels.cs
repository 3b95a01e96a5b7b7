/*
 * Holds the request and response shapes for account login operations. [Required] makes Web API
 * model validation reject a body that lacks that field, and Display supplies the field's label in
 * validation messages.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace LorraTia.RestfulAPI.Models
{
    // Models used as parameters to AccountController actions.

    public class AddExternalLoginBindingModel
    {
        [Required]
        [Display(Name = "External access token")]
        public string ExternalAccessToken { get; set; }
    }

    public class RemoveLoginBindingModel
    {
        [Required]
        [Display(Name = "Login provider")]
        public string LoginProvider { get; set; }

        [Required]
        [Display(Name = "Provider key")]
        public string ProviderKey { get; set; }
    }

    public class ManageInfoViewModel
    {
        public string LocalLoginProvider { get; set; }

        public string Email { get; set; }

        /// <summary>
        /// Nothing here initialises these collections, so they stay null until a caller assigns
        /// them.
        /// </summary>
        public IEnumerable<UserLoginInfoViewModel> Logins { get; set; }

        public IEnumerable<ExternalLoginViewModel> ExternalLoginProviders { get; set; }
    }

    public class UserLoginInfoViewModel
    {
        public string LoginProvider { get; set; }

        public string ProviderKey { get; set; }
    }
}
