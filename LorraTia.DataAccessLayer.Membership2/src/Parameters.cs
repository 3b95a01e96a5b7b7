using System.Collections.Generic;
namespace LorraTia.DataAccessLayer.Membership2
{
    /// <summary>
    /// An ordered list of name/value pairs. Each pair is bound to the command by processParameters.
    /// </summary>
    public class Parameters
    {
        /// <summary>
        /// Defines an individual paramenter.
        /// </summary>
        public class Parameter
        {
            /// <summary>
            /// Name of the paraemter.
            /// (required)
            /// </summary>
            public string parameterName { get; set; }
            /// <summary>
            /// Value to assign the paramater.
            /// (required)
            /// </summary>
            public object parameterValue { get; set; }
        }

        /// <summary>
        /// The collection of query defines parameters that need to 
        /// be applied to the query.
        /// </summary>
        public Parameters()
        {
            // Starts with an empty list so callers can Add straight away. An empty list binds no
            // parameters.
            this.parameter = new List<Parameter>();
        }
        public List<Parameter> parameter { get; set; }
    }
}
