/*
 * Adapts an Advantage connection to the project's IDbConnection interface. Open creates the native
 * connection lazily and Close drops it, so Open must run before any Execute method. Each Execute
 * method first converts its arguments with ConvertParameters and then runs the SQL as command
 * text. Readers, scalars and non-queries go through AdsHelper, while extended readers go through a
 * command this class builds itself. Native readers are returned inside the project's wrapper
 * types.
 */
using System;
using System.Data;
using Advantage.Data.Provider;

namespace TeltaLix.Database.Ads
{
    /// <summary>
    /// ADS implementation of IDbConnection wrapping AdsConnection
    /// </summary>
    public class AdsConnectionWrapper : IDbConnection
    {
        private readonly string _connectionString;
        /// <summary>
        /// This field is null until Open runs and null again after Close; the Execute methods use
        /// it without checking.
        /// </summary>
        private AdsConnection _connection;

        public AdsConnectionWrapper(string connectionString)
        {
            _connectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
        }

        /// <summary>
        /// Repeated calls reuse the existing connection and open it only when its state is not
        /// Open. The result is IsAlive, which can be false even after Open returns without error.
        /// </summary>
        public bool Open()
        {
            if (_connection == null)
            {
                _connection = new AdsConnection(_connectionString);
            }

            if (_connection.State != ConnectionState.Open)
            {
                _connection.Open();
            }

            return IsAlive;
        }

        public void Close()
        {
            if (_connection != null)
            {
                _connection.Close();
                // Setting the field to null makes the next Open build a fresh connection from the
                // stored string, and makes a later Close or Dispose do nothing.
                _connection = null;
            }
        }

        public bool IsAlive => _connection != null && _connection.IsConnectionAlive;

        public IDbDataReader ExecuteReader(string sql, params object[] parameters)
        {
            var adsParams = ConvertParameters(parameters);
            var adsReader = AdsHelper.ExecuteReader(_connection, CommandType.Text, sql, adsParams);
            return new AdsDataReaderWrapper(adsReader);
        }

        public IDbExtendedReader ExecuteExtendedReader(string sql, params object[] parameters)
        {
            var adsParams = ConvertParameters(parameters);
            
            // Create AdsCommand and add parameters properly
            var cmd = _connection.CreateCommand();
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = sql;
            
            // ConvertParameters returns null when there are no arguments, so AddRange is skipped
            // in that case.
            if (adsParams != null && adsParams.Length > 0)
            {
                cmd.Parameters.AddRange(adsParams);
            }

            var adsReader = cmd.ExecuteExtendedReader();
            // Unlike the other Execute methods, this one hands both the reader and the command it
            // created to AdsExtendedReaderWrapper.
            return new AdsExtendedReaderWrapper(adsReader, cmd);
        }

        public object ExecuteScalar(string sql, params object[] parameters)
        {
            var adsParams = ConvertParameters(parameters);
            return AdsHelper.ExecuteScalar(_connection, CommandType.Text, sql, adsParams);
        }

        public int ExecuteNonQuery(string sql, params object[] parameters)
        {
            var adsParams = ConvertParameters(parameters);
            return AdsHelper.ExecuteNonQuery(_connection, CommandType.Text, sql, adsParams);
        }

        /// <summary>
        /// Returns null, not an empty array, when there are no arguments, and callers pass that
        /// null on unchanged.
        /// </summary>
        private AdsParameter[] ConvertParameters(object[] parameters)
        {
            int expectedCount = 0;
            if (parameters == null || parameters.Length == 0)
                return null;

            // Check if first parameter is a DbParameterCollection
            var paramCollection = parameters[0] as DbParameterCollection;
            // When the first element is a DbParameterCollection, only that collection is converted
            // and any later elements are ignored. Each of its parameters is rebuilt from Name and
            // Value, and a null value is sent as DBNull.
            if (paramCollection != null)
            {
                expectedCount = paramCollection.Count;
                // It's a parameter collection - convert all parameters to ADS parameters
                var adsParams = new AdsParameter[paramCollection.Count];
                for (int i = 0; i < paramCollection.Count; i++)
                {
                    var param = paramCollection[i];
                    adsParams[i] = new AdsParameter(param.Name, param.Value ?? DBNull.Value);
                }
                return adsParams;
            }

            // Direct parameter array - convert each to ADS parameter
            expectedCount = parameters.Length;
            var adsParamsArray = new AdsParameter[expectedCount];
            // Each element is tested from most to least specific. An AdsParameter is reused as is,
            // an AdsDbParameter goes through ToNative, and any other IDbParameter is rebuilt from
            // its Name and Value.
            for (int i = 0; i < parameters.Length; i++)
            {
                // FIRST: Check if the original object is an AdsParameter
                if (parameters[i] is AdsParameter originalAdsParam)
                {
                    adsParamsArray[i] = originalAdsParam;
                }
                else if (parameters[i] is AdsDbParameter adsDbParam)
                {
                    adsParamsArray[i] = adsDbParam.ToNative();
                }
                else if (parameters[i] is IDbParameter dbParam)
                {
                    adsParamsArray[i] = new AdsParameter(dbParam.Name, dbParam.Value ?? DBNull.Value);
                }
                else
                {
                    // Raw values without names get generated unique names
                    adsParamsArray[i] = new AdsParameter($"@p{i}", parameters[i] ?? DBNull.Value);
                }
            }
            return adsParamsArray;
        }

        /// <summary>
        /// Returns null before Open and after Close.
        /// </summary>
        internal AdsConnection GetNativeConnection() => _connection;

        public void Dispose()
        {
            // Dispose only closes, so calling it after Close is harmless.
            Close();
        }
    }
}
