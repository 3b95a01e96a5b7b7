/*
 * Carries the named values that PostgresDML.processParameters binds to a command, one Parameter
 * per placeholder in the SQL text.
 */
using System.Collections.Generic;
using NpgsqlTypes;

namespace LorraTia.PostgresProvider
{
    public class Parameters
    {
        /// <summary>
        /// Starts with an empty list, so callers can add entries straight away, and a statement
        /// with no placeholders can pass the object as it is.
        /// </summary>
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
        } //Parameter
    } //class
} //namespace
