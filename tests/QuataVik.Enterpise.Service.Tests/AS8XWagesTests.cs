/*
 * Tests the calculation-sheet PDF endpoint end to end through the shared fixture's HTTP client. A
 * good request must return a PDF whose text lines show the caller's employee and the requested
 * year and month. A failing job or a failing login to the Wages service must come back as a 500.
 * The query carries only year and month, so the employee on the sheet comes from the caller and
 * not from the request.
 */
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using QuataVik.Enterpise.Service.Model;
using Xunit;

namespace QuataVik.Enterpise.Service.Tests
{
    [Collection("Service")]
    public class AS8XWagesTests
    {
        private readonly ServiceFixture fixture;

        public AS8XWagesTests(ServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        private async Task<HttpResponseMessage> GetCalcSheetAsync(int year, int month)
        {
            return await fixture.Client.SendAsync(fixture.Request(HttpMethod.Get, $"api/AS8XWages/PDF/CalcSheet?year={year}&month={month}"));
        }

        [Fact]
        public async Task CalcSheetPdfShowsTheTokensEmployeeAndTheRequestedMonth()
        {
            var response = await GetCalcSheetAsync(2024, 3);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("application/pdf", response.Content.Headers.ContentType.MediaType);
            string pdf = Encoding.ASCII.GetString(await response.Content.ReadAsByteArrayAsync());
            Assert.StartsWith("%PDF-", pdf);
            // The parentheses are part of the match, because CalcSheetPdf.Create writes each
            // heading line as a parenthesized PDF string.
            Assert.Contains("(Employee: 00012)", pdf);
            Assert.Contains("(Year: 2024)", pdf);
            Assert.Contains("(Month: 3)", pdf);

            string other = await (await GetCalcSheetAsync(2024, 4)).Content.ReadAsStringAsync();
            Assert.Contains("(Month: 4)", other);
        }

        [Fact]
        public async Task CalcSheetFailsWithAnErrorStatusWhenTheJobOrTheLoginFails()
        {
            // Month 13 makes the Wages job fail, and the service reports that failure as a 500.
            Assert.Equal(HttpStatusCode.InternalServerError, (await GetCalcSheetAsync(2024, 13)).StatusCode);

            string password = fixture.Configuration["wagesService:password"];
            // The shared configuration is changed so that the service's login to Wages is refused.
            // The finally block restores it for the other tests in the Service collection.
            fixture.Configuration["wagesService:password"] = "wrong";
            try
            {
                var response = await GetCalcSheetAsync(2024, 3);
                Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
                Assert.Contains("401", await response.Content.ReadAsStringAsync());
            }
            finally
            {
                fixture.Configuration["wagesService:password"] = password;
            }
        }
    }
}
