/*
 * Checks the wages-side endpoints that answer for the employee the token names: the employee card,
 * leave-day balances and the monthly calculation sheet. Every request goes through
 * ServiceFixture.GetJsonAsync, so it carries a token for the seeded Employee and must return 200,
 * and the optional language becomes an Accept-Language header that picks the language of names.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace QuataVik.Enterpise.Service.Tests
{
    /// <summary>
    /// The employee's own data from the wages database: the employee card, leave days and calculation sheet.
    /// </summary>
    [Collection("Service")]
    public class WagesJobsTests
    {
        private readonly ServiceFixture fixture;

        public WagesJobsTests(ServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public async Task EmployeeAnswersTheTokensEmployeeInTheRequestedLanguage()
        {
            // No language header here; the registration address still comes in Armenian, and photo
            // is Base64 that must decode to exactly these eight bytes.
            var english = await fixture.GetJsonAsync("api/Employee");
            Assert.Equal("00012", english.GetProperty("employeeNumber").GetString());
            Assert.Equal("Petrosyan", english.GetProperty("lastName").GetString());
            Assert.Equal("Finance department", english.GetProperty("departmentName").GetString());
            Assert.Equal("Accountant", english.GetProperty("positionName").GetString());
            Assert.Equal("Economist", english.GetProperty("professionName").GetString());
            Assert.Equal("AN0123456", english.GetProperty("documents").GetProperty("seriesNumber").GetString());
            Assert.Equal("Երևան, Աբովյան 1", english.GetProperty("contacts").GetProperty("registrationAddress").GetString());
            Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, english.GetProperty("photo").GetBytesFromBase64());

            // hy-AM switches the last name and department name to Armenian.
            var armenian = await fixture.GetJsonAsync("api/Employee", language: "hy-AM");
            Assert.Equal("Պետրոսյան", armenian.GetProperty("lastName").GetString());
            Assert.Equal("Ֆինանսական բաժին", armenian.GetProperty("departmentName").GetString());
        }

        [Fact]
        public async Task LeaveDaysAddAccruedAndCorrectedDaysToTheRemainderLessTheUsedOnes()
        {
            // The figures add up as remainder + accrued + correction − used = 5 + 9.95 + 2 − 5 =
            // 11.95; 9.95 matches 20 × 182 / 366 ≈ 9.945 for the 182 days from 1 January to 30
            // June 2024.
            var days = await fixture.GetJsonAsync("api/LeaveDays/LeaveDaysData?onDate=2024-06-30");
            Assert.Equal(new DateTime(2024, 1, 1), days.GetProperty("calcStartDate").GetDateTime());
            Assert.Equal(5m, days.GetProperty("remainderDays").GetDecimal());
            Assert.Equal(9.95m, days.GetProperty("accruedDays").GetDecimal());
            Assert.Equal(2m, days.GetProperty("correctionDays").GetDecimal());
            Assert.Equal(5m, days.GetProperty("usedDays").GetDecimal());
            Assert.Equal(11.95m, days.GetProperty("availableDays").GetDecimal());

            // before the April leave and the March correction
            var february = await fixture.GetJsonAsync("api/LeaveDays/LeaveDaysData?onDate=2024-02-29");
            Assert.Equal(0m, february.GetProperty("usedDays").GetDecimal());
            Assert.Equal(0m, february.GetProperty("correctionDays").GetDecimal());
            // For 29 February: 20 × 60 / 366 = 3.2787, rounded to 3.28, plus the remainder of 5
            // gives 8.28, with no used or corrected days yet.
            Assert.Equal(5m + Math.Round(20m * 60 / 366, 2), february.GetProperty("availableDays").GetDecimal());
        }

        [Fact]
        public async Task CalcSheetGroupsTheMonthsFactsAndTotalsThem()
        {
            // March 2024 is fully calculated: totalPayments equals totalAccruals less
            // totalDeductions, 450000 − 94500 = 355500.
            var sheet = await fixture.GetJsonAsync("api/CalcSheet?calcYear=2024&calcMonth=3");
            Assert.Equal("OK", sheet.GetProperty("status").GetString());
            var salary = sheet.GetProperty("salaryItems").EnumerateArray().Single();
            Assert.Equal("101", salary.GetProperty("code").GetString());
            Assert.Equal(21, salary.GetProperty("maxDays").GetInt32());
            // Codes are compared in order, so accruals must list 101 alone and deductions 201
            // before 901.
            Assert.Equal(new[] { "101" }, sheet.GetProperty("accrualItems").EnumerateArray().Select(i => i.GetProperty("code").GetString()));
            Assert.Equal(new[] { "201", "901" }, sheet.GetProperty("deductionItems").EnumerateArray().Select(i => i.GetProperty("code").GetString()));
            Assert.Equal(450000m, sheet.GetProperty("totalAccruals").GetDecimal());
            Assert.Equal(94500m, sheet.GetProperty("totalDeductions").GetDecimal());
            Assert.Equal(355500m, sheet.GetProperty("totalPayments").GetDecimal());
            Assert.Equal(new DateTime(2024, 4, 5), sheet.GetProperty("paidItems")[0].GetProperty("date").GetDateTime());
            Assert.Equal("Payable", sheet.GetProperty("payableItems")[0].GetProperty("name").GetString());

            // Both empty cases still answer 200 with status Empty; only the comment tells the
            // uncalculated May 2024 from December 2022, which is not open for viewing.
            var notCalculated = await fixture.GetJsonAsync("api/CalcSheet?calcYear=2024&calcMonth=5");
            Assert.Equal("Empty", notCalculated.GetProperty("status").GetString());
            Assert.Equal("Calculation is not completed", notCalculated.GetProperty("comment").GetString());

            var hidden = await fixture.GetJsonAsync("api/CalcSheet?calcYear=2022&calcMonth=12");
            Assert.Equal("Empty", hidden.GetProperty("status").GetString());
            Assert.Equal("Recall data is temporarily unavailable for viewing", hidden.GetProperty("comment").GetString());
        }
    }
}
