/*
 * Names the two service versions, which Constants maps to version strings and provider codes.
 */
namespace APX_Service.Objects
{
    public enum ApxVersion
    {
        Apx,
        Apxn
    }
}
