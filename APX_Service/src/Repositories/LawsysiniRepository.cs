/*
 * Reads and writes the service's lawsysini keys by running ISql's statements through
 * IDataProvider. GetValue converts the stored text to T, and Upsert inserts only when the update
 * touched no row.
 */
using APX_Service.DAL.Interfaces;
using APX_Service.Repository.Interfaces;
using System;

namespace APX_Service.Repository
{
    /// <summary>
    /// The service's keys in lawsysini. A missing key reads as default(T); values are stored as text
    /// ("True"/"False" for flags).
    /// </summary>
    public class LawsysiniRepository : ILawsysiniRepository
    {
        private readonly IDataProvider _dataProvider;
        private readonly ISql _sql;

        public LawsysiniRepository(IDataProvider dataProvider, ISql sql)
        {
            _dataProvider = dataProvider;
            _sql = sql;
        }

        public T GetValue<T>(string key)
        {
            var value = _dataProvider.SingleResultQuery(_sql.GetLawsysiniValue(key));
            // For a non-string T, a missing, NULL or blank value gives default(T) instead of
            // reaching Convert.ChangeType, which would throw on empty text. Example: for int,
            // blank gives 0 and " 5 " gives 5 after trimming.
            if (value == null || value is DBNull || (typeof(T) != typeof(string) && string.IsNullOrWhiteSpace(value.ToString())))
            {
                return default(T);
            }

            return (T)Convert.ChangeType(value.ToString().Trim(), typeof(T));
        }

        public bool Update(string key, string value)
        {
            return _dataProvider.ExecuteNonQuery(_sql.UpdateLawsysiniValue(key, value));
        }

        public bool Upsert(string key, string value)
        {
            // The || short-circuits, so the insert runs only when the update affected no row.
            return Update(key, value) || _dataProvider.ExecuteNonQuery(_sql.InsertLawsysiniValue(key, value));
        }
    }
}
