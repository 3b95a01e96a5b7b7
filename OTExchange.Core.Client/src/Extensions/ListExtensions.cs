using System;
using System.Collections.Generic;
using OTExchange.Common.ServiceModel.Azure;

namespace OTExchange.Core.Client.Extensions
{
    /// <summary>
    /// helper methods for IXTEVEX Core
    /// </summary>
    public static class ListExtensions
    {
        /// <summary>
        /// The seed comes from the clock's milliseconds, so only 1000 sequences are possible. The
        /// shared Random is not synchronized.
        /// </summary>
        private static Random randomizer = new Random(DateTime.Now.Millisecond);
        /// <summary>
        /// Quick extension method to retrieve the first HttpRelay resource within a list
        /// </summary>
        /// <param name="resources"></param>
        /// <returns></returns>
        public static AzureRelayResource HttpRelay(this List<AzureRelayResource> resources)
        {
            // Returns null for an empty list, never throws. A null list still throws.
            return resources.Count < 1 ? null : resources[0];
        }

        /// <summary>
        /// This extension method will return the only HTTPRelay is there is one, or it will
        /// select a random HttpRelay from the list or reseouces if there is more than one.
        /// </summary>
        /// <param name="resources"></param>
        /// <returns></returns>
        public static AzureRelayResource RandomHybridConnection(this List<AzureRelayResource> resources)
        {
            if(resources.Count == 1) return resources[0];
            if (resources.Count > 1) return resources[randomizer.Next(0, resources.Count)];
            return null;
        }
    }
}
