/*
 * Computes an employee's leave balance on a date by combining figures from the leave repository:
 * the first regular leave type, the calculation start, a fixed remainder, accrued and additional
 * days by period, corrections and days used in payroll. Each later query covers CalcStartDate to
 * onDate, so the remainder step must run before them.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using QuataVik.Enterpise.Service.Entities;
using QuataVik.Enterpise.Service.Model;

namespace QuataVik.Enterpise.Service.Managers
{
    /// <summary>
    /// Օգտագործելի արձակուրդային օրերը տրված ամսաթվի դրությամբ
    /// </summary>
    public class LeaveManager
    {
        private readonly WagesDBService wagesDBService;

        public LeaveManager(WagesDBService wagesDBService)
        {
            this.wagesDBService = wagesDBService;
        }

        public async Task<LeaveDays> LeaveDaysDataAsync(string employeeNumber, DateTime onDate)
        {
            var leaveRepository = wagesDBService.LeaveRepository;
            // Drops the time so that onDate compares by day.
            onDate = onDate.Date;
            // A regular leave type must exist; a null result fails when DaysCalcType is read.
            LeaveType regularLeave = await leaveRepository.FirstRegularLeave();
            var result = new LeaveDays
            {
                EmployeeNumber = employeeNumber,
                OnDate = onDate,
                DaysCalcType = regularLeave.DaysCalcType,
                CalcStartDate = await leaveRepository.LeaveCalcStartDateAsync(employeeNumber)
            };

            // The last fixed remainder restarts the count from its date
            LeaveRemainderDays remainder = await leaveRepository.LeaveRemainderDaysOnDateAsync(employeeNumber, onDate);
            if (remainder != null && remainder.StartDate >= result.CalcStartDate)
            {
                result.CalcStartDate = remainder.StartDate;
                result.RemainderDays = remainder.RemainderDays;
                result.DaysCalcType = remainder.DaysCalcType;
            }
            // A start after onDate leaves nothing to count, so only the values set so far are
            // returned.
            if (result.CalcStartDate > onDate)
            {
                return result;
            }

            var periods = await leaveRepository.LeaveAvailableDaysByPeriodsAsync(employeeNumber, result.CalcStartDate, onDate,
                                                                                 regularLeave.AnnualLeaveDays, regularLeave.DaysCalcType);
            // Sum over an empty list is 0, so missing periods or corrections add nothing.
            result.AccruedDays = periods.Sum(p => p.AvailableDays);
            result.AdditionalDays = periods.Sum(p => p.AdditionalDays);

            var corrections = await leaveRepository.LeaveCorrectionDaysInPeriodAsync(employeeNumber, result.CalcStartDate, onDate);
            result.CorrectionDays = corrections.Sum(c => c.CorrectionDays);

            UsedLeaveDays used = await leaveRepository.UsedLeaveDaysFromPayrollAsync(employeeNumber, result.CalcStartDate, onDate);
            result.UsedDays = used.RegularDays - used.RecalledDays + used.FinalCalcDays;

            // For example, remainder 5, accrued 10, additional 2, corrections −1 and used 8 − 2 +
            // 1 = 7 give 5 + 10 + 2 − 1 − 7 = 9.
            result.AvailableDays = result.RemainderDays + result.AccruedDays + result.AdditionalDays
                                   + result.CorrectionDays - result.UsedDays;
            return result;
        }
    }
}
