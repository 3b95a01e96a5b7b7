/*
 * Collects query parameters in insertion order, creating named ones through the provider given at
 * construction. Duplicate names are allowed. The collection can be enumerated, looked up by
 * position or name, or flattened into an object array for the connection's Execute methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace TeltaLix.Database
{
    /// <summary>
    /// Database-agnostic parameter collection that works with any IDbProvider
    /// </summary>
    public class DbParameterCollection : IEnumerable<IDbParameter>
    {
        private readonly List<IDbParameter> _parameters;
        private readonly IDbProvider _provider;

        public DbParameterCollection(IDbProvider provider)
        {
            _provider = provider ?? throw new ArgumentNullException(nameof(provider));
            _parameters = new List<IDbParameter>();
        }

        public int Count => _parameters.Count;

        public void Add(string name, object value)
        {
            // The provider chooses the concrete IDbParameter type, so parameters added here match
            // that provider.
            _parameters.Add(_provider.CreateParameter(name, value));
        }

        public void Add(IDbParameter parameter)
        {
            // A null parameter object is rejected, though a parameter whose Value is null is
            // accepted.
            if (parameter == null) throw new ArgumentNullException(nameof(parameter));
            _parameters.Add(parameter);
        }

        public void Clear()
        {
            _parameters.Clear();
        }

        public IDbParameter this[int index] => _parameters[index];

        /// <summary>
        /// Matches Name without regard to case. When names repeat it returns the first parameter
        /// added, and it returns null when none matches.
        /// </summary>
        public IDbParameter this[string name] =>
            _parameters.FirstOrDefault(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase));

        // This allows the parameters to be passed directly to any data access method
        public object[] ToArray()
        {
            // The array holds the parameter objects themselves, so ConvertParameters converts them
            // one element at a time instead of through its collection branch.
            return _parameters.Cast<object>().ToArray();
        }

        public IEnumerator<IDbParameter> GetEnumerator()
        {
            return _parameters.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
