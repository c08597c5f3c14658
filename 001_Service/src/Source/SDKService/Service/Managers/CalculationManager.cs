/*
 * Sums one employee's payable and paid amounts for a calendar month from stored facts, sorting
 * them by operation code into the four totals of a PayableAndPaidAmount. If the month lies outside
 * the configured display window, the result is all zeros. It is also all zeros if the fact query
 * returns null.
 */
using Dapper;
using QuataVik.Enterpise.Service.Entities;
using QuataVik.Enterpise.Service.Entities.Enums;
using QuataVik.Enterpise.Service.Model;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Threading.Tasks;
using QuataVik.Enterpise.Service.Utils;

namespace QuataVik.Enterpise.Service.Managers
{
    public class CalculationManager
    {
        private readonly WagesDBService wagesDBService;
        public CalculationManager(WagesDBService wagesDBService)
        {
            this.wagesDBService = wagesDBService;
        }

        public async Task<PayableAndPaidAmount> GetPayableAndPaidAmountAsync(string employeeNumber, int calcYear, int calcMonth)
        {
            var employee = await wagesDBService.EmployeeRepository.GetEmplBaseAsync(employeeNumber);
            var startDate = new DateTime(calcYear, calcMonth, 1);
            // The range covers the whole calendar month. For calcMonth 4 it runs from day 1 to day
            // 30, because one month ahead minus one day lands on the month's last day.
            var endDate = startDate.AddMonths(1).AddDays(-1);
            var payableAndPaidAmount = new PayableAndPaidAmount(); 
            var showCalcFromDate = await wagesDBService.ParamManager.GetShowCalcDataFromDateAsync();
            // Both window bounds are cut to the first of their month, so the check below compares
            // whole months. A startDate equal to the truncated to-date still passes.
            showCalcFromDate = new DateTime(showCalcFromDate.Year, showCalcFromDate.Month, 1);
            var showCalcToDate = await wagesDBService.ParamManager.GetShowCalcDataToDateAsync();
            showCalcToDate = new DateTime(showCalcToDate.Year, showCalcToDate.Month, 1);
            if(startDate < showCalcFromDate || startDate > showCalcToDate)
            {
                return payableAndPaidAmount;
            }
            var facts = await wagesDBService.HIRepository.LoadFactByObjectAsync("W2",
            employee.EmployeeDocIsn, startDate, endDate, "+951 953 971 973");
            if(facts == null)
            {
                return payableAndPaidAmount;
            }
            // Each fact adds its Sum to the total matching its Op, and several facts with the same
            // Op accumulate. Facts with any other Op change nothing.
            foreach(var fact in facts)
            {
                if(fact.Op == "951")
                {
                    payableAndPaidAmount.PayableAmount += fact.Sum;
                }
                if (fact.Op == "953")
                {
                    payableAndPaidAmount.PayablePrepaymentAmount += fact.Sum;
                }
                if (fact.Op == "971")
                {
                    payableAndPaidAmount.PaidAmount += fact.Sum;
                }
                if (fact.Op == "973")
                {
                    payableAndPaidAmount.PaidPrepaymentAmount += fact.Sum;
                }
            }
            return payableAndPaidAmount;
        }
    }
}
