using System;

namespace TeltaLix.Database
{
    /// <summary>
    /// Factory for creating database providers based on connection strings or provider names
    /// </summary>
    public static class DbProviderFactory
    {
        public enum ProviderType
        {
            ADS,
            PostgreSQL
        }

        /// <summary>
        /// Create a database provider based on explicit provider type
        /// </summary>
        public static IDbProvider CreateProvider(
            ProviderType providerType,
            string connStr,
            string connFTStr = null,
            Action<string> log = null)
        {
            switch (providerType)
            {
                case ProviderType.ADS:
                    return new Ads.AdsDbProvider(connStr, connFTStr, log);
                
                case ProviderType.PostgreSQL:
                    throw new NotImplementedException("PostgreSQL provider not yet implemented");
                
                default:
                    throw new ArgumentException($"Unknown provider type: {providerType}");
            }
        }

        /// <summary>
        /// Create a database provider by auto-detecting from connection string
        /// </summary>
        public static IDbProvider CreateProvider(
            string connStr,
            string connFTStr = null,
            Action<string> log = null)
        {
            // Rejects null, empty or whitespace before lowercasing, which would otherwise throw on
            // null.
            if (string.IsNullOrWhiteSpace(connStr))
            {
                throw new ArgumentException("Connection string cannot be null or empty", nameof(connStr));
            }

            // Detect provider from connection string
            var lowerConnStr = connStr.ToLowerInvariant();
            
            // ADS connection string patterns
            if (lowerConnStr.Contains("data source") || 
                lowerConnStr.Contains("servertype") ||
                lowerConnStr.Contains("advantage"))
            {
                return new Ads.AdsDbProvider(connStr, connFTStr, log);
            }

            // Default to ADS for now
            return new Ads.AdsDbProvider(connStr, connFTStr, log);
        }
    }
}
