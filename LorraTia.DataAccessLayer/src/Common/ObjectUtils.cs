using System;

namespace LorraTia.DataAccessLayer.Common
{
    /// <summary>
    /// Object helpers used by the SQL generators and the domain model maps.
    /// </summary>
    public static partial class ObjectUtils
    {
        /// <summary>True when the value is a DateTime or its text parses as a date.</summary>
        public static bool IsDate(object value)
        {
            if (value == null) return false;
            if (value is DateTime) return true;
            DateTime dt;
            return DateTime.TryParse(value.ToString(), out dt);
        }
    }
}
