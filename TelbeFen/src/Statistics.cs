/*
 * Reports usage data to a remote statistics service for COM callers as HTTP POSTs with a JSON
 * body. RDPSession sends one session record; PushUsageStats parses a JSON list of usage items from
 * the caller and forwards it with the firm ID. Each call builds its own request, sets TLS 1.2 for
 * the whole process, and swallows every exception, so callers never learn whether the data
 * arrived. The nested classes fix the JSON shapes that are sent and accepted.
 */
using TelbeFen.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;

namespace TelbeFen
{
    [ComVisible(true)]
    [Guid("81f93a11-5235-41ad-b7a8-5660ee1ab438")]
    [ClassInterface(ClassInterfaceType.None)]
    public class Statistics : IStatistics
    {
        // The statistics host is a setting (appSettings "StatisticsHost"); the fixed host is its default.
        private static string StatisticsHost => ConfigurationManager.AppSettings["StatisticsHost"] ?? "https://statistics.example";

        public void RDPSession(string companyID, string userID, int numberOfUsers, bool isRDPSession)
        {
            try
            {
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                var request = (HttpWebRequest)WebRequest.Create(StatisticsHost + "/api/RDPSession");
                request.Method = HttpMethod.Post.ToString().ToUpper();
                request.ContentType = "application/x-www-form-urlencoded";
                request.Headers["x-functions-key"] = "<rdp-session-function-key>";

                string json = JsonConvert.SerializeObject(
                new SessionInfo {
                    ClientIdentifier = companyID,
                    UserIdentifier = userID,
                    NumberOfUsers = numberOfUsers,
                    IsRDPSession = isRDPSession
                });

                // ContentLength must equal the bytes written; StreamWriter's default UTF-8 without
                // a byte-order mark writes exactly GetByteCount(json) bytes.
                request.ContentLength = Encoding.UTF8.GetByteCount(json);
                using (StreamWriter writer = new StreamWriter(request.GetRequestStream()))
                {
                    writer.Write(json);
                    writer.Flush();
                    writer.Close();
                }

                using (var response = (HttpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    // The reply body is read and discarded; the outcome is ignored either way.
                    reader.ReadToEnd();
                }
            }
            catch (Exception) { }
        }

        public void PushUsageStats(string companyID, string items)
        {
            try
            {
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                var request = (HttpWebRequest)WebRequest.Create(StatisticsHost + "/api/SaveUsageStats");
                request.Method = HttpMethod.Post.ToString().ToUpper();
                request.ContentType = "application/x-www-form-urlencoded";
                request.Headers["x-functions-key"] = "<usage-stats-function-key>";

                // The items text must be JSON of the form {"items":[...]}; malformed JSON or a
                // null string throws, and the call then does nothing.
                string json = JsonConvert.SerializeObject(
                new UsageStats
                {
                    FirmId = companyID,
                    Items = JsonConvert.DeserializeObject<Items>(items).ItemList
                });

                request.ContentLength = Encoding.UTF8.GetByteCount(json);
                using (StreamWriter writer = new StreamWriter(request.GetRequestStream()))
                {
                    writer.Write(json);
                    writer.Flush();
                    writer.Close();
                }

                using (var response = (HttpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    reader.ReadToEnd();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Without JsonProperty attributes, these properties are sent under their C# names, such as
        /// "ClientIdentifier".
        /// </summary>
        private class SessionInfo
        {
            public string ClientIdentifier { get; set; }
            public string UserIdentifier { get; set; }
            public int NumberOfUsers { get; set; }
            public bool IsRDPSession { get; set; }
        }

        /// <summary>
        /// Outgoing payload for SaveUsageStats, serialized as {"firmId":...,"items":[...]}.
        /// </summary>
        private class UsageStats
        {
            [JsonProperty("firmId")]
            public string FirmId { get; set; }
            [JsonProperty("items")]
            public List<UsageStat> Items { get; set; }
        }

        /// <summary>
        /// Shape the caller's items string must have: an object whose "items" array holds UsageStat
        /// entries.
        /// </summary>
        public class Items
        {
            [JsonProperty("items")]
            public List<UsageStat> ItemList { get; set; }
        }

        public class UsageStat
        {
            [JsonProperty("application")]
            public string Application { get; set; }
            [JsonProperty("type")]
            public string Type { get; set; }
            [JsonProperty("option")]
            public string Option { get; set; }
            [JsonProperty("count")]
            public string Count { get; set; }
            [JsonProperty("note")]
            public string Note { get; set; }
            /// <summary>
            /// Json.NET sets only the properties present in the JSON, so an item without "date"
            /// keeps the local time of deserialization.
            /// </summary>
            [JsonProperty("date")]
            public DateTime Date { get; set; } = DateTime.Now;
        }
    }
}
