/*
 * Declares an empty model class with no members or behavior.
 */
namespace LorraTia.Domain.User.Model
{
    public class UserCompanyPathMap
    {
    }
}
