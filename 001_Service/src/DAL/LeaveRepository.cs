/*
 * Reads employee leave data for a payroll service from the FOLDERS, EMPLBASE, PARAMS, HI and DOCS
 * tables through the connection held by the injected WagesDBService. Most methods pull fixed-width
 * fields out of the fSPEC text column with substring and turn them into leave entities.
 * FirstRegularLeave and LeaveCalcStartDateAsync return single values, while the remainder,
 * correction and available-days methods return records or per-year slices for an employee and a
 * date range. UsedLeaveDaysFromPayrollAsync loads posted leave rows, clips regular rows to the
 * requested period and recounts their days through the calendar repository. None of the methods
 * opens or closes the connection; they only attach commands to it.
 */
using QuataVik.Enterpise.Service.Entities;
using QuataVik.Enterpise.Service.Utils;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace QuataVik.Enterpise.Service.DAL
{
    public class LeaveRepository
    {
        /// <summary>
        /// Supplies the shared SqlConnection, the localized Resources used for error text and the
        /// CalendarRepository used for day recounts; this repository never opens or closes that
        /// connection, so it must already be open before any method runs.
        /// </summary>
        private readonly WagesDBService wagesDBService;

        public LeaveRepository(WagesDBService wagesDBService)
        {
            this.wagesDBService = wagesDBService;
        }

        /// <summary>
        /// Returns the leave type with the lowest fKEY among WgLvType folders whose sixth fSPEC
        /// character is '1', and throws a RESTException with a localized message when no such
        /// folder exists.
        /// </summary>
        public async Task<LeaveType> FirstRegularLeave()
        {
            using (var cmd = new SqlCommand())
            {
                //'Արձակուրդը հաստատուն արձակուրդ է'  fREJIM => substring(fSPEC, 6, 1)
                cmd.Connection = wagesDBService.Connection;
                cmd.CommandType = System.Data.CommandType.Text;
                // The select order sets the reader indexes below: 0 key, 1 name, 2 English name, 3
                // annual days (fSPEC 1-3), 4 calc type (fSPEC 4) and 5 scheme (fSPEC 13-15).
                cmd.CommandText  = $@"
                select top(1) fKEY
                     , fCOM
                     , fECOM
                     , substring(fSPEC, 1, 3) as fANNUALLEAVEDAYS
                     , substring(fSPEC, 4, 1) as fDAYSCALCTYPE
                     , substring(fSPEC, 13, 3) as fSCHEME
                from FOLDERS
                where fFOLDERID = 'WgLvType'
                  and substring(fSPEC, 6, 1) = '1'
                order by fKEY asc";

                using (SqlDataReader reader = await cmd.ExecuteReaderAsync())
                {
                    if (reader.Read())
                    {
                        // RegularLeave is fixed to true because the WHERE clause already admits
                        // only folders flagged as regular, and int.Parse throws if the three
                        // annual-days characters are not a number once trimmed.
                        return new LeaveType
                        {
                            Code = reader.GetString(0).Trim(),                                                  //KEY
                            Name = reader.GetString(1).Trim(),                                                  //fCOM
                            EnglishName = reader.GetString(2).Trim(),                                           //fECOM
                            RegularLeave = true,                                                                //'Արձակուրդը հաստատուն արձակուրդ է'   fREJIM => substring(fSPEC, 6, 1)
                            Scheme = reader.GetString(5).Trim(),                                                //fSCHEME
                            AnnualLeaveDays = int.Parse(reader.GetString(3).Trim()),                            //fANNUALLEAVEDAYS
                            DaysCalcType = reader.GetString(4).Trim(),                                          //fDAYSCALCTYPE
                        };
                    }
                    else
                    {
                        throw new RESTException(EnterpiseResources.RegularLeaveDoesNotExist(wagesDBService.Resources));
                    }
                }
            }
        }

        /// <summary>
        /// Returns the latest of several candidate start dates for the employee's leave
        /// calculation: the hire date or WgNewEmp folder date, the WSTARTDATE parameter and the
        /// start dates of WgLvDayY rows flagged at fSPEC position 90.
        /// </summary>
        public async Task<DateTime> LeaveCalcStartDateAsync(string employeeNumber)
        {
            using (var cmd = new SqlCommand())
            {

                cmd.Connection = wagesDBService.Connection;
                cmd.CommandType = System.Data.CommandType.Text;
                // The three branches are unioned as 8-character text and max is taken before the
                // cast to date; convert style 112 gives yyyymmdd, so for those values the lexical
                // maximum is also the latest date.
                cmd.CommandText = $@"
                   select cast(max(T.CalcDate) as date)
                   from(
                        select case when fFOLDERID is null then  convert(char(8), fRECRUITDATE, 112) 
                                    else substring(fSPEC, 1, 8) 
                               end as CalcDate
                        from EMPLBASE
                           left join FOLDERS on fNAME = 'WgNewEmp' and fFOLDERID = 'WGSALL.' + @EmplNumber
                        where fWRKPLC = 'WG'
                        and fTABLENUMBER = @EmplNumber
                        union all
                        select fVALUE as CalcDate
                        from PARAMS
                        where fPARID = 'WSTARTDATE'
                        union all
                        select substring(fSPEC, 1, 8) as CalcDate
                        from FOLDERS
                        where fFOLDERID = 'WgLvDayY'
                          and fNAME = 'WgLvDayY'
                          and substring(fSPEC, 90, 1) = '1'
                          and substring(fKEY, 1, 12) = @EmplNumber
                   ) T";

                // The same parameter feeds the EMPLBASE table number, the WGSALL. folder id built
                // from it and the first 12 characters of the WgLvDayY key.
                cmd.Parameters.AddWithValue("@EmplNumber", employeeNumber);

                // The subquery may produce several rows, but max reduces them to one scalar, which
                // is cast straight to DateTime.
                var result = await cmd.ExecuteScalarAsync();
                return (DateTime)result;
            }
        }

        /// <summary>
        /// Return last available day information of employee on specified date
        /// </summary>
        /// <param name="employeeNumber">Employee number</param>
        /// <param name="onDate">Calculate day</param>
        /// <returns>Current DaysCalcType and DaysCount (vacation stock) or null if not found</returns>
        public async Task<LeaveRemainderDays> LeaveRemainderDaysOnDateAsync(string employeeNumber, DateTime onDate)
        {
            // Reads the 8-character start date, the calc type at fSPEC 83 and the 6-character
            // remainder at fSPEC 84-89 from a WgLvDayY row flagged at position 90 and starting on
            // or before onDate.
            using (var cmd = new SqlCommand())
            {
                cmd.Connection = wagesDBService.Connection;
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.CommandText = $@"select top(1) cast(substring(fSPEC, 1, 8) as Date) as StartDate 
                                      , substring(fSPEC, {83}, {1}) as DaysCalcType
                                      , substring(fSPEC, {84}, {6}) as DaysReminder
                                 from FOLDERS
                                 where fFOLDERID = 'WgLvDayY'
                                   and substring(fKEY, 1, 12) = @EmplNumber
                                   and substring(fSPEC, 1, 8) <= @OnDate
                                   and substring(fSPEC, 90, 1) = '1'";

                cmd.Parameters.AddWithValue("@EmplNumber", employeeNumber);
                // Dates are compared as yyyymmdd strings against fSPEC, so the parameter is
                // formatted the same way rather than passed as a DateTime.
                cmd.Parameters.AddWithValue("@OnDate", onDate.FormatYYYYMMDD());

                using (SqlDataReader reader = await cmd.ExecuteReaderAsync())
                {
                    if (reader.Read())
                    {
                        return new LeaveRemainderDays
                        {
                            StartDate = reader.GetDateTime(0),
                            DaysCalcType = reader.GetString(1).Trim(),
                            RemainderDays = decimal.Parse(reader.GetString(2))
                        };
                    }
                }

                // Returned when no matching row exists, as the summary states, so callers must
                // check for null.
                return null;
            }
        }

        /// <summary>
        /// Return LeaveCorrectionDays list 
        /// </summary>
        /// <param name="employeeNumber">Employee number</param>
        /// <param name="startDate">StartDate</param>
        /// <param name="endDate">EndDate</param>
        /// <returns>Return LeaveCorrectionDays count object list or empty list if not found</returns>
        public async Task<List<LeaveCorrectionDays>> LeaveCorrectionDaysInPeriodAsync(string employeeNumber, DateTime startDate, DateTime endDate)
        {
            // Returns WgLvDayY rows flagged at fSPEC position 91 whose start falls inside the
            // inclusive range, each with its calc type and the 6-character correction at fSPEC
            // 77-82; the list is empty, never null, when nothing matches.
            List<LeaveCorrectionDays> result = new List<LeaveCorrectionDays>();
            using (var cmd = new SqlCommand())
            {
                cmd.Connection = wagesDBService.Connection;
                cmd.CommandType = System.Data.CommandType.Text;

                // The 91 flag selects correction rows, while the remainder method reads rows
                // flagged at 90 and the available-days method excludes both kinds.
                cmd.CommandText = $@"select cast(substring(fSPEC, 1, 8) as Date) as StartDate
                                      , substring(fSPEC, {83}, {1}) as DaysCalcType
                                      , substring(fSPEC, {77}, {6}) as DaysCorrection
                                 from FOLDERS
                                 where fFOLDERID = 'WgLvDayY'
                                   and substring(fKEY, 1, 12) = @EmplNumber
                                   and substring(fSPEC, 1, 8) >= @StartDate
                                   and substring(fSPEC, 1, 8) <= @EndDate
                                   and substring(fSPEC, 91, 1) = '1'";

                cmd.Parameters.AddWithValue("@EmplNumber", employeeNumber);
                cmd.Parameters.AddWithValue("@StartDate", startDate.FormatYYYYMMDD());
                cmd.Parameters.AddWithValue("@EndDate", endDate.FormatYYYYMMDD());

                using (SqlDataReader reader = await cmd.ExecuteReaderAsync())
                {
                    while (reader.Read())
                    {
                        result.Add(new LeaveCorrectionDays
                        {
                            StartDate = reader.GetDateTime(0),
                            DaysCalcType = reader.GetString(1).Trim(),
                            CorrectionDays = decimal.Parse(reader.GetString(2))
                        });
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Return LeaveAvailableDays list 
        /// </summary>
        /// <param name="employeeNumber">Employee number</param>
        /// <param name="startDate">StartDate</param>
        /// <param name="endDate">EndDate</param>
        /// <returns>Return LeaveAvailableDays count object list or empty list if not found</returns>
        public async Task<List<LeaveAvailableDays>> LeaveAvailableDaysByPeriodsAsync(string employeeNumber, 
                                                                                    DateTime startDate, 
                                                                                    DateTime endDate,
                                                                                    int defaultDaysCount,
                                                                                    string defaultCalcType)
        {
            // Assigned from the first row before it is read; the other cur* initial values are
            // likewise overwritten before they are used.
            DateTime curPeriodStart;
            int curPeriodDefaultDaysCount = 0;
            int curPeriodAdditionalDaysCount = 0;
            string curPeriodDaysCalcType = "1";

            List<LeaveAvailableDays> result = new List<LeaveAvailableDays>();
            using (var cmd = new SqlCommand())
            {
                cmd.Connection = wagesDBService.Connection;
                cmd.CommandType = System.Data.CommandType.Text;
                // The ORDER BY on the start characters is what makes consecutive rows bound each
                // other's periods, so the loop below depends on it.
                cmd.CommandText = $@"select cast(substring(fSPEC, 1, 8) as Date) as StartDate
                                          , cast(substring(fSPEC, 31, 3) as int) as DaysCount
                                          , cast(substring(fSPEC, 74, 3) as int) as AdditionalDaysCount
                                          , substring(fSPEC, 83, 1) as DaysCalcType
                                     from FOLDERS
                                     where fFOLDERID = 'WgLvDayY'
                                       and substring(fKEY, 1, 12) = @EmplNumber
                                       and substring(fSPEC, 1, 8) >= @StartDate
                                       and substring(fSPEC, 1, 8) <= @EndDate
                                       and substring(fSPEC, 90, 1) <> '1'
                                       and substring(fSPEC, 91, 1) <> '1'
                                     order by substring(fSPEC, 1, 8)";

                cmd.Parameters.AddWithValue("@EmplNumber", employeeNumber);
                cmd.Parameters.AddWithValue("@StartDate", startDate.FormatYYYYMMDD());
                cmd.Parameters.AddWithValue("@EndDate", endDate.FormatYYYYMMDD());

                using (SqlDataReader reader = await cmd.ExecuteReaderAsync())
                {
                    if (reader.Read())
                    {
                        curPeriodStart = reader.GetDateTime(reader.GetOrdinal("StartDate"));
                        // When the first stored row starts after startDate, the gap is filled with
                        // the caller's defaults and zero additional days, as if no row had been
                        // stored for it.
                        if (curPeriodStart != startDate)
                        {
                            AppendLeaveAvailableDayDataToList(startDate, curPeriodStart.AddDays(-1), defaultDaysCount, 0, defaultCalcType, result);
                        }

                        curPeriodDefaultDaysCount = reader.GetInt32(reader.GetOrdinal("DaysCount"));
                        curPeriodAdditionalDaysCount = reader.GetInt32(reader.GetOrdinal("AdditionalDaysCount"));
                        curPeriodDaysCalcType = reader.GetString(reader.GetOrdinal("DaysCalcType"));
                        // Each new row closes the previous period on the day before its own start;
                        // two rows with the same start date make that end fall before its start,
                        // so the helper appends nothing for the first of them.
                        while (reader.Read())
                        {
                            DateTime nextPeriodStart = reader.GetDateTime(reader.GetOrdinal("StartDate"));
                            AppendLeaveAvailableDayDataToList(curPeriodStart, nextPeriodStart.AddDays(-1), curPeriodDefaultDaysCount, curPeriodAdditionalDaysCount, curPeriodDaysCalcType, result);

                            curPeriodStart = reader.GetDateTime(reader.GetOrdinal("StartDate"));
                            curPeriodDefaultDaysCount = reader.GetInt32(reader.GetOrdinal("DaysCount"));
                            curPeriodAdditionalDaysCount = reader.GetInt32(reader.GetOrdinal("AdditionalDaysCount"));
                            curPeriodDaysCalcType = reader.GetString(reader.GetOrdinal("DaysCalcType"));
                        }
                        // The last stored row runs to endDate; with rows starting on S1 and S2
                        // inside the range, the output covers startDate..S1-1 with defaults,
                        // S1..S2-1 and S2..endDate.
                        AppendLeaveAvailableDayDataToList(curPeriodStart, endDate, curPeriodDefaultDaysCount, curPeriodAdditionalDaysCount, curPeriodDaysCalcType, result);
                    }
                    else
                    {
                        // No stored rows means the whole range uses the defaults with zero
                        // additional days.
                        AppendLeaveAvailableDayDataToList(startDate, endDate, defaultDaysCount, 0, defaultCalcType, result);
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Return used leave days on period 
        /// </summary>
        /// <param name="employeeNumber">Employee number</param>
        /// <param name="startDate">Start date for get payroll data</param>
        /// <param name="endDate">End date for get payroll date</param>
        /// <param name="leaveTypes">Leave types for filter</param>
        /// <returns>Calculate used leave days regular days, final calculation days and recalled days</returns>
        public async Task<UsedLeaveDays> UsedLeaveDaysFromPayrollAsync(string employeeNumber, DateTime startDate, DateTime endDate, string leaveTypes = "")
        {
            employeeNumber = employeeNumber.Trim();
            // A blank leaveTypes means no type filter, so it is normalized to an empty string
            // instead of being passed on.
            if (string.IsNullOrWhiteSpace(leaveTypes))
            {
                leaveTypes = "";
            }
            else
            {
                leaveTypes = leaveTypes.Trim();
            }

            UsedLeaveDays usedLeaveDays = new UsedLeaveDays();
            // A blank employee number or an inverted range returns an all-zero result without
            // touching the database.
            if (string.IsNullOrWhiteSpace(employeeNumber) || (startDate > endDate))
            {
                return usedLeaveDays;
            }

            List<LeaveRowW1> readerList = new List<LeaveRowW1>();
            using (var cmd = new SqlCommand())
            {
                cmd.Connection = wagesDBService.Connection;
                cmd.CommandType = System.Data.CommandType.Text;

                // Rows are W1 history entries joined to a WgLeave document in state 3, either
                // operation 941 whose DATES value equals the row start or any operation 943, with
                // fSPEC 27 = '1' and fSPEC 43 not '*'; the rest of the columns come from the
                // document body through asf_RekvValue.
                cmd.CommandText = $@"
                   with LeaveRawData
                   as (
                       select substring(w1.fSPEC, 1, 8) as StartDate
                            , substring(w1.fSPEC, 9, 8) as EndDate 
                            , convert(int,substring(w1.fSPEC, 108, 3)) as DaysCount
                            , dbo.asf_RekvValue(WgLeave.fBODY, 'TABTYPE') as DaysCalcType
                            , dbo.asf_RekvValue(WgLeave.fBODY, 'CODT') as TimeSheet
                            , dbo.asf_RekvValue(WgLeave.fBODY, 'WORKSCHEDULE') as WorkSchedule
                            , dbo.asf_RekvValue(WgLeave.fBODY, 'DATESRC') as RecallStartDate
                            , dbo.asf_RekvValue(WgLeave.fBODY, 'DATEERC') as RecallEndDate
                            , dbo.asf_RekvValue(WgLeave.fBODY, 'DNIRECALL') as RecallDaysCount
                            , substring(w1.fSPEC, 30, 1) as FinalCalcSymbol
                            , dbo.asf_RekvValue(WgLeave.fBODY, 'FDNI') as FinalCalcdays
                            , dbo.asf_RekvValue(WgLeave.fBODY, 'DEDRECALC') as DaysMakeNegative
                        from HI w1
                          join DOCS WgLeave on WgLeave.fNAME = 'WgLeave' and WgLeave.fISN = w1.fBASE and WgLeave.fSTATE = 3
                       where w1.fTYPE = 'W1'
                         and (w1.fOP = '941' and  dbo.asf_RekvValue(WgLeave.fBODY, 'DATES') = substring(w1.fSPEC, 1, 8) or w1.fOP = '943')
                         and substring(w1.fSPEC, 27, 1) = '1'
                         and substring(w1.fSPEC, 43, 1) <> '*'    -- Արձակուրդից հետ պահում չէ
                         and substring(w1.fSPEC, 111, 12) = @EmplNumber 
                         and substring(w1.fSPEC, 9, 8) >= @StartDate
                         and (   (substring(w1.fSPEC, 30, 1) <> '*' and substring(w1.fSPEC, 1, 8) <= @EndDate)
                              or (substring(w1.fSPEC, 30, 1) = '*' and substring(w1.fSPEC, 1, 8) <= @EndDateForFinalCalc)
                             )";

                // The type filter is added inside the CTE only when types are given; leaveTypes is
                // a comma-separated list of single characters matched against fSPEC position 44.
                if (!string.IsNullOrWhiteSpace(leaveTypes))
                {
                    cmd.CommandText += $@"
                         and substring(w1.fSPEC, 44, 1) in (select item from dbo.asf_Split_to_table(@LeaveTypes, ','))";
                    cmd.Parameters.AddWithValue("@LeaveTypes", leaveTypes);
                }

                cmd.CommandText += $@"
                      )
                   select StartDate
                        , EndDate
                        , DaysCount
                        , DaysCalcType
                        , TimeSheet
                        , WorkSchedule
                        , RecallStartDate
                        , RecallEndDate
                        , RecallDaysCount
                        , FinalCalcSymbol
                        , FinalCalcdays
                        , DaysMakeNegative
                   from LeaveRawData
                   order by StartDate";

                cmd.Parameters.AddWithValue("@EmplNumber", employeeNumber);
                cmd.Parameters.AddWithValue("@StartDate", startDate.FormatYYYYMMDD());
                cmd.Parameters.AddWithValue("@EndDate", endDate.FormatYYYYMMDD());
                // Rows marked '*' at fSPEC 30 may start one day later than the others: with a
                // period ending on day D, a final-calculation row starting on D+1 is still
                // included, while a regular row must start by D.
                cmd.Parameters.AddWithValue("@EndDateForFinalCalc", endDate.AddDays(1).FormatYYYYMMDD());

                using (var reader = await cmd.ExecuteReaderAsync())
                {
                    // Ordinals are looked up once before the loop instead of once for every field
                    // of every row.
                    int StartDateOrdinal = reader.GetOrdinal("StartDate");
                    int EndDateOrdinal = reader.GetOrdinal("EndDate");
                    int DaysCountOrdinal = reader.GetOrdinal("DaysCount");
                    int DaysCalcTypeOrdinal = reader.GetOrdinal("DaysCalcType");
                    int TimeSheetOrdinal = reader.GetOrdinal("TimeSheet");
                    int WorkScheduleOrdinal = reader.GetOrdinal("WorkSchedule");
                    int RecallStartDateOrdinal = reader.GetOrdinal("RecallStartDate");
                    int RecallEndDateOrdinal = reader.GetOrdinal("RecallEndDate");
                    int RecallDaysCountOrdinal = reader.GetOrdinal("RecallDaysCount");
                    int FinalCalcSymbolOrdinal = reader.GetOrdinal("FinalCalcSymbol");
                    int FinalCalcdaysOrdinal = reader.GetOrdinal("FinalCalcdays");
                    int DaysMakeNegativeOrdinal = reader.GetOrdinal("DaysMakeNegative");

                    while (reader.Read())
                    {
                        LeaveRowW1 leaveRow = new LeaveRowW1()
                        {
                            EmployeeNumber = employeeNumber,
                            LeaveStartDate = reader.GetString(StartDateOrdinal).YYYYMMDDToDate(),
                            LeaveEndDate = reader.GetString(EndDateOrdinal).YYYYMMDDToDate(),
                            DaysCount = reader.GetInt32(DaysCountOrdinal),
                            DaysCalcType = reader.GetString(DaysCalcTypeOrdinal),
                            TimeSheet = reader.GetString(TimeSheetOrdinal),
                            WorkSchedule = reader.GetString(WorkScheduleOrdinal)
                        };

                        // Blank recall fields in the document body become a null date or a zero
                        // count rather than being parsed.
                        if (string.IsNullOrWhiteSpace(reader.GetString(RecallStartDateOrdinal)))
                        {
                            leaveRow.RecallStartDate = null;
                        }
                        else
                        {
                            leaveRow.RecallStartDate = reader.GetString(RecallStartDateOrdinal).YYYYMMDDToDate();
                        }

                        if (string.IsNullOrWhiteSpace(reader.GetString(RecallEndDateOrdinal)))
                        {
                            leaveRow.RecallEndDate = null;
                        }
                        else
                        {
                            leaveRow.RecallEndDate = reader.GetString(RecallEndDateOrdinal).YYYYMMDDToDate();
                        }

                        if (string.IsNullOrWhiteSpace(reader.GetString(RecallDaysCountOrdinal)))
                        {
                            leaveRow.RecallDaysCount = 0;
                        }
                        else
                        {
                            leaveRow.RecallDaysCount = int.Parse(reader.GetString(RecallDaysCountOrdinal));
                        }

                        // Only final-calculation rows keep a FinalCalcDays value: FDNI is parsed
                        // as a decimal, negated when DEDRECALC is '1', and treated as 0 when it
                        // does not parse.
                        if (reader.GetString(FinalCalcSymbolOrdinal).Trim() == "*")
                        {
                            leaveRow.IsFinalCalc = true;
                            decimal finalCalcdays;
                            if (decimal.TryParse(reader.GetString(FinalCalcdaysOrdinal), out finalCalcdays))
                            {
                                if (reader.GetString(DaysMakeNegativeOrdinal).Trim() == "1")
                                {
                                    leaveRow.FinalCalcDays = -finalCalcdays;
                                }
                                else
                                {
                                    leaveRow.FinalCalcDays = finalCalcdays;
                                }
                            }
                            else
                            {
                                leaveRow.FinalCalcDays = 0m;
                            }
                        }
                        else
                        {
                            leaveRow.IsFinalCalc = false;
                            leaveRow.FinalCalcDays = 0m;
                        }

                        // Rows are buffered and the reader is disposed before any recount, so the
                        // calendar lookups made by IntersectLeaveRowWithPeriodAsync never run
                        // while this reader is open on the shared connection.
                        readerList.Add(leaveRow);
                    }
                }
            }

            // Final-calculation days are added as stored without clipping, whereas regular rows
            // are first trimmed to the period and their days and recall days recounted when
            // needed.
            foreach (LeaveRowW1 leaveRowW1 in readerList)
            {
                if (leaveRowW1.IsFinalCalc)
                {
                    usedLeaveDays.FinalCalcDays += leaveRowW1.FinalCalcDays;
                }
                else
                {
                    await IntersectLeaveRowWithPeriodAsync(leaveRowW1, startDate, endDate);
                    usedLeaveDays.RegularDays += leaveRowW1.DaysCount;
                    usedLeaveDays.RecalledDays += leaveRowW1.RecallDaysCount;
                }
            }

            return usedLeaveDays;
        }

        /// <summary>
        /// Mutates leaveRow in place: it clips the leave dates to the period, recounts DaysCount
        /// only if a bound moved, then drops, keeps or clips the recall range against the clipped
        /// leave dates.
        /// </summary>
        private async Task IntersectLeaveRowWithPeriodAsync(LeaveRowW1 leaveRow, DateTime periodStart, DateTime periodEnd)
        {
            bool daysCountHasChanged = false;
            // Example: for a leave running from the 25th of one month to the 5th of the next and a
            // period that starts on the 1st of that next month, the start becomes the 1st and
            // DaysCount is recounted for the 1st through the 5th.
            if (leaveRow.LeaveStartDate < periodStart)
            {
                leaveRow.LeaveStartDate = periodStart;
                daysCountHasChanged = true;
            }

            if (leaveRow.LeaveEndDate > periodEnd)
            {
                leaveRow.LeaveEndDate = periodEnd;
                daysCountHasChanged = true;
            }
            if (daysCountHasChanged)
            {
                leaveRow.DaysCount = await DaysCountForTabelAndWorkScheduleAsync(leaveRow.LeaveStartDate, leaveRow.LeaveEndDate, leaveRow.EmployeeNumber, leaveRow.TimeSheet, leaveRow.WorkSchedule, leaveRow.DaysCalcType);
            }

            // A recall lying wholly after or wholly before the clipped leave no longer overlaps
            // it, so its dates are cleared and its count drops to zero.
            if (leaveRow.RecallStartDate != null)
            {
                if (leaveRow.RecallStartDate.Value > leaveRow.LeaveEndDate)
                {
                    leaveRow.RecallStartDate = null;
                    leaveRow.RecallEndDate = null;
                    leaveRow.RecallDaysCount = 0;
                }
                else if (leaveRow.RecallEndDate.Value < leaveRow.LeaveStartDate)
                {
                    leaveRow.RecallStartDate = null;
                    leaveRow.RecallEndDate = null;
                    leaveRow.RecallDaysCount = 0;
                }
                else
                {
                    // The flag is reset so that only a change to the recall bounds, not the
                    // earlier leave clipping, triggers a recount of RecallDaysCount.
                    daysCountHasChanged = false;
                    if (leaveRow.RecallStartDate.Value < leaveRow.LeaveStartDate)
                    {
                        leaveRow.RecallStartDate = leaveRow.LeaveStartDate;
                        daysCountHasChanged = true;
                    }
                    if (leaveRow.RecallEndDate.Value > leaveRow.LeaveEndDate)
                    {
                        leaveRow.RecallEndDate = leaveRow.LeaveEndDate;
                        daysCountHasChanged = true;
                    }
                    if (daysCountHasChanged)
                    {
                        leaveRow.RecallDaysCount = await DaysCountForTabelAndWorkScheduleAsync(leaveRow.RecallStartDate.Value, leaveRow.RecallEndDate.Value, leaveRow.EmployeeNumber, leaveRow.TimeSheet, leaveRow.WorkSchedule, leaveRow.DaysCalcType);
                    }
                }
            }
        }

        /// <summary>
        /// Picks a day-counting source: the timesheet when a timesheet code is present, then the
        /// work schedule, each used only for calc types "1" and "4"; every other case falls back to
        /// the global calendar with the given calc type.
        /// </summary>
        private async Task<int> DaysCountForTabelAndWorkScheduleAsync(DateTime startDate, DateTime endDate, string employeeNumber, string tabelCode, string workSchedule, string daysCalcType)
        {
            if (!string.IsNullOrWhiteSpace(tabelCode))
            {
                // A timesheet with a calc type other than "1" or "4" is skipped, and the
                // work-schedule check below applies the same type test, so such rows end up on the
                // global calendar.
                if ((daysCalcType == "1") || (daysCalcType == "4"))
                {
                    return await wagesDBService.CalendarRepository.DaysCountForEmployeeFromTabelAsync(employeeNumber, startDate, endDate, tabelCode, daysCalcType);
                }
            }

            if (!string.IsNullOrWhiteSpace(workSchedule))
            {
                if ((daysCalcType == "1") || (daysCalcType == "4"))
                {
                    return await wagesDBService.CalendarRepository.WorkingDaysCountForEmployeeFromWorkScheduleAsync(employeeNumber, startDate, endDate, workSchedule);
                }
            }

            return await wagesDBService.CalendarRepository.DaysCountFromGlobalCalendarAsync(startDate, endDate, daysCalcType);
        }

        /// <summary>
        /// Appends one-year slices starting at startDate until endDate is reached; AnnualDays and
        /// AnnualAdditionalDays keep the full yearly figures, while the last slice, if cut short,
        /// has its available and additional days adjusted by
        /// CorrectAvailableAndAdditionalDaysForPeriod.
        /// </summary>
        private static void AppendLeaveAvailableDayDataToList(DateTime startDate, 
                                                              DateTime endDate, 
                                                              decimal availableDaysCount, 
                                                              decimal additionalDaysCount, 
                                                              string daysCalcType, 
                                                              List<LeaveAvailableDays> leaveAvailableDaysList)
        {
            // A startDate after endDate appends nothing, which is how empty periods from the
            // caller are skipped.
            while (startDate <= endDate)
            {
                LeaveAvailableDays laDays = new LeaveAvailableDays()
                {
                    StartDate = startDate,
                    EndDate = startDate.AddYears(1).AddDays(-1),
                    AvailableDays = availableDaysCount,
                    AdditionalDays = additionalDaysCount,
                    DaysCalcType = daysCalcType,
                    AnnualDays = availableDaysCount,
                    AnnualAdditionalDays = additionalDaysCount
                };

                // Example: a range spanning 30 months gives two full one-year slices and a final
                // 6-month slice that is cut to endDate and corrected; a range of exactly one year
                // gives a single slice whose end equals endDate, so it is not corrected.
                if (laDays.EndDate > endDate)
                {
                    laDays.EndDate = endDate;
                    laDays.CorrectAvailableAndAdditionalDaysForPeriod();
                    leaveAvailableDaysList.Add(laDays);
                    break;
                }
                leaveAvailableDaysList.Add(laDays);
                // The next slice starts the day after this one ends, so slices never overlap and
                // leave no gaps.
                startDate = laDays.EndDate.AddDays(1);
            }
        }

        /// <summary>
        /// Holds one parsed W1 leave row; IntersectLeaveRowWithPeriodAsync overwrites its dates and
        /// counts while clipping it to the requested period.
        /// </summary>
        private class LeaveRowW1
        {
            public string EmployeeNumber { get; set; }
            public DateTime LeaveStartDate { get; set; }
            public DateTime LeaveEndDate { get; set; }
            public int DaysCount { get; set; }
            public string DaysCalcType { get; set; }
            public string TimeSheet { get; set; }
            public string WorkSchedule { get; set; }
            /// <summary>
            /// Null when the document has no recall, or after the recall was found to fall outside
            /// the clipped leave.
            /// </summary>
            public DateTime? RecallStartDate { get; set; }
            public DateTime? RecallEndDate { get; set; }
            public int RecallDaysCount { get; set; }
            public bool IsFinalCalc { get; set; }
            /// <summary>
            /// Set only when IsFinalCalc is true, already signed according to DEDRECALC; otherwise
            /// 0.
            /// </summary>
            public decimal FinalCalcDays { get; set; }
        }
    }
}
