/*
 * Tests the anonymous Information endpoints and the Swagger document: the API version read from
 * the service assembly, the minimum-version gate for the mobile app, the retired Version endpoint,
 * and which paths Swagger marks as needing the Authorization header.
 */
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace QuataVik.Enterpise.Service.Tests
{
    [Collection("Service")]
    public class InformationTests
    {
        private readonly ServiceFixture fixture;

        public InformationTests(ServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public async Task GetApiVersionAnswersTheAssemblyVersion()
        {
            // generation, version and patch map to the assembly version's Major, Minor and Build;
            // Revision is not compared.
            var version = typeof(Startup).Assembly.GetName().Version;
            var json = JsonDocument.Parse(await fixture.Client.GetStringAsync("api/Information/GetApiVersion")).RootElement;
            Assert.Equal(version.Major, json.GetProperty("generation").GetInt32());
            Assert.Equal(version.Minor, json.GetProperty("version").GetInt32());
            Assert.Equal(version.Build, json.GetProperty("patch").GetInt32());
        }

        /// <summary>
        /// The cases imply 2.4.1 as the lowest allowed version, compared generation first: 2.5.0
        /// passes though its patch is lower, and 1.9.9 is refused though its version and patch are
        /// higher.
        /// </summary>
        [Theory]
        [InlineData(2, 4, 1, HttpStatusCode.OK)]
        [InlineData(2, 5, 0, HttpStatusCode.OK)]
        [InlineData(2, 4, 0, HttpStatusCode.Forbidden)]
        [InlineData(1, 9, 9, HttpStatusCode.Forbidden)]
        public async Task CheckMobileVersionLetsOnlyTheRequiredOrNewerRun(int generation, int version, int patch, HttpStatusCode expected)
        {
            // Doubled braces give literal ones, so 2, 4, 1 becomes
            // {"generation":2,"version":4,"patch":1}; no token is sent.
            string body = $"{{\"generation\":{generation},\"version\":{version},\"patch\":{patch}}}";
            var response = await fixture.Client.PostAsync("api/Information/CheckMobileVersion",
                                                          new StringContent(body, Encoding.UTF8, "application/json"));
            Assert.Equal(expected, response.StatusCode);
        }

        [Fact]
        public async Task DeprecatedVersionAnswersAnErrorAskingToUpdate()
        {
            var response = await fixture.Client.GetAsync("api/Information/Version");
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            var json = JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
            Assert.Equal("Update mobile application", json.GetProperty("message").GetString());
        }

        [Fact]
        public async Task SwaggerListsTokenEndpointsWithTheAuthorizationScheme()
        {
            var json = JsonDocument.Parse(await fixture.Client.GetStringAsync("swagger/v1/swagger.json")).RootElement;
            Assert.Equal("apiKey", json.GetProperty("components").GetProperty("securitySchemes").GetProperty("Authorization").GetProperty("type").GetString());
            // Currency must carry the Authorization requirement and document a 401 response, while
            // DBInfo, which DatabaseTests call without a token, has no security entry.
            var currency = json.GetProperty("paths").GetProperty("/api/Currency").GetProperty("get");
            Assert.True(currency.GetProperty("security")[0].TryGetProperty("Authorization", out _));
            Assert.True(currency.GetProperty("responses").TryGetProperty("401", out _));
            var dbInfo = json.GetProperty("paths").GetProperty("/api/Information/DBInfo").GetProperty("get");
            Assert.False(dbInfo.TryGetProperty("security", out _));
        }
    }
}
