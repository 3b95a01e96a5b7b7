/*
 * Posts cards and deletes a portal user through the API, then checks the result straight in the
 * company database with DbRows, which reads each row's first column as text. The card test depends
 * on the order of the posts: the first card for a client becomes primary, a second card with
 * another number becomes secondary, and posting the first number again replaces that row instead
 * of adding one.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using Npgsql;
using Xunit;

namespace LorraTia.RestfulAPI.Tests
{
    /// <summary>A card kept on file for a client; a portal user deleted, who then can't sign in.</summary>
    public partial class ApiTests
    {
        [Fact]
        public void Card_FirstPrimary_SecondSecondary_SameAgainUpdated()
        {
            // The JSON body is built by hand; only the type, number, expiry year and processor
            // token differ between the three posts.
            string Card(string type, string number, int year, string token) =>
                "{\"clientNumber\":\"C2\",\"accountType\":\"" + type + "\",\"accountNumber\":\"" + number + "\",\"expMonth\":11,\"expYear\":" + year +
                ",\"cardHolderName\":\"Bob Brown\",\"ccProcessor\":6,\"apxAccountNumber\":\"" + token + "\",\"apxPayerId\":\"P2\"}";
            var (first, body) = Send(HttpMethod.Post, "/api/addcreditcard/v1", Card("V", "4242", 2031, "tok-42"));
            var (second, _) = Send(HttpMethod.Post, "/api/addcreditcard/v1", Card("M", "5454", 2030, "tok-54"));
            var (again, _) = Send(HttpMethod.Post, "/api/addcreditcard/v1", Card("V", "4242", 2033, "tok-43"));

            Assert.True(first == HttpStatusCode.OK, body.ToString());
            Assert.Equal(HttpStatusCode.OK, second);
            Assert.Equal(HttpStatusCode.OK, again);
            // Two rows, not three: the third post changed the first row's expiry and token and
            // kept it primary, and ordering by the row id keeps that card first.
            Assert.Equal(new[] { "V 4242 P 11/2033 Bob Brown tok-43", "M 5454 S 11/2030 Bob Brown tok-54" }, DbRows(
                "SELECT account_type || ' ' || account_number || ' ' || primary_or_secondary || ' ' || expiration_month || '/' || expiration_year || ' ' || cardholder_name || ' ' || apx_account_number" +
                " FROM firm1.ccinfo WHERE client_number = 'C2' ORDER BY unique_identifier"));
        }

        [Fact]
        public void PortalUser_Deleted_IsGoneAndCantSignIn()
        {
            var (_, user) = Send(HttpMethod.Post, "/api/userClients/v1",
                "{\"contactUid\":\"AA00102\",\"firstName\":\"Bob\",\"lastName\":\"Brown\",\"email\":\"bob@client.example\",\"webPassword\":\"Portal-Pass-2\",\"accessLevel\":\"CLIENT\"}");
            long pk = (long)user["model"]["pk"];
            // Sign-in is checked before the delete, so the null token at the end shows the delete
            // took effect and not that the user could never sign in.
            bool signedInBefore = fx.Token(ApiFixture.Client, ApiFixture.Secret, "bob@client.example", "Portal-Pass-2") != null;

            var (status, body) = Send(HttpMethod.Delete, "/api/userClients/v1/" + pk,
                token: fx.Token("professionalservicesapiclient", "<professional-services-api-client-secret>")); // the only client the route lets through

            Assert.True(signedInBefore);
            Assert.True(status == HttpStatusCode.OK, body.ToString());
            Assert.Empty(DbRows("SELECT email FROM firm1.lawportalusers WHERE pk = @pk", pk));
            Assert.Null(fx.Token(ApiFixture.Client, ApiFixture.Secret, "bob@client.example", "Portal-Pass-2"));
        }

        private static List<string> DbRows(string sql, long pk = 0)
        {
            var rows = new List<string>();
            using (var conn = new NpgsqlConnection(ApiFixture.Server + "Database=" + ApiFixture.Db))
            {
                conn.Open();
                var cmd = new NpgsqlCommand(sql, conn);
                // The pk is always bound as an int, so one helper serves queries with and without
                // @pk; a query without it passes the default 0.
                cmd.Parameters.AddWithValue("pk", (int)pk);
                // Each query must give text in its first column, as the concatenation and the
                // email column do, because GetString(0) reads it.
                using (var reader = cmd.ExecuteReader())
                    while (reader.Read()) rows.Add(reader.GetString(0));
            }
            return rows;
        }
    }
}
