/*
 * Time units numbered from 1, so the default value 0 has no name.
 */
namespace APX_Service.Utils
{
    public enum TimeInterval
    {
        Minutes = 1,
        Hours = 2,
        Days = 3
    }
}
