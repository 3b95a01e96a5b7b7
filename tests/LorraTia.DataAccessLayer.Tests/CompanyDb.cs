/*
 * Builds a PostgreSQL database for the data access layer tests. The constructor drops and
 * recreates the database, creates the firm1 schema, runs the table and function scripts into it
 * and seeds rows. Tests then use ConnectionString, Connection for the classes under test, and
 * Scalar to check results directly. All of these rely on the search path naming firm1, so
 * unqualified table names resolve there.
 */
using System;
using System.IO;
using LorraTia.DataAccessLayer.Models;
using Npgsql;

namespace LorraTia.DataAccessLayer.Tests
{
    /// <summary>
    /// A company database of its own (lt_dataaccesslayer_tests, schema firm1), made once per run
    /// from 013's sql/ files, with the lawsys record and a few contacts.
    /// </summary>
    public class CompanyDb
    {
        public const string Schema = "firm1";
        private const string Db = "lt_dataaccesslayer_tests";
        /// <summary>
        /// Uses the PGPORT environment variable when it is set, and 5432 otherwise.
        /// </summary>
        private static readonly string Server = "Host=127.0.0.1;Port=" + (Environment.GetEnvironmentVariable("PGPORT") ?? "5432") + ";Username=postgres;Password=postgres;";
        /// <summary>
        /// Search Path=firm1 makes each new connection resolve unqualified names in firm1, as the
        /// SET in the constructor does for the setup connection.
        /// </summary>
        public static readonly string ConnectionString = Server + "Database=" + Db + ";Search Path=" + Schema;

        public CompanyDb()
        {
            // Connects to the postgres maintenance database, because the target database can't be
            // dropped while connected to it.
            using (var conn = new NpgsqlConnection(Server + "Database=postgres"))
            {
                conn.Open();
                new NpgsqlCommand("DROP DATABASE IF EXISTS " + Db, conn).ExecuteNonQuery();
                new NpgsqlCommand("CREATE DATABASE " + Db, conn).ExecuteNonQuery();
            }
            using (var conn = new NpgsqlConnection(Server + "Database=" + Db))
            {
                conn.Open();
                // Creating the schema and setting search_path on this same connection before the
                // scripts run places their tables and functions in firm1.
                new NpgsqlCommand("CREATE SCHEMA " + Schema + "; SET search_path TO " + Schema + ";", conn).ExecuteNonQuery();
                foreach (string f in new[] { "tables.sql", "functions.sql" })
                    new NpgsqlCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sql", f)), conn).ExecuteNonQuery();
                // Seeds one lawsys row and four law1 rows whose class values are CLI twice, cli
                // once and VEN once.
                new NpgsqlCommand(@"INSERT INTO lawsys (myudn) VALUES ('AB');
                    INSERT INTO law1 (u_id, id, last, first, class) VALUES
                      ('AB00101', 'C1', 'Adams', 'Ann', 'CLI'), ('AB00102', 'C2', 'Brown', 'Bob', 'cli'),
                      ('AB00103', 'C3', 'Clark', 'Cy', 'VEN'), ('AB00104', 'C4', 'Davis', 'Di', 'CLI');", conn).ExecuteNonQuery();
            }
        }

        public static ConnectionInfo Connection()
        {
            // Each call builds a new ConnectionInfo with the test connection string, 30 and the
            // schema name.
            return new ConnectionInfo("tester", "1", "Test Co", ConnectionString, 30, Schema);
        }

        public static object Scalar(string sql)
        {
            using (var conn = new NpgsqlConnection(ConnectionString))
            {
                conn.Open();
                // Opens a fresh connection per call and returns the first column of the first row,
                // or null when the query yields no rows.
                return new NpgsqlCommand(sql, conn).ExecuteScalar();
            }
        }
    }
}
