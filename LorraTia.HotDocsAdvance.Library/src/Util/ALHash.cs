namespace LorraTia.HotDocsAdvance.Library.Util
{
    public class ALHash : IALHash
    {

        public ALHash()
        {

        }



        /// <summary>
        /// The BCrypt result embeds salt and cost, so equal inputs give different hashes. Compare
        /// with Verify, not string equality.
        /// </summary>
        public string GetHash(string input, int workFactor)
        {
            var result = BCrypt.Net.BCrypt.HashPassword(input, workFactor);

            return result;
        }

        /// <summary>
        /// Salt and work factor are read from the stored hash itself.
        /// </summary>
        public bool Verify(string input, string hash)
        {
            var result = BCrypt.Net.BCrypt.Verify(input, hash);
            return result;
        }

        /// <summary>
        /// Rebuilds JSON of entity + companyId + salt and checks it against entityMeta.hash. Any
        /// change in serialized property order or formatting makes the check fail.
        /// </summary>
        public bool CheckProvisioningHash(ProvisioningCreate entity, ProvisioningMetaData entityMeta, string provisioningSalt, ILog log)
        {

            if (log != null) log.Write("Hash Check Started");

            // An empty hash fails before any serialization or BCrypt work.
            if (string.IsNullOrWhiteSpace(entityMeta.hash))
            {
                if (log != null) log.Write("Hash was empty.  Hash failure.");
                return false;
            }

            //The entire set of the API Request object in JSON format.
            string strRequestObj = Newtonsoft.Json.JsonConvert.SerializeObject(entity);

            //create the working hash
            string workingHash = strRequestObj + entityMeta.companyId + provisioningSalt;

            bool result = Verify(workingHash, entityMeta.hash);

            return result;
        }

        public string CreateProvisioningHash(ProvisioningCreate entity, ProvisioningMetaData entityMeta, ILog log)
        {

            if (log != null) log.Write("Hash Create Started");

            //The entire set of the API Request object in JSON format.
            string strRequestObj = Newtonsoft.Json.JsonConvert.SerializeObject(entity);

            //in the key
            string key = "PROVISIONING_HASH_KEY_PLACEHOLDER"; //Recipe Secret Key

            // This order (JSON, companyId, key) must match the check methods exactly.
            string strWorkingHash = strRequestObj + entityMeta.companyId + key;

            // Cost 12 means 2^12 rounds. Raising it affects only new hashes, since Verify reads
            // cost from each hash.
            string hash = GetHash(strWorkingHash, 12);

            return hash;
        }




        /// <summary>
        /// The string is serialized again, so it is hashed as a quoted, escaped JSON literal. It
        /// matches only hashes from the string overload of CreateProvisioningHash.
        /// </summary>
        public bool CheckProvisioningHash(string entity, ProvisioningMetaData entityMeta, string provisioningSalt, ILog log)
        {

            if (log != null) log.Write("Hash Check Started");

            if (string.IsNullOrWhiteSpace(entityMeta.hash))
            {
                if (log != null) log.Write("Hash was empty.  Hash failure.");
                return false;
            }

            //The entire set of the API Request object in JSON format.
            string strRequestObj = Newtonsoft.Json.JsonConvert.SerializeObject(entity);

            //create the working hash
            string workingHash = strRequestObj + entityMeta.companyId + provisioningSalt;

            bool result = Verify(workingHash, entityMeta.hash);

            return result;
        }

        /// <summary>
        /// The entity is hashed as a quoted JSON string literal, not as raw JSON.
        /// </summary>
        public string CreateProvisioningHash(string entity, ProvisioningMetaData entityMeta, ILog log)
        {

            if (log != null) log.Write("Hash Create Started");

            //The entire set of the API Request object in JSON format.
            string strRequestObj = Newtonsoft.Json.JsonConvert.SerializeObject(entity);

            //in the key
            string key = "PROVISIONING_HASH_KEY_PLACEHOLDER"; //Recipe Secret Key

            string strWorkingHash = strRequestObj + entityMeta.companyId + key;

            string hash = GetHash(strWorkingHash, 12);

            return hash;
        }

    }
}
