// Example program of the REST client library (LorraTia.ExternalAPIRepo) against the running OAuth
// (016) and REST API (029) services: signs in as the case-status app with the try company made by
// LorraTia.RestfulAPI/try/seed.sh (user jdoe / try-pass), then asks who it is and lists the matters.
// Usage: mono RestClient.exe [REST API address] [OAuth address]   (defaults: the README's ports)
using System;
using System.Collections.Generic;
using LorraTia.ExternalAPIRepo;
using LorraTia.ExternalAPIRepo.RemoteAPI.Models;
using LorraTia.ExternalAPIRepo.RemoteAPI.Services;
using Newtonsoft.Json.Linq;

namespace RestClient
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var settings = new Settings
            {
                RestApiUrl = args.Length > 0 ? args[0] : "http://127.0.0.1:5101",
                TokenUrl = (args.Length > 1 ? args[1] : "http://127.0.0.1:5100") + "/connect/token",
            };
            // The client secret is the placeholder written in 016's InMemoryManager.
            var auth = new AuthorizationService(new JwtTokenCreds("casestatusapiclient", "<case-status-api-client-secret>", "password",
                "openid offline_access LorraTiaScope", "jdoe", "try-pass",
                @"company:firm.example companyid:CUST-042 enviro:try connxto:30 path:C:\data ispostgres:true dbname:lt_try dbhost:127.0.0.1 dbport:5432 dbschema:firm1"));

            JwtToken token = auth.GetToken(settings).Result;
            Console.WriteLine("token: " + token.token_type + ", expires in " + token.expires_in + " s");

            var repository = new Repository(auth);
            var me = repository.GetAsync<JSResponse<JObject>>(UriUtil.CombineUri(settings.RestApiUrl, "api/user/v1"), settings).Result;
            Console.WriteLine("who am I: " + me.model["webuser"]["webUserID"] + " (" + me.model["webuser"]["username"] + ")");

            var matters = repository.GetAllAsync_v2<List<JObject>>(UriUtil.CombineUri(settings.RestApiUrl, "api/matters/v2"), settings).Result;
            foreach (JObject m in matters.model)
                Console.WriteLine("matter " + m["matter"]["caseNum"] + ": " + m["matter"]["matter"]);
        }
    }
}
