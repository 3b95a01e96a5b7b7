/*
 * Builds a sample source database for the example run. It wipes and recreates the data folder,
 * then runs sample/abacus.sql line by line against a new data dictionary, with the customer id
 * substituted. Next it stores hashed web and API passwords and inserts a number of law1 rows.
 * Last, it runs sample/free_tables.sql against the folder itself. The password salt is the
 * ADS_Salt1 value of DBMigration-BL.json in the current directory, decrypted with the settings
 * cipher.
 */
using System;
using System.IO;
using Advantage.Data.Provider;
using LorraTia.DBMigration.BL;
using LorraTia.DBMigration.BL.Util;
using Microsoft.Extensions.Configuration;

namespace LorraTia.DBMigration.Example
{
    /// <summary>
    /// Makes the sample practice database: &lt;dataDir&gt;/abacus.add (data dictionary) and
    /// &lt;dataDir&gt;/free_tables.sqlite (lawsysini) through the Advantage stand-in, from sample/*.sql,
    /// plus the Masters folder beside the data folder. Web and API passwords are stored the way the
    /// practice program stores them (HBCrypt with the ADS_Salt1 of DBMigration-BL.json).
    /// </summary>
    public static class SampleAdvantageDatabase
    {
        // The key SettingsMigration decrypts DBMigration-BL.json with.
        private const string ConfigKey = "<encryption-key>";

        public static string Create(string dataDir, string customerId, int wideRows = 10)
        {
            // Deleting first makes every call start from an empty folder, so anything already in
            // dataDir is lost.
            if (Directory.Exists(dataDir)) Directory.Delete(dataDir, true);
            Directory.CreateDirectory(dataDir);
            Directory.CreateDirectory(Path.Combine(Directory.GetParent(dataDir).FullName, "Masters"));
            string sampleDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample");
            string dictionary = Path.Combine(dataDir, "abacus.add");

            using (var conn = new AdsConnection("Data Source=" + dictionary + ";"))
            {
                conn.Open();
                // {CID} is replaced as plain text in the whole script before the script is split
                // into statements.
                RunScript(conn, File.ReadAllText(Path.Combine(sampleDir, "abacus.sql")).Replace("{CID}", customerId));
                // ADS_Salt1 is stored encrypted. If the key is absent, the indexer gives null, and
                // Decrypt returns null for it.
                string salt = new StringExtensions_Aes256Crypt().Decrypt(Config()["ADS_Salt1"], ConfigKey);
                Execute(conn, "UPDATE lawusers SET webpword = :w WHERE username = 'admin'", new AdsParameter("w", HBCrypt.HB_Crypt("web-pw1", salt, 1252)));
                // JsonConvert.ToString quotes and escapes the hash, so no character in it can
                // break the JSON text.
                string json = "{\"enable\":true,\"login\":\"api\",\"pwd\":" + Newtonsoft.Json.JsonConvert.ToString(HBCrypt.HB_Crypt("api-pw1", salt, 1252)) + ",\"email\":\"api@example.test\"}";
                Execute(conn, "INSERT INTO lawpersist (Operator, Name, json, note) VALUES ('ADM', 'RestProvSettings', :j, '')", new AdsParameter("j", json));
                // With the default of 10, this inserts rows a1/p1/z1 up to a10/p10/z10. Zero or a
                // negative count inserts none.
                for (int i = 1; i <= wideRows; i++)
                    Execute(conn, "INSERT INTO law1 (f01, f16, f24) VALUES (:a, :b, :c)",
                        new AdsParameter("a", "a" + i), new AdsParameter("b", "p" + i), new AdsParameter("c", "z" + i));
            }
            // The second connection names the folder, with a trailing separator, instead of the
            // dictionary file, so free_tables.sql runs against the folder itself.
            using (var conn = new AdsConnection("Data Source=" + dataDir + Path.DirectorySeparatorChar + ";"))
            {
                conn.Open();
                RunScript(conn, File.ReadAllText(Path.Combine(sampleDir, "free_tables.sql")));
            }
            return dictionary;
        }

        public static void Execute(AdsConnection conn, string sql, params AdsParameter[] parameters)
        {
            using (var cmd = new AdsCommand(sql, conn))
            {
                foreach (AdsParameter p in parameters) cmd.Parameters.Add(p);
                cmd.ExecuteNonQuery();
            }
        }

        private static void RunScript(AdsConnection conn, string script)
        {
            // Each line is one statement, so a statement spread over several lines would run in
            // pieces. Trim removes the '\r' that splitting on '\n' leaves, and lines starting with
            // -- are skipped.
            foreach (string line in script.Split('\n'))
            {
                string sql = line.Trim();
                if (sql.Length > 0 && !sql.StartsWith("--")) Execute(conn, sql);
            }
        }

        private static IConfigurationRoot Config()
        {
            return new ConfigurationBuilder().SetBasePath(Directory.GetCurrentDirectory()).AddJsonFile("DBMigration-BL.json").Build();
        }
    }
}
