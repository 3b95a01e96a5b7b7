/*
 * Describes one company and where its database lives, with identity defined by CompanyId alone:
 * two instances with the same CompanyId are equal and hash alike, whatever their other fields
 * hold.
 */
using System;

namespace LorraTia.Common.Models
{
    namespace UserInfo {

      [Serializable]
      public class CompanyInfo : IEquatable<CompanyInfo>
      {
        public string CompanyId { get; set; }
        public string CompanyName { get; set; }
        public string connectionString { get; set; }
        public string dbPath { get; set; }

        public string dbhost { get; set; }
        public string dbport { get; set; }
        public string dbname { get; set; }
        public string dbschema { get; set; }
        
        /// <summary>
        /// This property will determine which version of the abacus rules assembly is used.
        /// </summary>
        public bool ispostgres { get; set; }

        /// <summary>
        /// CompanyId must be non-null before an instance is hashed, for example as a dictionary
        /// key, since its hash code is taken directly.
        /// </summary>
        public override int GetHashCode()
        {
          return CompanyId.GetHashCode();
        }

        public override bool Equals(object obj)
        {
          return Equals(obj as CompanyInfo);
        }

        public bool Equals(CompanyInfo obj)
        {
          // The comparison is ordinal and case-sensitive, and two instances whose CompanyId are
          // both null compare equal.
          return obj != null && obj.CompanyId == CompanyId;
        }
      }
    }
}
