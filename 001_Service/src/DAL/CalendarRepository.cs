/*
 * Counts days in a date range from three database calendars for wage calculations. Each public
 * method hands its query and bounds to CountAsync, which binds the same four parameters every time
 * and returns the scalar count; a query that does not use the employee number or code ignores
 * those parameters. Only the global-calendar method can answer without the database, and only for
 * day types other than 1 and 4.
 */
using System;
using System.Data.SqlClient;
using System.Threading.Tasks;
using QuataVik.Enterpise.Service.Utils;

namespace QuataVik.Enterpise.Service.DAL
{
    /// <summary>
    /// Day counts of the wages calendars: the global calendar, an employee's time sheet and a work schedule.
    /// Days calc types 1 and 4 count working days, the others calendar days.
    /// </summary>
    public class CalendarRepository
    {
        /// <summary>
        /// Supplies the connection for every query; the repository neither opens nor closes it.
        /// </summary>
        private readonly WagesDBService wagesDBService;

        public CalendarRepository(WagesDBService wagesDBService)
        {
            this.wagesDBService = wagesDBService;
        }

        public async Task<int> DaysCountFromGlobalCalendarAsync(DateTime startDate, DateTime endDate, string daysCalcType)
        {
            if (daysCalcType != "1" && daysCalcType != "4")
            {
                // Inclusive count from the date parts alone, so times are ignored: the 1st to the
                // 10th of a month gives 9 + 1 = 10, and an end one day before the start gives 0.
                return (int)(endDate.Date - startDate.Date).TotalDays + 1;
            }
            // BETWEEN includes both bounds, so a working day on the start or end date is counted.
            return await CountAsync(@"select count(*) from WGCALENDAR
                                      where fDATE between @StartDate and @EndDate and fWORKDAY = '1'", startDate, endDate);
        }

        public async Task<int> DaysCountForEmployeeFromTabelAsync(string employeeNumber, DateTime startDate, DateTime endDate, string tabelCode, string daysCalcType)
        {
            return await CountAsync(@"select count(*) from WGTABEL
                                      where fTABLENUMBER = @EmplNumber and fCODE = @Code
                                        and fDATE between @StartDate and @EndDate and fHOURS > 0",
                                    startDate, endDate, employeeNumber, tabelCode);
        }

        public async Task<int> WorkingDaysCountForEmployeeFromWorkScheduleAsync(string employeeNumber, DateTime startDate, DateTime endDate, string workSchedule)
        {
            return await CountAsync(@"select count(*) from WGSCHEDULE
                                      where fCODE = @Code and fDATE between @StartDate and @EndDate and fHOURS > 0",
                                    startDate, endDate, employeeNumber, workSchedule);
        }

        private async Task<int> CountAsync(string sql, DateTime startDate, DateTime endDate, string employeeNumber = "", string code = "")
        {
            using (var cmd = new SqlCommand())
            {
                cmd.Connection = wagesDBService.Connection;
                cmd.CommandText = sql;
                // Trim is called on both strings, so a null employee number or code throws; the
                // defaults are empty strings.
                cmd.Parameters.AddWithValue("@StartDate", startDate.FormatYYYYMMDD());
                cmd.Parameters.AddWithValue("@EndDate", endDate.FormatYYYYMMDD());
                cmd.Parameters.AddWithValue("@EmplNumber", employeeNumber.Trim());
                cmd.Parameters.AddWithValue("@Code", code.Trim());
                return Convert.ToInt32(await cmd.ExecuteScalarAsync());
            }
        }
    }
}
