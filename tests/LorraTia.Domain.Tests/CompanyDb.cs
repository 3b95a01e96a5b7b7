/*
 * Builds a fresh PostgreSQL database for the domain tests and hands out a user view model bound to
 * it. xUnit runs the constructor once for a test class that declares this type as a class fixture.
 * It first connects to the postgres maintenance database to end other sessions on the test
 * database, drop it and create it again. It then connects to the new database, creates schema
 * firm1, runs tables.sql and then functions.sql, and inserts a small fixed data set. User() builds
 * a view model whose connection string points at the same server, database and schema, so it only
 * finds data once the constructor has run.
 */
using System;
using System.IO;
using LorraTia.Domain.User.Model;
using Npgsql;

namespace LorraTia.Domain.Tests
{
    /// <summary>
    /// The company database of these tests (lt_domain_tests, schema firm1), made once per run from
    /// 013's sql/ files, with a few contacts and matters; and the signed-in user that reads it.
    /// </summary>
    public class CompanyDb
    {
        /// <summary>
        /// The one name used by the terminate, drop and create steps and by the connection string
        /// in User(), which keeps them in step.
        /// </summary>
        private const string Db = "lt_domain_tests";
        /// <summary>
        /// Only the port comes from the environment: PGPORT if set, else 5432. The string ends in a
        /// semicolon because every use appends a Database= pair to it.
        /// </summary>
        private static readonly string Server = "Host=127.0.0.1;Port=" + (Environment.GetEnvironmentVariable("PGPORT") ?? "5432") + ";Username=postgres;Password=postgres;";

        public CompanyDb()
        {
            // The maintenance database is used because a database can't be dropped by a session
            // connected to it.
            using (var conn = new NpgsqlConnection(Server + "Database=postgres"))
            {
                conn.Open();
                // Ends every other backend still attached to the test database, such as pooled
                // connections from an earlier run, because DROP DATABASE fails while any session
                // uses it; the pid test keeps this connection out.
                new NpgsqlCommand("SELECT pg_terminate_backend(pid) FROM pg_stat_activity WHERE datname = @db AND pid <> pg_backend_pid()", conn) { Parameters = { new NpgsqlParameter("db", Db) } }.ExecuteNonQuery();
                // IF EXISTS lets a first run, when there is no database yet, go through.
                new NpgsqlCommand("DROP DATABASE IF EXISTS " + Db, conn).ExecuteNonQuery();
                new NpgsqlCommand("CREATE DATABASE " + Db, conn).ExecuteNonQuery();
            }
            using (var conn = new NpgsqlConnection(Server + "Database=" + Db))
            {
                conn.Open();
                // search_path is set on this same connection, so the unqualified names in the sql
                // files and the inserts below all land in firm1, the schema User() names as well.
                new NpgsqlCommand("CREATE SCHEMA firm1; SET search_path TO firm1;", conn).ExecuteNonQuery();
                // The files are read from a sql folder beside the test assembly, so they must be
                // in the build output; tables run first because the functions may refer to them.
                foreach (string f in new[] { "tables.sql", "functions.sql" })
                    new NpgsqlCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sql", f)), conn).ExecuteNonQuery();
                // Seeds the rows the tests count on: three law1 rows with class CLI and one VEN;
                // three law3 rows whose ewaxs hold a padded U7, G9 and <>; a lawdocs path starting
                // with {Abacus} plus the FormsLib Config entry holding a docs root; a law9 row
                // linking AB00104 to AB00303; one note each for C1 and C2; two lawcodes with
                // stamps years apart; an audit_trail row for law1; and a lawusers row whose
                // password hash comes from the @hash parameter.
                new NpgsqlCommand(@"INSERT INTO lawsys (myudn, timezone) VALUES ('AB', 'UTC');
                    INSERT INTO law1 (u_id, id, last, first, class) VALUES
                      ('AB00101', 'C1', 'Adams', 'Ann', 'CLI'), ('AB00102', 'C2', 'Brown', 'Bob', 'CLI'),
                      ('AB00103', 'C3', 'Clark', 'Cy', 'VEN'), ('AB00104', 'C4', 'Davis', 'Di', 'CLI');
                    INSERT INTO law3 (u_id, casenum, matter, ewaxs) VALUES
                      ('AB00301', 'M1', 'Open to user 7', ' U7 '), ('AB00302', 'M2', 'Walled to group 9', 'G9'),
                      ('AB00303', 'M3', 'Open to all', '<>');
                    INSERT INTO lawsysini (section, key, data) VALUES ('FormsLib', 'Config', '{""CDOCSROOTDIRUNC"":""\\\\docs.example\\Abacus\\Docs\\""}');
                    INSERT INTO lawdocs (u_id, id, doc_name, full_path, casenum) VALUES ('AB00901', 'C1', 'Letter.docx', '{Abacus}\Docs\M1\Letter.docx', 'M1');
                    INSERT INTO law9 (u_id, u_id1, u_id3) VALUES ('AB00951', 'AB00104', 'AB00303');
                    INSERT INTO lawnotes (u_id, id, note, time_stamp) VALUES ('AB00801', 'C1', 'Call Ann', '20260601120000'), ('AB00802', 'C2', 'Call Bob', '20260601120000');
                    INSERT INTO lawcodes (u_id, code, descript, codetype, time_stamp) VALUES
                      ('AB00701', 'LIT', 'Litigation', 'CASECODE', '20260601120000'), ('AB00702', 'OLD', 'Old code', 'CASECODE', '20190601120000');
                    INSERT INTO audit_trail (user_id, date, table_affected) VALUES ('TST', '2026-06-01 12:00', 'law1');
                    INSERT INTO lawusers (operator, webuserid, webpword, webenabled, username) VALUES ('ANN', 'ann', @hash, true, 'Ann');", conn)
                    { Parameters = { new NpgsqlParameter("hash", TelbeFenDLL.BCrypt("right-pass", 4)) } }.ExecuteNonQuery();
            }
        }

        /// <summary>User 7 (operator TST) of company 1, restricted by nothing.</summary>
        public static UserViewModel User()
        {
            // Each call returns a new object, so a test can change its restrictions or company
            // fields without affecting any other test.
            var uvm = new UserViewModel();
            uvm.user.pk = 7;
            uvm.user.webUserID = "tester";
            uvm.user.appOperator = "TST";
            uvm.user.calcUserType = "User";
            uvm.userCompany.companyID = "1";
            uvm.userCompany.companyHostName = "test.example";
            // Search Path=firm1 makes unqualified table names in the services resolve to the
            // schema the constructor filled.
            uvm.userCompany.connectionString = Server + "Database=" + Db + ";Search Path=firm1";
            uvm.userCompany.dbschema = "firm1";
            uvm.userCompany.connectionTimeout = 30;
            uvm.userCompany.ispostgres = true;
            return uvm;
        }
    }
}
