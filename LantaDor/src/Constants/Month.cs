/*
 * Months are numbered 1 to 12 like DateTime.Month, so casting from it needs no offset.
 */
namespace LantaDor.Constants
{
    public enum Month : int {
        January = 1,
        February = 2,
        March = 3,
        April = 4,
        May = 5,
        June = 6,
        July = 7,
        August=8,
        September = 9,
        October = 10,
        November= 11,
        December =12
        }
}
