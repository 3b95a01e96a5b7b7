/*
 * A plain property bag of keys, a Who/AbGroup pair and operator and entry stamps; unlike the table
 * row classes here, it carries no DBTable attribute.
 */
using Npgsql;
using System;
using Microsoft.SqlServer.Server;
using Newtonsoft.Json.Linq;
using System.Net.NetworkInformation;

namespace TeltaLix
{
    public class LawGroup
    {
        public string U_Id { get; set; }
        public long Pk { get; set; }
        public string Who { get; set; }
        public string AbGroup { get; set; }
        public string Operator { get; set; }
        public DateTime? Entry { get; set; }
    }
}
