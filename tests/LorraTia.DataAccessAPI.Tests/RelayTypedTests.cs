using System.Collections.Generic;
using System.Linq;
using LorraTia.DataAccessLayer.Commands;
using Newtonsoft.Json;
using Xunit;

namespace LorraTia.DataAccessAPI.Tests
{
    public partial class RelayFixture
    {
        public partial class Caller
        {
            private static List<SqlParams> Params(object[] namesAndValues) =>
                Enumerable.Range(0, namesAndValues.Length / 2).Select(i => new SqlParams { paramName = (string)namesAndValues[2 * i], paramValue = namesAndValues[2 * i + 1] }).ToList();

            /// <summary>An insert returning the new row's key column, as 018's services make it.</summary>
            public long Insert(string connectionString, string sql, string key, params object[] namesAndValues) =>
                (long)new DataAccessLayer.Commands.Common(Connx(connectionString)).InsertAbacusDB(sql, Params(namesAndValues), null, key);

            public List<Dictionary<string, string>> Query(string connectionString, string sql, params object[] namesAndValues) =>
                new DataAccessLayer.Query.Common(Connx(connectionString)).QueryAbacusDB(sql, Params(namesAndValues));
        }
    }

    public partial class RelayTests
    {
        [Fact]
        public void RelayedWrites_AsEach029RequestMakesThem_AndReadsByKey_GiveWhatDirectGives()
        {
            // A user option (key column uniqueidentifier) and a usage count (a bigint, key pk), read back by their keys.
            long option = fx.Relay.Insert(RelayFixture.Relayed, "INSERT INTO lawworkstationoptions (userid, name, value) VALUES (:userid, :name, :value)", "uniqueidentifier",
                ":userid", "JD", ":name", "APISessionId", ":value", "s-1");
            long stat = fx.Relay.Insert(RelayFixture.Relayed, "INSERT INTO abstats (userid, optionid, count) VALUES (:userid, :optionid, :count)", "PK",
                ":userid", "JD", ":optionid", "W_MATTER", ":count", 7L);
            const string byKeys = "SELECT o.value, s.count FROM lawworkstationoptions o, abstats s WHERE o.uniqueidentifier = :option AND s.pk = :stat";

            var relayed = fx.Relay.Query(RelayFixture.Relayed, byKeys, ":option", option, ":stat", stat);

            Assert.Equal("s-1 7", relayed.Single()["value"] + " " + relayed.Single()["count"]);
            Assert.Equal(JsonConvert.SerializeObject(fx.Relay.Query(RelayFixture.Direct, byKeys, ":option", option, ":stat", stat)), JsonConvert.SerializeObject(relayed));
        }
    }
}
