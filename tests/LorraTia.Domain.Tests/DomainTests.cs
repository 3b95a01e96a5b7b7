/*
 * Exercises the domain layer's services, validators and cache against the database that CompanyDb
 * builds. Each test takes its own user from CompanyDb.User() and changes restrictions, time zone
 * fields or company settings only where its case needs them. Because the fixture is built once for
 * the class, all tests share one database and its seed. Most tests read the seeded rows and
 * compare against known counts and keys. The zip tests add rows of their own and read them back by
 * the pk the save returned.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.Common.Models.UserInfo;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using LorraTia.Domain.AuditTrail.Service;
using LorraTia.Domain.Contact.Model;
using LorraTia.Domain.Contact.Service;
using LorraTia.Domain.Matter.Model;
using LorraTia.Domain.Contact.Validate;
using LorraTia.Domain.CustomTable.Validate;
using LorraTia.Domain.Document.Service;
using LorraTia.Domain.LawNote.Service;
using LorraTia.Domain.LawCode.Service;
using LorraTia.Domain.LawDict.Validate;
using LorraTia.Domain.Matter.Service;
using LorraTia.Domain.Matter.Validate;
using LorraTia.Domain.Setting.Service;
using LorraTia.Domain.Zip.Model;
using LorraTia.Domain.Zip.Service;
using LorraTia.Domain.Zip.Validate;
using Xunit;

namespace LorraTia.Domain.Tests
{
    /// <summary>
    /// IClassFixture makes xUnit run the CompanyDb constructor before the first test here; the
    /// instance itself isn't kept, since the tests only call the static User().
    /// </summary>
    public class DomainTests : IClassFixture<CompanyDb>
    {
        [Fact]
        public void ZipIsSavedReadUpdatedAndDeleted()
        {
            var uvm = CompanyDb.User();
            var zips = new ManageZips();
            // SaveZip without a pk inserts the row and returns the saved model, whose new pk the
            // rest of the test keys on.
            ZipModel saved = zips.SaveZip(uvm, new ZipModel { zipCode = "02101", city = "Boston", state = "MA" }, new JSResponse<ZipModel>());

            ZipModel read = zips.GetZipByPK(uvm, saved.pk);
            Assert.Equal("Boston", read.city);

            read.city = "Cambridge";
            // The overload taking a pk updates that row, and the returned city shows the change
            // took.
            Assert.Equal("Cambridge", zips.SaveZip(uvm, saved.pk, read, new JSResponse<ZipModel>()).city);
            // Single proves the update changed the row in place and didn't add a second row with
            // the same code.
            Assert.Single(zips.GetZipsByCode(uvm, "02101"));

            Assert.True(zips.DeleteZip(uvm, saved.pk));
            // After a delete, the lookup by pk returns null instead of throwing.
            Assert.Null(zips.GetZipByPK(uvm, saved.pk));
        }

        [Fact]
        public void ZipUpdateIsKeyedOnThePkGiven()
        {
            var uvm = CompanyDb.User();
            var zips = new ManageZips();
            ZipModel saved = zips.SaveZip(uvm, new ZipModel { zipCode = "01970", city = "Salem", state = "MA" }, new JSResponse<ZipModel>());

            // The model sent carries no pk of its own.
            zips.SaveZip(uvm, saved.pk, new ZipModel { zipCode = "01970", city = "Salem Willows", state = "MA" }, new JSResponse<ZipModel>());

            // Reading back by pk shows the row changed is the one named by the argument, since the
            // model sent had no pk to match on.
            Assert.Equal("Salem Willows", zips.GetZipByPK(uvm, saved.pk).city);
        }

        [Fact]
        public void UnknownZipIsRefused()
        {
            var jsr = new JSResponse<ZipModel>();
            // The check fails for a code with no row, and the error is filed under the field name
            // passed in, zip.
            Assert.False(new ValidateZip().ZipSuppliedAndExists(CompanyDb.User(), "zip", "99999", jsr));
            Assert.False(jsr.success);
            Assert.True(jsr.error.ContainsKey("zip"));
        }

        [Fact]
        public void ContactListIsPagedAndNarrowedByTheUsersRestriction()
        {
            var uvm = CompanyDb.User();
            // The restriction is raw SQL over the NAMES alias; three seeded law1 rows are CLI and
            // one is VEN.
            uvm.restrictions.contactRestrictionSQL = "(NAMES.class = 'CLI')";
            // With two rows per page sorted by last name ascending, page one holds the first two
            // of the three CLI surnames, and the service writes the total, 3, back into this
            // Paging.
            var paging = new Paging { pageNum = 1, recordsPerPage = 2, sortField = "lastname", sortFieldAsc = "ASC" };

            List<Dictionary<string, string>> page = new ManageContactClientPortalViewModel()
                .GetContactClientPortalViewModelwMultiTablePaging(uvm, paging, new JSResponse<List<Dictionary<string, string>>>());

            Assert.Equal(new[] { "Adams", "Brown" }, page.Select(r => r["lastname"]));
            Assert.Equal(3, paging.totalRecordCount);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ContactListTakesACombinedNameAndATimestampFilterInEitherOrder(bool nameFirst)
        {
            // The LIKE on ann matches only C1; the stamp bound lies far in the future, so it keeps
            // every row.
            var name = new complexFilter { fieldName = "calcFirstNameLastName", operation = "LIKE", filterValue = "ann", connector = "AND" };
            var stamp = new complexFilter { fieldName = "calcTimeStampUTC", operation = "<", filterValue = "2100-01-01", connector = "AND" };
            // Running both orders checks that joining the filters doesn't depend on which one
            // comes first.
            var paging = new Paging { pageNum = 1, recordsPerPage = 5, sortField = "lastname", sortFieldAsc = "ASC",
                complexFilters = nameFirst ? new List<complexFilter> { name, stamp } : new List<complexFilter> { stamp, name } };

            List<Dictionary<string, string>> page = new ManageContactClientPortalViewModel()
                .GetContactClientPortalViewModelwMultiTablePaging(CompanyDb.User(), paging, new JSResponse<List<Dictionary<string, string>>>());

            Assert.Equal(new[] { "Adams" }, page.Select(r => r["lastname"]));
        }

        [Theory]
        [InlineData("not a date", "2100-01-01")]
        [InlineData("2000-01-01", "not a date")]
        public void ContactUidsV3FindNothingForATimestampThatIsNoDate(string from, string to)
        {
            var uvm = CompanyDb.User();
            // A nonzero offset makes the V3 query convert stamps; a filter side that isn't a date
            // must yield an empty list, not an exception.
            uvm.userCompany.TimeZoneOffset_DbToUTC = 300;
            var paging = new Paging { pageNum = 1, recordsPerPage = 5, sortField = "lastname", sortFieldAsc = "ASC", complexFilters = new List<complexFilter>
                { new complexFilter { fieldName = "calcTimeStampUTC", operation = "BETWEEN", filterValue = from, filterValue2 = to, connector = "AND" } } };

            Assert.Empty(new ManageContactClientPortalViewModelV3().GeContactUidsV3(uvm, paging, new JSResponse<List<Dictionary<string, string>>>()));
        }

        [Fact]
        public void LawCodesTakeALowerAndAnUpperTimestampBound()
        {
            // Both filters apply to the same field, and only LIT's stamp lies between the bounds
            // while OLD's is older, so the single result shows the two bounds are combined with
            // AND.
            var paging = new Paging { pageNum = 1, recordsPerPage = 5, sortField = "code", sortFieldAsc = "ASC", complexFilters = new List<complexFilter> {
                new complexFilter { fieldName = "calcTimeStampUTC", operation = ">=", filterValue = "2026-01-01", connector = "AND" },
                new complexFilter { fieldName = "calcTimeStampUTC", operation = "<=", filterValue = "2026-12-31", connector = "AND" } } };

            Assert.Equal(new[] { "LIT" }, new ManageLawCodeClientPortalViewModel().GetLawCodeViewModel(CompanyDb.User(), paging).Select(c => c["code"]));
        }

        [Fact]
        public void ContactUpdateWithoutNameAndNumberReportsBoth()
        {
            var jsr = new JSResponse<ContactModel>();

            // Empty first name, last name and contact number each give an error key; both keys
            // being present shows validation doesn't stop at the first failure.
            Assert.False(new ValidateContact().ValidateContactSave_Update(CompanyDb.User(), new ContactModel { contactClass = "CLI", active = true, firstname = "", lastname = "", contactNum = "" }, jsr));
            Assert.True(jsr.error.ContainsKey("contactName"));
            Assert.True(jsr.error.ContainsKey("clientNum"));
        }

        [Fact]
        public void DocumentPathsKeepTheSeparatorAfterTheShare()
        {
            var docs = new ManageDocuments();
            var uvm = CompanyDb.User();

            // The seeded path starts with the {Abacus}\Docs token and the configured root ends in
            // a backslash; the expected value shows the token giving way to the root with exactly
            // one separator before M1, both for the full list (null filter) and for the name
            // search.
            Assert.Equal(@"\\docs.example\Abacus\Docs\M1\Letter.docx", docs.GetDocuments(uvm, null).Single().fullPath);
            Assert.Equal(@"\\docs.example\Abacus\Docs\M1\Letter.docx", docs.GetDocumentsByDocName(uvm, "Letter").Single().fullPath);
        }

        [Fact]
        public void EthicalWallHidesMattersWalledFromTheUser()
        {
            var uvm = CompanyDb.User();
            // The wall ProcessEthicalWall builds for user 7 with no groups.
            uvm.restrictions.ethicalWallMatterRestrictionSQL = " ( POSITION( ' U7 ' IN CONCAT(' ' , MATTERS.EWAXS , ' ') ) > 0 OR "
                + " POSITION( ' <> ' IN CONCAT(' ' , MATTERS.EWAXS , ' ') ) > 0  OR COALESCE(MATTERS.U_ID, '')=''  ) ";

            // Each ewaxs is padded with spaces and searched for the padded tokens, so a token
            // can't match inside a longer one: M1 holds U7 and M3 holds <>, while M2 holds only G9
            // and is hidden; OrderBy removes any dependence on the service's row order.
            var matters = new ManageMatters().GetMatters(uvm, null).Select(m => m.caseNum).OrderBy(c => c);

            Assert.Equal(new[] { "M1", "M3" }, matters);
        }

        [Theory]
        [InlineData(">", "2026-06-01 16:00", null)]
        [InlineData("BETWEEN", "2026-06-01 16:00", "2026-06-01 18:00")]
        public void AccountingAuditTrailTakesAUtcTimeFilter(string operation, string from, string to)
        {
            var uvm = CompanyDb.User();
            // With a nonzero offset set, both a one-sided and a BETWEEN filter on the UTC stamp
            // must still let the single seeded law1 audit row through.
            uvm.userCompany.TimeZoneOffset_DbToUTC = 300;
            var paging = new Paging { pageNum = 1, recordsPerPage = 5, complexFilters = new List<complexFilter>
                { new complexFilter { fieldName = "calcTimeStampUTC", operation = operation, filterValue = from, filterValue2 = to } } };

            Assert.Equal("law1", new ManageAuditTrails().GetAuditTrailsAcctg(uvm, paging).Single().tableAffected);
        }

        [Fact]
        public void UnrestrictedCaseNumLookupFindsAWalledMatter()
        {
            var uvm = CompanyDb.User();
            // This wall admits only matters listing U7, which excludes M2; the no-restrictions
            // lookup must return M2 anyway, and the null-conditional turns a missing row into a
            // failed equality instead of an exception.
            uvm.restrictions.ethicalWallMatterRestrictionSQL = " ( POSITION( ' U7 ' IN CONCAT(' ' , MATTERS.EWAXS , ' ') ) > 0 ) ";

            var matter = new ManageMatterClientPortalViewModelV3().GetMatterClientPortalViewModelByCasenum_NoRestrictionsV3(uvm, "M2", new JSResponse<Dictionary<string, string>>());

            Assert.Equal("M2", matter?["caseNum"]);
        }

        [Fact]
        public void AccountingMatterRowsAreMapped()
        {
            // Builds one row keyed by every database column the map names, each valued 1, so any
            // column the mapper reads is present; matterNumber must then come through as that 1.
            var row = MatterActgModelMap.MatterActgModelMapToLorraTiaDB.Values.ToDictionary(c => c, c => "1");

            Assert.Equal("1", MatterActgModelMap.mapDBToMatterActgModel(new List<Dictionary<string, string>> { row }).Single().matterNumber);
        }

        [Fact]
        public void MatterListTakesATimeStampFilter()
        {
            // A far-future upper bound on the stamp keeps all three seeded matters, returned in
            // caseNum order.
            var paging = new Paging { pageNum = 1, recordsPerPage = 10, sortField = "caseNum", sortFieldAsc = "ASC",
                complexFilters = new List<complexFilter> { new complexFilter { fieldName = "calcTimeStampUTC", operation = "<", filterValue = "2100-01-01", connector = "AND" } } };

            var page = new ManageMatterClientPortalViewModel().GetMatterClientPortalViewModel(CompanyDb.User(), paging, new JSResponse<List<Dictionary<string, string>>>());

            Assert.Equal(new[] { "M1", "M2", "M3" }, page.Select(r => r["caseNum"]));
        }

        [Fact]
        public void MatterSearchByContactFindsMattersBeyondTheFirstPage()
        {
            // A factory gives each call its own Paging, because the services write the total back
            // into the object they receive.
            Func<Paging> page1 = () => new Paging { pageNum = 1, recordsPerPage = 1, sortField = "caseNum", sortFieldAsc = "ASC" };
            var paging = page1();

            // The name davis matches only C4, which reaches M3 through the law9 row linking
            // AB00104 to AB00303; with one record per page, one result and a total of 1 show the
            // paging counts matters found.
            Assert.Equal("M3", new ManageMatterViewModelsV3().GetMatterViewModelByNameV3(CompanyDb.User(), "davis", paging).Single().matter.caseNum);
            Assert.Equal(1, paging.totalRecordCount);
            // The same M3 must come back from the lookup by contact u_id and from both the V3 and
            // the older name and u_id searches.
            Assert.Equal("M3", new ManageMatterViewModelsV3().GetMatterViewModelByContactUIDV3(CompanyDb.User(), "AB00104", page1()).Single().matter.caseNum);
            Assert.Equal("M3", new ManageMatterViewModels().GetMatterViewModelByName(CompanyDb.User(), "davis", page1()).Single().matter.caseNum);
            Assert.Equal("M3", new ManageMatterViewModels().GetMatterViewModelByContactUID(CompanyDb.User(), "AB00104", page1()).Single().matter.caseNum);
        }

        [Fact]
        public void NotesTakeAFilterOnTheContactsName()
        {
            var uvm = CompanyDb.User();
            // The note query is given a UTC time zone; of the two seeded notes, one belongs to C1
            // and one to C2, so the name filter keeps only C1's.
            uvm.userCompany.TimeZone = "UTC";
            var paging = new Paging { pageNum = 1, recordsPerPage = 5, complexFilters = new List<complexFilter> { new complexFilter { fieldName = "calcFirstNameLastName", operation = "LIKE", filterValue = "ann", connector = "AND" },
                new complexFilter { fieldName = "calcTimeStampUTC", operation = "<", filterValue = "2100-01-01", connector = "AND" } } };

            Assert.Equal("Call Ann", new ManageLawNoteClientPortalViewModel().GetLawNoteClientPortalViewModelwMultiTablePaging(uvm, paging).Single()["note"]);
        }

        [Fact]
        public void TakenCaseNumberBecomesTheNextFreeOneWithoutTheIncrementSetting()
        {
            var matter = new MatterModel { caseNum = "M1" };

            // Runs on the thread pool with a 30 second wait, so a check that never returns fails
            // the test instead of blocking the run.
            var check = Task.Run(() => new ValidateMatter().CaseNumSuppliedAndForcedToBeUnique(CompanyDb.User(), matter, new JSResponse<MatterModel>()));

            Assert.True(check.Wait(TimeSpan.FromSeconds(30)));
            // M1 is taken by the seed, so the validator rewrites the model's caseNum to M1.1, the
            // first suffixed number free.
            Assert.Equal("M1.1", matter.caseNum);
        }
    

        [Fact]
        public void CachedUsersAreListedAfterAnOnPremiseSignInWithoutItsSettings()
        {
            var company = CompanyDb.User().userCompany;
            // Makes the company look like an on-premise sign-in: loginClientId is App.LOPI's name,
            // there is no connection string, and host and database name are given separately.
            company.loginClientId = App.LOPI.Name;
            company.connectionString = null;
            company.dbhost = "127.0.0.1";
            company.dbname = "lt_domain_tests";
            // Stores the thyme4 app setting that the cached lookup reads when it builds its own
            // connection.
            AppSettingsStore.Instance.AddSetting("thyme4", "postgres");

            // A web user that doesn't exist yields null, and no entry is cached under the key made
            // of web user id, company id and host name.
            Assert.Null(MemoryCache.Instance.getUserViewModelByWebUserId("onprem", "1", false, company));
            Assert.DoesNotContain(MemoryCache.Instance.AllUVMs(), entry => entry.ContainsKey("UserViewModelByWebUserId|onprem|1|test.example"));
        }

        [Fact]
        public void CustomTableInsertFindsTheContactIdUnderALowerCaseKey()
        {
            IDictionary<string, object> row = new ExpandoObject();
            // The contact id is stored under the lower-case key id, and the insert check for
            // _cases must find C1 there and pass.
            row["id"] = "C1";

            Assert.True(new ValidateCustomTable().ValidateCustomTableSaveInsert(CompanyDb.User(), row, "_cases", new JSResponse<string>()));
        }

        [Fact]
        public void ListBoxRuleTakesOneOfItsListedCodesOnly()
        {
            // Each list entry is a code followed by its label in parentheses; B is listed and C
            // isn't.
            const string rule = "ListBox('A(Alpha)','B(Beta)')";

            Assert.True(new ValidateLawDict().IsValidated(CompanyDb.User(), "U_KIND", rule, "", "", "B", new Dictionary<string, string>(), new JSResponse<string>()));
            Assert.False(new ValidateLawDict().IsValidated(CompanyDb.User(), "U_KIND", rule, "", "", "C", new Dictionary<string, string>(), new JSResponse<string>()));
        }

        [Fact]
        public void SignInTakesTheRightPasswordAndRefusesAWrongOne()
        {
            var uvm = CompanyDb.User();
            // The CompanyInfo reuses the fixture's connection string and schema, so the check
            // reads the seeded lawusers row.
            var company = new CompanyInfo { CompanyId = "1", connectionString = uvm.userCompany.connectionString, dbschema = "firm1" };
            string error;

            uvm.user.webUserID = "ann";
            // The wrong password runs first, so it returns null and the error text reports attempt
            // 1.
            Assert.Null(new ManageUserViewModels().CheckPassword(uvm, company, "wrong-pass", out error));
            Assert.StartsWith("Error: Incorrect password for account ann. Attempt 1.", error);

            // The right password returns the user built from the lawusers row, with the password
            // masked in the result.
            UserViewModel signedIn = new ManageUserViewModels().CheckPassword(uvm, company, "right-pass", out error);
            Assert.Equal("ANN", signedIn.user.appOperator);
            Assert.Equal("*****", signedIn.user.webPassword);
        }
    }
}
