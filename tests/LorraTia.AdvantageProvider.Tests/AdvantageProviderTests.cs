/*
 * Builds, for each test, an Advantage data dictionary and a free table in a temp folder, then
 * checks what QueryDB, QueryDB2 and QueryFreeFile return from them. The dictionary holds a law1
 * table of seven columns and three rows, and the free table is lawsysini. xUnit creates a new
 * instance per test, so the constructor rebuilds both and Dispose deletes the folder after every
 * test. Run opens one connection per call and executes its statements in order, so each CREATE
 * comes before its INSERT.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Advantage.Data.Provider;
using Xunit;
using static LorraTia.AdvantageProvider.AdvantageFieldTypes;

namespace LorraTia.AdvantageProvider.Tests
{
    public class AdvantageProviderTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "lt_advantage_tests_" + Guid.NewGuid().ToString("N"));
        private readonly ConnectionInfo dictionary;
        private readonly ConnectionInfo freeTables;

        public AdvantageProviderTests()
        {
            Directory.CreateDirectory(dir);
            // The dictionary is opened through its abacus.add file; free tables are reached
            // through the folder itself with the free-table connection type.
            dictionary = new ConnectionInfo("2", "2", "CompanyName", "data source=" + Path.Combine(dir, "abacus.add") + "; User ID=AdsSys; Password=x; ServerType=remote; TableType=ADT;", 0);
            freeTables = new ConnectionInfo("2", "2", "CompanyName", "Data Source=" + dir + "/; ServerType=REMOTE;", 0, ConnxType.AdvantageTablesFreeTable);

            // Column order sets Field_Num and the field type sequence checked later. Active is NOT
            // NULL, so its column reports Field_Can_Be_Null false, and notes is never filled, so
            // it reads as DBNull.
            Run(dictionary.connectionString,
                "CREATE TABLE law1 (pk AUTOINC, [first name] CHAR(20), balance MONEY, opened DATE, active LOGICAL NOT NULL, visits SHORT, notes MEMO)",
                "INSERT INTO law1 ([first name], balance, opened, active, visits) VALUES ('Ann', 1.25, '2024-01-31', 1, 3), ('Bob', 12.5, '2024-02-01', 0, 4), ('Cy', 0, '2024-03-01', 1, 5)");
            // The value ' 1 ' is padded so the tests can see that it comes back trimmed to "1".
            Run(freeTables.connectionString,
                "CREATE TABLE lawsysini ([SECTION] CHAR(20), [KEY] CHAR(20), [VALUE] CHAR(40))",
                "INSERT INTO lawsysini VALUES ('AES', 'Enabled', ' 1 '), ('OLSync', 'LogActivity', 'T')");
        }

        private static void Run(string connectionString, params string[] statements)
        {
            using (var conn = new AdsConnection(connectionString))
            {
                conn.Open();
                foreach (string sql in statements)
                    new AdsCommand(sql, conn).ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void QueryDbPagesWithTopStartAtAndGivesAdvantageTypes()
        {
            // START AT is 1-based: ordered by pk the rows are Ann, Bob, Cy, so starting at row 2
            // and taking 2 gives Bob then Cy.
            List<Dictionary<string, object>> rows = new QueryDB(dictionary).ExecuteReader("select TOP 2 START AT 2 [first name], balance, opened, active, visits, notes from law1 order by pk");

            Assert.Equal(2, rows.Count);
            // CHAR(20) values come back padded to 20 characters, and MONEY, DATE, LOGICAL and
            // SHORT come back as decimal, DateTime, bool and short.
            Assert.Equal("Bob".PadRight(20), rows[0]["first name"]);
            Assert.Equal(12.5m, rows[0]["balance"]);
            Assert.Equal(new DateTime(2024, 2, 1), rows[0]["opened"]);
            Assert.Equal(false, rows[0]["active"]);
            Assert.Equal((short)4, rows[0]["visits"]);
            Assert.Equal(DBNull.Value, rows[0]["notes"]);
            Assert.Equal("Cy".PadRight(20), rows[1]["first name"]);
        }

        [Fact]
        public void QueryDbMapsSystemTablesAndColumnsOntoTheModels()
        {
            var query = new QueryDB(dictionary);
            var byName = new Parameters();
            byName.parameter.Add(new Parameters.Parameter { parameterName = "name", parameterValue = "law1" });
            // The parameter name is given without the colon that the SQL uses for :name.
            SystemTables table = Assert.Single(query.ExecuteReader<SystemTables>("select Name, Table_Primary_Key, Table_Relative_Path from system.tables where name=:name", byName));
            Assert.Equal("pk", table.Table_Primary_Key);

            var byParent = new Parameters();
            byParent.parameter.Add(new Parameters.Parameter { parameterName = "parent", parameterValue = "law1" });
            List<SystemColumns> columns = query.ExecuteReader<SystemColumns>("select * from system.columns where parent=:parent", byParent);
            // The expected types follow the CREATE TABLE column order, so the rows from
            // system.columns must come back in that order too.
            Assert.Equal(new[] { ADSFieldType.autoinc, ADSFieldType.stringType, ADSFieldType.moneyType, ADSFieldType.dateType, ADSFieldType.bitType, ADSFieldType.shortType, ADSFieldType.memoType }.Select(t => (int)t),
                columns.Select(c => (int)c.Field_Type));
            SystemColumns name = columns[1];
            // first name is field 2 because the autoinc pk is field 1.
            Assert.Equal(("first name", 2, 20, true), (name.Name, name.Field_Num, name.Field_Length, name.Field_Can_Be_Null));
            Assert.False(columns[4].Field_Can_Be_Null);

            // count(*) aliased as Field_Count maps onto SystemTable as a long; law1 has 3 rows and
            // 7 columns.
            Assert.Equal(3L, Assert.Single(query.ExecuteReader<SystemTable>("select count(*) as Field_Count from [law1]", new Parameters())).Field_Count);
            Assert.Equal(7, Convert.ToInt32(query.ExecuteReader("select count(*) as FIELD_COUNT from System.columns where Parent = 'law1'")[0]["FIELD_COUNT"]));
        }

        [Fact]
        public void QueryDbRefusesAModelWhoseColumnIsMissing()
        {
            // Selecting only pk leaves the SystemTables model's other columns with nothing to map
            // from, so the call fails with this generic message.
            var e = Assert.Throws<Exception>(() => new QueryDB(dictionary).ExecuteReader<SystemTables>("select pk from law1", new Parameters()));
            Assert.Equal("Error: unable to excute SQL statement or map results.", e.Message);
        }

        [Fact]
        public void QueryDb2ReadsRowsWithFieldMetadata()
        {
            // active = 1 keeps Ann and Cy, whose visits of 3 and 5 return as short.
            List<Dictionary<string, object>> rows = new QueryDB2(dictionary).ExecuteReader("select [first name], visits from law1 where active = 1 order by pk");
            Assert.Equal(new object[] { (short)3, (short)5 }, rows.Select(r => r["visits"]));
        }

        [Fact]
        public void QueryFreeFileReadsTheWholeTableTrimmedAndSingleResults()
        {
            var query = new QueryFreeFile(freeTables);

            List<Dictionary<string, object>> rows = query.QueryAbacusFreeFile("lawsysini");
            Assert.Equal(2, rows.Count);
            Assert.Equal("1", rows[0]["VALUE"]);
            Assert.Equal("LogActivity", rows[1]["KEY"]);

            // A query with one result returns it, one with no row returns null, and a missing
            // table throws an Exception that names it.
            Assert.Equal("1", query.SingleResultQuery("select Trim([VALUE]) from lawsysini where [SECTION] = 'AES' and [KEY] = 'Enabled'"));
            Assert.Null(query.SingleResultQuery("select [VALUE] from lawsysini where [SECTION] = 'none'"));
            var e = Assert.Throws<Exception>(() => query.QueryAbacusFreeFile("lawnosuch"));
            Assert.Equal("Error: unable to query ADS FreeFile in Reader: lawnosuch.", e.Message);
        }
    }
}
