/*
 * Checks the service's database layer against the SQL Server stub that ServiceFixture starts: the
 * DBInfo endpoints for both databases, the token-protected Currency endpoint, and DBService
 * transactions used directly, outside HTTP. All classes in the "Service" collection share the one
 * fixture, so the expected server address comes from the fixture's Configuration, and rows written
 * here land in the database the other classes read.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using Xunit;

namespace QuataVik.Enterpise.Service.Tests
{
    [Collection("Service")]
    public class DatabaseTests
    {
        private readonly ServiceFixture fixture;

        public DatabaseTests(ServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        [Theory]
        [InlineData("api/Information/DBInfo", "AS8X_ENTERPRISE", "QuataVik Trading CJSC", "8.2.417")]
        [InlineData("api/Information/WagesDBInfo", "AS8X_WAGES", "QuataVik Trading CJSC Payroll", "5.1.122")]
        public async Task DbInfoAnswersTheServerAndTheCompanyOfEachDatabase(string uri, string database, string name, string version)
        {
            // Called without a token, so DBInfo must answer anonymously; server must equal
            // db:server, which the fixture sets to the stub's loopback address.
            var json = JsonDocument.Parse(await fixture.Client.GetStringAsync(uri)).RootElement;
            Assert.Equal(fixture.Configuration["db:server"], json.GetProperty("server").GetString());
            Assert.Equal(database, json.GetProperty("database").GetString());
            Assert.Equal(name, json.GetProperty("name").GetString());
            Assert.Equal(version, json.GetProperty("version").GetString());
        }

        [Fact]
        public async Task CurrencyListsTheCurrenciesAndFindsOneByCode()
        {
            var list = await fixture.GetJsonAsync("api/Currency");
            var codes = new List<string>();
            foreach (var currency in list.EnumerateArray())
            {
                codes.Add(currency.GetProperty("code").GetString());
            }
            // Assert.Equal compares element by element, so the codes must also come back in this
            // order.
            Assert.Equal(new[] { "AMD", "EUR", "USD" }, codes);

            Assert.Equal("Հայկական դրամ", list[0].GetProperty("name").GetString());

            var usd = await fixture.GetJsonAsync("api/Currency/USD");
            Assert.Equal("US dollar", usd.GetProperty("name").GetString());
            Assert.Equal("USD", usd.GetProperty("iso").GetString());

            // An unknown code answers 204 NoContent rather than 404, even with a valid token.
            var unknown = await fixture.Client.SendAsync(fixture.Request(HttpMethod.Get, "api/Currency/XYZ"));
            Assert.Equal(HttpStatusCode.NoContent, unknown.StatusCode);

            var anonymous = await fixture.Client.GetAsync("api/Currency");
            Assert.Equal(HttpStatusCode.Unauthorized, anonymous.StatusCode);
            // Takes a valid token and replaces its last two characters with "xx"; the old header
            // is removed first so the request carries only the altered value, which must get 401
            // like no token at all.
            var forged = fixture.Request(HttpMethod.Get, "api/Currency");
            string token = forged.Headers.Authorization.Parameter;
            forged.Headers.Remove("Authorization");
            forged.Headers.Add("Authorization", "Bearer " + token.Substring(0, token.Length - 2) + "xx");
            Assert.Equal(HttpStatusCode.Unauthorized, (await fixture.Client.SendAsync(forged)).StatusCode);
        }

        /// <summary>
        /// Builds a DBService outside any request: strings come from the "Resources" folder,
        /// settings from the running host, and the new HttpContextAccessor has no current
        /// HttpContext.
        /// </summary>
        private DBService NewDBService()
        {
            var localizer = new StringLocalizer<Resources>(new ResourceManagerStringLocalizerFactory(
                Options.Create(new LocalizationOptions { ResourcesPath = "Resources" }), Microsoft.Extensions.Logging.Abstractions.NullLoggerFactory.Instance));
            return new DBService(localizer, fixture.Configuration, new HttpContextAccessor());
        }

        /// <summary>
        /// Counts through the given service's own Connection, so it sees rows that service's open
        /// transaction has written.
        /// </summary>
        private static async Task<int> CountParamsAsync(DBService service, string id)
        {
            using var cmd = service.Connection.CreateCommand();
            cmd.CommandText = "SELECT count(*) FROM PARAMS WHERE fPARID = @ID";
            cmd.Parameters.AddWithValue("@ID", id);
            return (int)await cmd.ExecuteScalarAsync();
        }

        [Fact]
        public async Task FailingStatementRaisesSqlExceptionAndRollbackLeavesNoTrace()
        {
            using (var service = NewDBService())
            {
                // The two BeginTransAsync calls nest: the single CommitTransAsync below closes
                // only the inner level, which is why ActiveTrans is still true afterwards.
                await service.BeginTransAsync();
                await service.BeginTransAsync();
                using (var cmd = service.Connection.CreateCommand())
                {
                    cmd.CommandText = "INSERT INTO PARAMS (fPARID, fVALUE) VALUES (@ID, 'x')";
                    cmd.Parameters.AddWithValue("@ID", "ROLLEDBACK");
                    await cmd.ExecuteNonQueryAsync();
                    await service.CommitTransAsync();
                    Assert.True(service.ActiveTrans());
                    // Running the same INSERT again must fail with SqlException number 2627, and
                    // the failure does not undo the first insert, as the count of 1 below shows.
                    var error = await Assert.ThrowsAsync<SqlException>(() => cmd.ExecuteNonQueryAsync());
                    Assert.Equal(2627, error.Number);
                }
                Assert.Equal(1, await CountParamsAsync(service, "ROLLEDBACK"));
                // Rolling back the outer level discards the inner level's commit too, so a second
                // DBService finds no ROLLEDBACK row.
                await service.RollBackTransAsync();
                Assert.False(service.ActiveTrans());
            }
            using (var other = NewDBService())
            {
                Assert.Equal(0, await CountParamsAsync(other, "ROLLEDBACK"));
            }
        }
    }
}
