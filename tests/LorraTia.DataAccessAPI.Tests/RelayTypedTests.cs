/*
 * Checks that database calls sent through the relay connection give the same results as the same
 * calls made directly. The nested Caller turns flat name/value argument lists into SqlParams and
 * passes them to the command and query classes, each built on Connx of the given connection
 * string. The tests write rows through one connection and compare what each connection reads back.
 * They compare JSON text, so column names, their order and the string values must all match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;
using Newtonsoft.Json;
using Xunit;

namespace LorraTia.DataAccessAPI.Tests
{
    public partial class RelayFixture
    {
        public partial class Caller
        {
            /// <summary>
            /// Pairs consecutive arguments, with even indexes as names and odd indexes as values:
            /// six arguments give three SqlParams. An odd count drops the last element, because the
            /// range length is the count divided by two.
            /// </summary>
            private static List<SqlParams> Params(object[] namesAndValues) =>
                Enumerable.Range(0, namesAndValues.Length / 2).Select(i => new SqlParams { paramName = (string)namesAndValues[2 * i], paramValue = namesAndValues[2 * i + 1] }).ToList();

            /// <summary>An insert returning the new row's key column, as 018's services make it.</summary>
            public long Insert(string connectionString, string sql, string key, params object[] namesAndValues) =>
                (long)new DataAccessLayer.Commands.Common(Connx(connectionString)).InsertAbacusDB(sql, Params(namesAndValues), null, key);

            /// <summary>An insert with its table (013's TableMap) and each value's column, as 018's services make it.</summary>
            public long InsertInto(string connectionString, string table, string sql, string key, params object[] namesAndValues) =>
                Convert.ToInt64(new DataAccessLayer.Commands.Common(Connx(connectionString)).InsertAbacusDB(sql,
                    Params(namesAndValues).Select(p => { p.dbFieldName = p.paramName.TrimStart(':'); return p; }).ToList(), TableMap.GetTableMap(table), key));

            /// <summary>
            /// Each row comes back as a dictionary of column name to string, so numbers read back
            /// as text, as the 7 in the first test shows.
            /// </summary>
            public List<Dictionary<string, string>> Query(string connectionString, string sql, params object[] namesAndValues) =>
                new DataAccessLayer.Query.Common(Connx(connectionString)).QueryAbacusDB(sql, Params(namesAndValues));
        }
    }

    public partial class RelayTests
    {
        /// <summary>
        /// Writes two rows through the relay, each returning its key, then reads both by those
        /// keys.
        /// </summary>
        [Fact]
        public void RelayedWrites_AsEach029RequestMakesThem_AndReadsByKey_GiveWhatDirectGives()
        {
            // A user option (key column uniqueidentifier) and a usage count (a bigint, key pk), read back by their keys.
            long option = fx.Relay.Insert(RelayFixture.Relayed, "INSERT INTO lawworkstationoptions (userid, name, value) VALUES (:userid, :name, :value)", "uniqueidentifier",
                ":userid", "JD", ":name", "APISessionId", ":value", "s-1");
            // The count is passed as the long 7L; the read below expects it back as the text 7.
            long stat = fx.Relay.Insert(RelayFixture.Relayed, "INSERT INTO abstats (userid, optionid, count) VALUES (:userid, :optionid, :count)", "PK",
                ":userid", "JD", ":optionid", "W_MATTER", ":count", 7L);
            // Each key matches one row, so the cross join of the two tables gives exactly one row.
            const string byKeys = "SELECT o.value, s.count FROM lawworkstationoptions o, abstats s WHERE o.uniqueidentifier = :option AND s.pk = :stat";

            var relayed = fx.Relay.Query(RelayFixture.Relayed, byKeys, ":option", option, ":stat", stat);

            // Joining the two columns lets one assertion check both; Single also fails if the keys
            // matched no row or more than one.
            Assert.Equal("s-1 7", relayed.Single()["value"] + " " + relayed.Single()["count"]);
            // Runs the same query on the direct connection and compares the serialized lists,
            // which catches any difference in column names, their order or value text.
            Assert.Equal(JsonConvert.SerializeObject(fx.Relay.Query(RelayFixture.Direct, byKeys, ":option", option, ":stat", stat)), JsonConvert.SerializeObject(relayed));
        }

        /// <summary>
        /// Inserts the same user once per connection, then checks that the relayed insert stored
        /// the same adjusted values.
        /// </summary>
        [Fact]
        public void RelayedInsert_WithItsTable_FillsBlanksAndCutsLongText_AsDirectDoes()
        {
            // A portal user as 029 adds one: an access level longer than its column (10 characters), a blank fail count.
            const string sql = "INSERT INTO lawportalusers (id, access, passfailcount) VALUES (:id, :access, :passfailcount)";
            // The two inserts differ only in id, so each gets its own pk.
            long direct = fx.Relay.InsertInto(RelayFixture.Direct, "UserClient", sql, "pk", ":id", "direct", ":access", "1E87083EE575EF231E", ":passfailcount", "");
            long relayed = fx.Relay.InsertInto(RelayFixture.Relayed, "UserClient", sql, "pk", ":id", "relayed", ":access", "1E87083EE575EF231E", ":passfailcount", "");
            const string byKey = "SELECT access, passfailcount FROM lawportalusers WHERE pk = :pk";

            // The relayed row is read through the direct connection, so the check is on what the
            // relayed insert stored.
            var row = fx.Relay.Query(RelayFixture.Direct, byKey, ":pk", relayed).Single();

            // The eighteen-character access value comes back as its first ten characters, and the
            // empty fail count comes back as 0.
            Assert.Equal("1E87083EE5 0", row["access"] + " " + row["passfailcount"]);
            // The query selects only access and passfailcount, so the two rows' different pk and
            // id values don't affect the comparison; the relayed row is wrapped in an array to
            // match the list shape.
            Assert.Equal(JsonConvert.SerializeObject(fx.Relay.Query(RelayFixture.Direct, byKey, ":pk", direct)), JsonConvert.SerializeObject(new[] { row }));
        }
    }
}
