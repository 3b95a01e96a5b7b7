/*
 * Maps the raw status strings "Open" and "Paid" onto LocalStatus values, using the dictionary's
 * default case-sensitive key comparison.
 */
using LantaDor.Common.Enums;
using System.Collections.Generic;

namespace LantaDor.APXN.Constants
{
    public class ConstantValues
    {
        public ConstantValues() { }
        public static readonly Dictionary<string, LocalStatus> PayNowStatus_Map = new Dictionary<string, LocalStatus>
        {
            {"Open",LocalStatus.Active},
            {"Paid",LocalStatus.PaidSuccessfully}
        };
    }
}
