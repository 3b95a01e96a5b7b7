/*
 * Checks the shared TelbeFen helpers through round trips. It covers bcrypt hashing, three
 * AES/Rijndael string ciphers, Windows-1252 hex conversion, SMTP sending into an in-process SMTP
 * receiver, and reading an Advantage table through DbConnection and Utils.DataTableToJson. Each
 * test builds everything it needs itself, so no test depends on another test or on their order.
 */
using System;
using System.Data;
using System.IO;
using Advantage.Data.Provider;
using SmtpSink;
using TelbeFen.Common;
using TelbeFen.DAL;
using Xunit;

namespace TelbeFen.Tests
{
    public class TelbeFenTests
    {
        [Fact]
        public void BCryptHashVerifiesItsPasswordAndRefusesAnother()
        {
            // A cost of 4 is the smallest bcrypt work factor, which keeps the hash quick; "$2" is
            // the marker that starts a bcrypt hash.
            string hash = TelbeFenDLL.BCrypt("s3cret!", 4);
            Assert.StartsWith("$2", hash);
            Assert.True(TelbeFenDLL.BCrypt_Verify("s3cret!", hash));
            // The refused password differs from the hashed one only in its last character.
            Assert.False(new ALCrypt().Verify("s3cret?", hash));
        }

        [Fact]
        public void CryptAesRoundTripsWithItsKeyAndFailsWithAnother()
        {
            var crypt = new ALCrypt();
            string cipher = crypt.EncryptString("card 4111-1111", "salt01-key");
            Assert.NotEqual("card 4111-1111", cipher);
            Assert.Equal("card 4111-1111", cipher.Decrypt("salt01-key"));
            // A different key must make decryption throw rather than return some other text.
            Assert.ThrowsAny<Exception>(() => crypt.DecryptString(cipher, "other-key"));
            // Empty input gives null, not an empty cipher text.
            Assert.Null(CryptAES.Encrypt("", "salt01-key"));
        }

        [Fact]
        public void StaticAesRoundTrips()
        {
            var crypt = new ALCrypt();
            string cipher = crypt.Encrypt("Grüße");
            Assert.Equal("Grüße", crypt.Decrypt(cipher));
        }

        [Fact]
        public void RijndaelCryptRoundTrips()
        {
            string cipher = Crypt.Encrypt("matter 42", "k");
            Assert.Equal("matter 42", Crypt.Decrypt(cipher, "k"));
        }

        [Fact]
        public void HexConvertsBothWaysInWindows1252()
        {
            var hex = new ConvertToHex();
            // In Windows-1252 "é" is the single byte E9, so "Café" becomes 43 61 66 E9; UTF-8
            // would spend two bytes on the "é".
            Assert.Equal("436166E9", hex.StrToHex("Café"));
            Assert.Equal("Café", hex.HexToStr("436166E9"));
        }

        [Fact]
        public void SmtpHelperSendsToTheSinkAndRefusesBeforeInitialize()
        {
            // Port 0 lets the receiver pick a free port, which is read back from sink.Port.
            using (var sink = new SmtpSinkServer(0))
            {
                var smtp = new SmtpHelper();
                string response = "";
                // Before Initialize the send fails, and the response names the call that is
                // missing.
                Assert.False(smtp.SendEmail("a@mail.example", "Billing", "noreply@mail.example", "s", "b", false, ref response));
                Assert.Contains("Initialize", response);

                Assert.True(smtp.Initialize("127.0.0.1", sink.Port, null, null, false, ref response));
                // Two addresses separated by ";" arrive as two recipients of one message, as the
                // assertions below check.
                Assert.True(smtp.SendEmail("a@mail.example;b@mail.example", "Billing", "noreply@mail.example", "Invoice 7", "<b>Due</b>", true, ref response), response);

                ReceivedMessage msg = Assert.Single(sink.Messages);
                Assert.Equal("noreply@mail.example", msg.From);
                Assert.Equal(new[] { "a@mail.example", "b@mail.example" }, msg.To);
                Assert.Contains("Subject: Invoice 7", msg.Data);
                Assert.Contains("<b>Due</b>", msg.Data);
            }
        }

        [Fact]
        public void SmtpHelperInitializeRequiresCredentialsWhenAuthenticating()
        {
            string response = "";
            Assert.False(new SmtpHelper().Initialize("127.0.0.1", 2525, "user", "", true, ref response));
            Assert.Equal("Value is required for password.", response);
        }

        [Fact]
        public void ExecuteQueryReadsTheAdvantageTableIntoJson()
        {
            string dir = Path.Combine(Path.GetTempPath(), "telbefen_tests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string db = Path.Combine(dir, "abacus.add");
            using (var conn = new AdsConnection("data source=" + db + ";"))
            {
                conn.Open();
                new AdsCommand("CREATE TABLE lawusers (operator CHAR(10), logins INTEGER, active LOGICAL)", conn).ExecuteNonQuery();
                new AdsCommand("INSERT INTO lawusers VALUES ('JD', 3, 1), ('AB', 0, 0)", conn).ExecuteNonQuery();
            }

            // Sorted descending, the rows are JD then AB; START AT is one-based, so TOP 1 START AT
            // 2 returns AB alone. CHAR(10) pads "AB" with eight spaces, and LOGICAL 0 becomes
            // false.
            DataTable table = new DbConnection(db).ExecuteQuery("select TOP 1 START AT 2 * from lawusers order by operator desc");
            Assert.Equal("[{\"operator\":\"AB        \",\"logins\":0,\"active\":false}]", Utils.DataTableToJson(table));
            // A query that finds no rows gives null rather than an empty table.
            Assert.Null(new DbConnection(db).ExecuteQuery("select * from lawusers where logins > 5"));
            // Assert.Throws requires the exact type System.Exception, not a subclass of it.
            Assert.Throws<Exception>(() => new DbConnection(db).ExecuteQuery("select * from nosuchtable"));
            // If an assertion above fails, the temporary folder stays behind.
            Directory.Delete(dir, true);
        }
    }
}
