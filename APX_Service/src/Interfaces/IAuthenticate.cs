/*
 * Contract with a single GetToken call that returns nothing.
 */
namespace APX_Service.Interfaces
{
    public interface IAuthenticate
    {
        void GetToken();
    }
}
