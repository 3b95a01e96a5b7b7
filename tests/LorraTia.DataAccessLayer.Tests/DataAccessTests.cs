/*
 * Tests the data access layer's statement builders and command runners against the database that
 * CompanyDb supplies. The select tests map API field names to law1 columns through contactMap.
 * Each builds a SelectStmt, lets paging or filters add to it, then runs its SQL with its parameter
 * list and reads columns by name. The insert, update, delete, procedure and batch tests build
 * statements the same way and check stored rows with CompanyDb.Scalar. All tests share one
 * database, and some add, change or delete rows and tables. The expected rows therefore rest on
 * what the fixture provides and what each test touches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using LorraTia.DataAccessLayer.Query;
using Xunit;

namespace LorraTia.DataAccessLayer.Tests
{
    /// <summary>
    /// Plain model for mapUpdate; its property names are the keys looked up in contactMap.
    /// </summary>
    public class Contact
    {
        public string uid { get; set; }
        public string lastname { get; set; }
        public string firstname { get; set; }
    }

    public class DataAccessTests : IClassFixture<CompanyDb>
    {
        /// <summary>
        /// Maps API field names to law1 column names. contactClass has no Contact property and
        /// appears here only in filters.
        /// </summary>
        static readonly Dictionary<string, string> contactMap = new Dictionary<string, string>
            { { "uid", "u_id" }, { "lastname", "last" }, { "firstname", "first" }, { "contactClass", "class" } };

        /// <summary>
        /// Connection to the fixture's database, used by every test in the class.
        /// </summary>
        readonly ConnectionInfo ci = CompanyDb.Connection();

        /// <summary>The contacts' last names that a select narrowed by ProcessPaging returns.</summary>
        IEnumerable<string> LastNamesProcessPaged(Paging paging)
        {
            // Builds a base select on the Contact table with no paging. ProcessPaging then adds
            // filters and sorting to the same statement, and only the last column is read back.
            SelectStmt sql = SelectGenerateWithPaging.mapSelect(contactMap, TableMap.GetTableMap("Contact"), "last", null);
            SelectGenerateWithPaging.ProcessPaging(sql, contactMap, TableMap.GetTableMap("Contact"), null, paging);
            return new Query.Common(ci).QueryAbacusDB(sql.GetSQL(), sql.paramList).Select(r => r["last"]);
        }

        [Fact]
        public void PagedSelectWithComplexFilter()
        {
            // Three contacts have class cli. Sorted by last name they are Adams, Brown and Davis,
            // so page 2 at one record a page is Brown.
            var paging = new Paging
            {
                pageNum = 2, recordsPerPage = 1, sortField = "lastname",
                complexFilters = new List<complexFilter> { new complexFilter { fieldName = "contactClass", operation = "=", filterValue = "cli" } }
            };
            SelectStmt sql = SelectGenerateWithPaging.mapSelect(contactMap, TableMap.GetTableMap("Contact"), "last", null, "", paging);
            var rows = new Query.Common(ci).QueryAbacusDB(sql.GetSQL(), sql.paramList);

            Assert.Equal("Brown", rows.Single()["last"]);
            // The count query is built from the same statement and reuses its parameters, so it
            // counts all 3 matches regardless of the page.
            Assert.Equal(3, new Query.Common(ci).ScalarQueryAbacusDB<int>(SelectGenerateWithPaging.GetRecordCount(sql).GetSQL(), sql.paramList));
        }

        [Fact]
        public void ProcessPagingJoinsFiltersWithTheirConnector()
        {
            var paging = new Paging
            {
                sortField = "lastname",
                complexFilters = new List<complexFilter> {
                    new complexFilter { fieldName = "contactClass", operation = "=", filterValue = "cli" },
                    new complexFilter { fieldName = "lastname", operation = "NOTLIKE", filterValue = "dam", connector = "AND" } }
            };
            // cli AND a last name not containing dam removes Adams, leaving Brown and Davis.
            Assert.Equal(new[] { "Brown", "Davis" }, LastNamesProcessPaged(paging));
        }

        [Fact]
        public void ProcessPagingKeepsBothValuesOfAFieldFilteredTwice()
        {
            var paging = new Paging
            {
                sortField = "lastname",
                complexFilters = new List<complexFilter> {
                    new complexFilter { fieldName = "lastname", operation = ">=", filterValue = "b" },
                    new complexFilter { fieldName = "lastname", operation = "<", filterValue = "c", connector = "AND" } }
            };
            // Both bounds on lastname stay as separate parameters: >= b and < c leaves only Brown.
            Assert.Equal("Brown", LastNamesProcessPaged(paging).Single());
        }

        [Fact]
        public void ProcessPagingTakesAFilterWithNoValueAsABlankTest()
        {
            Func<string, Paging> blankFirstName = op => new Paging
            {
                sortField = "lastname",
                complexFilters = new List<complexFilter> {
                    new complexFilter { fieldName = "contactClass", operation = "=", filterValue = "cli" },
                    new complexFilter { fieldName = "firstname", operation = op, filterValue = null, connector = "AND" } }
            };
            // A null value acts as a blank test. Every cli contact has a non-blank first name, so
            // all pass <> and none passes =.
            Assert.Equal(new[] { "Adams", "Brown", "Davis" }, LastNamesProcessPaged(blankFirstName("<>")));
            Assert.Empty(LastNamesProcessPaged(blankFirstName("=")));
        }

        [Fact]
        public void ViewPagingTakesAFilterWithNoValueAsABlankTest()
        {
            // This row has no first name, so it is the one a blank test on firstname should find.
            CompanyDb.Scalar("INSERT INTO law1 (u_id, id, last, class) VALUES ('AB00105', 'C5', 'Evans', 'VEN')");
            Func<object, IEnumerable<string>> blankFirstName = value =>
            {
                var view = new ViewSql { Tables = new List<ViewSql.Table> { new ViewSql.Table { isMainTable = true, CurrentTable = TableMap.GetTableMap("Contact"),
                    Fields = new List<ViewSql.Table.Field> { new ViewSql.Table.Field { FieldName = "lastname", DBFieldName = "last" }, new ViewSql.Table.Field { FieldName = "firstname", DBFieldName = "first" } } } } };
                var sql = new SelectStmtV3();
                // The V3 builders run in order, select then from then paging, each adding to the
                // same statement.
                SelectGenerateWithPagingV3.GenerateSelect(sql, view, true);
                SelectGenerateWithPagingV3.GenerateFrom(sql, view);
                SelectGenerateWithPagingV3.GeneratePaging(sql, view, new Paging { complexFilters = new List<complexFilter> { new complexFilter { fieldName = "firstname", operation = "=", filterValue = value } } });
                return new Query.Common(ci).QueryAbacusDB(sql.GetSQL(), sql.paramList).Select(r => r["lastname"]);
            };
            // Null and the empty string both act as a blank test and find the same row.
            Assert.Equal("Evans", blankFirstName(null).Single());
            Assert.Equal("Evans", blankFirstName("").Single());
        }

        [Fact]
        public void UnknownFilterFieldIsRefused()
        {
            var paging = new Paging { complexFilters = new List<complexFilter> { new complexFilter { fieldName = "nosuch", operation = "=", filterValue = "x" } } };
            // An unknown field name is refused while the select is built, before any SQL runs.
            var ex = Assert.Throws<ArgumentException>(() => SelectGenerateWithPaging.mapSelect(contactMap, TableMap.GetTableMap("Contact"), "last", null, "", paging));
            Assert.Contains("Invalid Filter Field", ex.Message);
        }

        [Fact]
        public void MatterInsertSetsUidAndFillsSisterTable()
        {
            var map = new Dictionary<string, string> { { "uid", "u_id" }, { "pk", "pk" }, { "matter", "matter" }, { "caseNum", "casenum" }, { "docket", "docket" } };
            // uid "new" asks for a generated uid; docket is expected to end up in law3_ab1.
            var vm = new Dictionary<string, object> { { "uid", "new" }, { "matter", "Smith v Jones" }, { "caseNum", "M-1" }, { "docket", "D-77" } };
            TableProperties matter = TableMap.GetTableMap("Matter");

            var list = new List<InsertStmt_wSisterTables> { new InsertStmt_wSisterTables
                { tableProperties = matter, insertStmt = InsertGenerate.mapPatchInsert(vm, map, matter, ci, "new", "uid"), PkName = "pk", IsMain = true } };
            list.AddRange(InsertGenerate.mapPatchInsert_SisterTables(vm, map, matter, ci, null, "pk"));
            // U_ID3 in lawsys is the counter used; the returned uid AB00001 goes with that counter
            // now reading 1.
            string uid = new Commands.Common(ci).InsertAbacusDBAndSetUid_Sis(list, "U_ID3");

            Assert.Equal("AB00001", uid);
            Assert.Equal(1L, Convert.ToInt64(CompanyDb.Scalar("SELECT u_id3 FROM lawsys")));
            Assert.Equal("D-77", CompanyDb.Scalar("SELECT s.docket FROM law3 m JOIN law3_ab1 s ON s.fk_ab1 = m.pk WHERE m.u_id = 'AB00001' AND m.casenum = 'M-1'"));
        }

        [Fact]
        public void PatchUpdateReachesALaterSisterTable()
        {
            CompanyDb.Scalar(@"CREATE TABLE lawx (pk bigserial PRIMARY KEY, name varchar(20));
                CREATE TABLE lawx_ab1 (pk_ab1 bigserial PRIMARY KEY, fk_ab1 bigint, docket varchar(20));
                CREATE TABLE lawx_ab2 (pk_ab2 bigserial PRIMARY KEY, fk_ab2 bigint, court varchar(20));
                INSERT INTO lawx (name) VALUES ('X'); INSERT INTO lawx_ab1 (fk_ab1) VALUES (1); INSERT INTO lawx_ab2 (fk_ab2) VALUES (1);");
            var map = new Dictionary<string, string> { { "pk", "pk" }, { "name", "name" }, { "court", "court" } };
            var vm = new Dictionary<string, object> { { "pk", 1L }, { "name", "Y" }, { "court", "Kings" } };
            // Table properties are built by hand with sister tables allowed, so lawx_ab1 and
            // lawx_ab2 are both candidates.
            var lawx = new TableProperties { DBTableName = "lawx", DBTableAlias = "lawx", canHaveSisterTables = true };

            var list = new List<UpdateStmt_wSisterTables> { new UpdateStmt_wSisterTables
                { tableProperties = lawx, updateStmt = UpdateGenerate.mapPatchUpdate(vm, map, lawx, ci, 1L, "pk"), PkName = "pk", IsMain = true } };
            // court exists only in lawx_ab2, so the update must reach past the first sister table
            // to place it.
            list.AddRange(UpdateGenerate.mapPatchUpdate_SisterTables(vm, map, lawx, ci, 1L, "pk"));

            Assert.True(new Commands.Common(ci).UpdateAbacusDBwParams_Sis(list));
            Assert.Equal("Kings", CompanyDb.Scalar("SELECT court FROM lawx_ab2 WHERE fk_ab2 = 1"));
            list[0].PkName = "None"; // no returning clause: the row count decides
            Assert.True(new Commands.Common(ci).UpdateAbacusDBwParams_Sis(list));
        }

        [Fact]
        public void EventInsertGetsRecordNumberFromProcedure()
        {
            var map = new Dictionary<string, string> { { "uid", "u_id" }, { "what", "what" }, { "when", "abwhen" } };
            var vm = new Dictionary<string, object> { { "uid", "new" }, { "what", "Hearing" }, { "when", new DateTime(2026, 3, 1, 9, 0, 0) } };
            TableProperties ev = TableMap.GetTableMap("Event");
            InsertStmt ins = InsertGenerate.mapPatchInsert(vm, map, ev, ci, "new", "uid");
            var cmd = new Commands.Common(ci);

            // Events take their uid from the U_ID2 counter instead.
            string uid = cmd.InsertAbacusDBAndSetUid(ins.GetSQL(), ins.paramList, "U_ID2", ev);
            // The procedure takes the new uid and returns the record number it gave the event,
            // under vttnum.
            var rno = cmd.QueryAbacusSP("sp_WebAPI_AssignEventRecordNumber", new List<SqlParams> { new SqlParams { paramName = "EventUid", paramValue = uid } }).Single();

            Assert.Equal("AB00001", uid);
            Assert.Equal("1", rno["vttnum"]);
            // The same number is written to the event's rno column.
            Assert.Equal(1L, Convert.ToInt64(CompanyDb.Scalar("SELECT rno FROM law2 WHERE u_id = 'AB00001' AND what = 'Hearing'")));
        }

        [Fact]
        public void ProcedureWithoutParametersReturnsItsRows()
        {
            // The procedure returns its rows through an INOUT refcursor; QueryAbacusSP still reads
            // them with an empty parameter list.
            CompanyDb.Scalar("CREATE PROCEDURE sp_test_lawsys(INOUT result refcursor) LANGUAGE plpgsql AS $$ BEGIN OPEN result FOR SELECT myudn FROM lawsys; END $$");
            Assert.Equal("AB", new Commands.Common(ci).QueryAbacusSP("sp_test_lawsys", new List<SqlParams>()).Single()["myudn"]);
        }

        [Fact]
        public void UpdateCutsTextToColumnLength()
        {
            var orig = new Contact { uid = "AB00102", lastname = "Brown", firstname = "Bob" };
            // 45 characters, for a column that holds 40.
            var changed = new Contact { uid = "AB00102", lastname = "Brown", firstname = new string('x', 45) };
            UpdateStmt upd = UpdateGenerate.mapUpdate(changed, orig, contactMap, TableMap.GetTableMap("Contact"), "AB00102");

            Assert.True(new Commands.Common(ci).UpdateAbacusDBwParams(upd.GetSQL(), upd.paramList, TableMap.GetTableMap("Contact")));
            // The text is cut to its first 40 characters rather than refused.
            Assert.Equal(new string('x', 40), CompanyDb.Scalar("SELECT first FROM law1 WHERE u_id = 'AB00102'"));
        }

        [Fact]
        public void DeleteRemovesRowAndRefusesZeroId()
        {
            var cmd = new Commands.Common(ci);
            // An id of zero is refused with an exception before any delete runs.
            var ex = Assert.Throws<ArgumentException>(() => cmd.DeleteFromAbacusDB("DELETE FROM law1 WHERE u_id = :uid", "0"));
            Assert.Contains("cannot be zero", ex.Message);

            DeleteStmt del = DeleteGenerate.mapDelete(contactMap, TableMap.GetTableMap("Contact"), "AB00103");
            Assert.True(cmd.DeleteFromAbacusDBwParams(del.GetSQL(), del.paramList, TableMap.GetTableMap("Contact")));
            Assert.Equal(0L, CompanyDb.Scalar("SELECT count(*) FROM law1 WHERE u_id = 'AB00103'"));
        }

        [Fact]
        public void BatchFailingHalfWayLeavesNothing()
        {
            var batch = new BatchSqlStatements();
            // Statements are named, and each one's rows come back under its name, here ins.
            batch.sqlList.Add(new SqlStatement("INSERT INTO lawcodes (code, codetype) VALUES (:code, 'BATCH') RETURNING code",
                new List<SqlParams> { new SqlParams { paramName = ":code", paramValue = "B1" } }, "ins"));
            // Fails on an unknown column after the insert has run.
            batch.sqlList.Add(new SqlStatement("SELECT nosuchcolumn FROM lawcodes", null, "bad"));

            Assert.ThrowsAny<Exception>(() => new Query.Common(ci).QueryAbacusDB_Batch(batch));
            // The failure undoes the earlier insert, so no BATCH row remains.
            Assert.Equal(0L, CompanyDb.Scalar("SELECT count(*) FROM lawcodes WHERE codetype = 'BATCH'"));

            batch.sqlList.RemoveAt(1);
            // Without the failing statement the insert runs, and its RETURNING row is found under
            // ins.
            Assert.Equal("B1", new Query.Common(ci).QueryAbacusDB_Batch(batch)["ins"].Single()["code"]);
        }

        [Fact]
        public void DatabaseTimeStampIsRead()
        {
            // Reads the server's time stamp; the test checks only that utc, local and offset are
            // filled.
            TimeStampModel ts = new ManageTimeStamp().GetDatabaseTimeStamp(ci);
            Assert.NotNull(ts.utc);
            Assert.NotNull(ts.local);
            Assert.NotNull(ts.offset);
        }
    }
}
