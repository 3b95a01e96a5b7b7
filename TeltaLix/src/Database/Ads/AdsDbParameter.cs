/*
 * Holds an immutable name and value and turns them into an Advantage parameter on request.
 * ToNative builds a new native parameter on every call and sends a null value as DBNull.
 */
using Advantage.Data.Provider;

namespace TeltaLix.Database.Ads
{
    /// <summary>
    /// ADS implementation of IDbParameter wrapping AdsParameter
    /// </summary>
    public class AdsDbParameter : IDbParameter
    {
        public string Name { get; }
        public object Value { get; }

        public AdsDbParameter(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public AdsParameter ToNative()
        {
            return new AdsParameter(Name, Value ?? System.DBNull.Value);
        }
    }
}
