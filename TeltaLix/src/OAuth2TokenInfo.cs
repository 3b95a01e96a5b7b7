using System;
using System.Runtime.Serialization.Json;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Graph;
using Microsoft.Graph.Core;
using Microsoft.Kiota.Abstractions.Authentication;
using Microsoft.Kiota.Authentication.Azure;
using Microsoft.Kiota.Http.HttpClientLibrary;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Npgsql;
using Microsoft.Graph.Models.ODataErrors;
using Microsoft.Graph.Models;

namespace TeltaLix
{
    public class OAuth2TokenInfo
    {
        // Indicates whether the token is expired.
        public bool expired()
        {
            // Give it 60 seconds grace before we call it expired to avoid race conditions.
            // 60s ought to be enough.
            return expiry.HasValue && (expiry.Value.AddSeconds(-60) < DateTime.Now);
        }

        public string access_token = "";
        public string token_type = "";
        /// <summary>
        /// Lifetime in seconds as issued. Nothing shown here sets expiry from it.
        /// </summary>
        public int expires_in = 0;  // Seconds since 'expiry' that this is valid for.
        public DateTime? expiry = null;
        public string scope = "";
        public string refresh_token = "";
        public string id_token = "";
    }
}
