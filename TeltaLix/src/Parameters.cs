/*
 * Holds an ordered list of named parameters that PostgresDML adds to commands by name and value.
 * The list starts empty, and its order sets the procedure argument order in QuerySP.
 */
using NpgsqlTypes;
using System.Collections.Generic;

namespace TeltaLix
{
    public class Parameters
    {
        public Parameters()
        {
            parameter = new List<Parameter>();
        }

        public List<Parameter> parameter { get; set; }

        public class Parameter
        {
            public string parameterName { get; set; }
            public object parameterValue { get; set; }
            public NpgsqlDbType parameterDbType { get; set; }
        }
    }
}
