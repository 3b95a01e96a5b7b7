using System.Collections.Generic;

namespace LorraTia.AdvantageProvider
{
    /// <summary>
    /// Parameters and values.
    /// </summary>
    public class Parameters
    {
        public Parameters()
        {
            // The list is created here so callers can add to it right away. The typed readers loop
            // over it without a null check, so setting it to null makes them throw.
            parameter = new List<Parameter>();
        }

        public List<Parameter> parameter { get; set; }

        /// <summary>
        /// Each name and value becomes one AdsParameter, in list order. A duplicate name is passed
        /// on as is.
        /// </summary>
        public class Parameter
        {
            /// <summary>
            /// Pranameter Name.
            /// </summary>
            public string parameterName { get; set; }
            /// <summary>
            /// Parameter Value
            /// </summary>
            public object parameterValue { get; set; }
        }
    }
}
