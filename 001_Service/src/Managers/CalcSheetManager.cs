/*
 * Builds one employee's monthly calculation sheet from wage-system data. GetAsync fills the header
 * from the employee record. It returns an Empty sheet if the month lies outside the configured
 * viewing window or if no calculation facts come back. Otherwise it loads two fact lists into the
 * calcData and preCalcData fields, and the Add… methods run in a fixed order. Each Add… method
 * scans those fields, sorts facts by their trimmed operation code and by flag characters at fixed
 * positions in the Spec string, then fills and sorts one grid of the sheet and adds to its totals.
 * Display names come from the fact itself or from elements of the "WgCodRs" folder.
 */
using QuataVik.Enterpise.Service.Entities;
using QuataVik.Enterpise.Service.Model;
using QuataVik.Enterpise.Service.Utils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace QuataVik.Enterpise.Service.Managers
{
    /// <summary>
    /// The fact lists for a request live in instance fields, so one GetAsync call must finish
    /// before another starts on the same instance; otherwise the Add… methods would read the other
    /// call's facts.
    /// </summary>
    public class CalcSheetManager
    {
        public CalcSheetManager(WagesDBService wagesDBService)
        {
            this.wagesDBService = wagesDBService;
        }


        /// <summary>
        /// Returns a sheet whose Status tells the caller whether the grids were filled; an Empty
        /// sheet still carries the year, month and employee header, plus a localized Comment giving
        /// the reason.
        /// </summary>
        public async Task<CalculationSheet> GetAsync(string employeeNumber, int calcYear, int calcMonth)
        {
            CalculationSheet calcSheet = new CalculationSheet();
            calcSheet.CalcYear = calcYear;
            calcSheet.CalcMonth = calcMonth;

            // The header is filled before the period check, so an Empty sheet still identifies the
            // employee.
            EmplBase emplBase = await wagesDBService.EmployeeRepository.GetEmplBaseAsync(employeeNumber);
            calcSheet.EmployeeDocIsn = emplBase.EmployeeDocIsn;
            calcSheet.EmployeeNumber = emplBase.EmplyeeNumber;
            calcSheet.EmployeeName = emplBase.Name;

            // Check whether the given (year and month) lies within the period allowed for viewing.
            DateTime startOfTempDataPeriod = await wagesDBService.ParamManager.GetShowCalcDataFromDateAsync();
            // Both bounds are cut back to the first day of their month, so a from-date or to-date
            // in the middle of a month still makes that whole month viewable.
            startOfTempDataPeriod = new DateTime(startOfTempDataPeriod.Year, startOfTempDataPeriod.Month, 1);
            DateTime endOfTempDataPeriod = await wagesDBService.ParamManager.GetShowCalcDataToDateAsync();
            endOfTempDataPeriod = new DateTime(endOfTempDataPeriod.Year, endOfTempDataPeriod.Month, 1);
            // The requested month, as its first day, is compared with both bounds inclusively;
            // only months strictly before the start or after the end are refused.
            if ((new DateTime(calcYear, calcMonth, 1) < startOfTempDataPeriod)
                || (new DateTime(calcYear, calcMonth, 1) > endOfTempDataPeriod))    // Nothing can be shown for this month
            {
                calcSheet.Status = CalculationStatus.Empty;
                calcSheet.Comment = EnterpiseResources.DataIsTempUnavailableForViewing(wagesDBService.Resources);
                return calcSheet;
            }
            // The "W1" facts are read only by GetMaxDaysForAccrDedCode and
            // GetMaxHoursForAccrDedCode, and both of them return 0 when this list is null, so a
            // null result here does not stop the sheet.
            preCalcData = await wagesDBService.HIRepository.LoadFactByObjectAsync("W1", calcSheet.EmployeeDocIsn, calcSheet.StartDate, calcSheet.EndDate, "");
            // The "W2" facts feed every grid; the excluded-code string is passed with a leading
            // "-", unlike the empty filter used for "W1".
            calcData = await wagesDBService.HIRepository.LoadFactByObjectAsync("W2", calcSheet.EmployeeDocIsn, calcSheet.StartDate, calcSheet.EndDate, "-" + ExcludedSystemCodes);
            // Only a missing "W2" list counts as an unfinished calculation, and the Add… methods
            // would fail on a null calcData if this check were removed.
            if (calcData == null)
            {
                calcSheet.Status = CalculationStatus.Empty;
                calcSheet.Comment = EnterpiseResources.CalculationIsNotCompleted(wagesDBService.Resources);
                return calcSheet;
            }

            calcSheet.Status = CalculationStatus.OK;
            // The month is formatted without padding, so month 7 appears as "/7", not "/07".
            calcSheet.Comment = String.Format(EnterpiseResources.CalculationSheet(wagesDBService.Resources) + " ({0}/{1})", calcSheet.CalcYear, calcSheet.CalcMonth);

            // Each step reads the fields loaded above, and all steps write to the same sheet; an
            // exception in any step, such as an unimplemented code, aborts the whole call.
            await AddSalaryDataToCalcSheet(calcSheet);
            await AddAccrualDataToCalcSheet(calcSheet);
            await AddDeductionDataToCalcSheet(calcSheet);
            await AddPayableDataToCalcSheet(calcSheet);
            await AddPaidDataToCalcSheet(calcSheet);
            await AddDebtDataToCalcSheet(calcSheet);
            await AddOtherCalcDataToCalcSheet(calcSheet);

            return calcSheet;
        }

        /// <summary>
        /// Salary rows come from the employee's accrual/deduction orders, not from the calculated
        /// facts.
        /// </summary>
        async Task AddSalaryDataToCalcSheet(CalculationSheet calcSheet)
        {
            List<AccrDedOrder> hAccrDedOrderList = await wagesDBService.AccrDedOrderRepository.GetListAsync(calcSheet.EmployeeDocIsn);
            foreach (var item in hAccrDedOrderList)
            {
                // Keeps main orders whose active span overlaps the sheet period: the order starts
                // on or before the period end, and it is either open-ended or ends on or after the
                // period start.
                if (item.MainOrder && item.StartDate <= calcSheet.EndDate
                    && ((item.EndDate != null && (DateTime)item.EndDate >= calcSheet.StartDate)
                        || (item.EndDate == null)))
                {
                    FolderElement folderElement = await wagesDBService.FolderRepository.FolderElPropAsync("WgCodRs", item.AccrDedCode.Trim());
                    // The folder element for the order's code decides whether the order is a
                    // salary item, through the flag at Spec position 34.
                    if (folderElement.Spec.SubstringOneBased(34, 1) == "1")  // Salary item
                    {
                        CalculationSheet.SalaryItem salaryItem = new CalculationSheet.SalaryItem();
                        salaryItem.Code = item.AccrDedCode;
                        salaryItem.Name = item.AccrDedName;
                        // A blank order name falls back to the folder element's Com text.
                        if (string.IsNullOrWhiteSpace(salaryItem.Name))
                        {
                            salaryItem.Name = folderElement.Com.Trim();
                        }
                        // Orders with neither a timesheet code nor a work-schedule code get 0
                        // maximum days and hours, without a lookup in the "W1" facts.
                        if (string.IsNullOrWhiteSpace(item.TimeSheetCode) && string.IsNullOrWhiteSpace(item.WorkScheduleCode))
                        {
                            salaryItem.MaxDays = 0;
                            salaryItem.MaxHours = 0;
                        }
                        else
                        {
                            salaryItem.MaxDays = GetMaxDaysForAccrDedCode(item);
                            salaryItem.MaxHours = GetMaxHoursForAccrDedCode(item);
                        }
                        salaryItem.Amount = item.Sum;
                        calcSheet.SalaryItems.Add(salaryItem);
                    }
                }
            }
            // Salary rows are ordered by code after all of them are collected.
            calcSheet.SalaryItems.Sort((item1, item2) => { return item1.Code.CompareTo(item2.Code); });
        }

        async Task AddAccrualDataToCalcSheet(CalculationSheet calcSheet)
        {
            // A user-defined code goes only to the user-defined handler, and a system code only if
            // it is listed for this grid; the handlers then drop facts whose Spec flag marks them
            // as deductions.
            foreach (var item in calcData)
            {
                if (IsUserDefinedCode(item.Op))
                {
                    await AddUserDefinedAccrualCodeToCalcData(item, calcSheet);
                }
                else if (IsSystemCodeWhichMustAppearInAccrualsGrid(item.Op))
                {
                    await AddSystemAccrualCodeToCalcData(item, calcSheet);
                }
            }
            calcSheet.AccrualItems.Sort((item1, item2) => { return item1.Code.CompareTo(item2.Code); });
        }

        async Task AddDeductionDataToCalcSheet(CalculationSheet calcSheet)
        {
            // Runs over the same facts as the accrual pass; the accrual/deduction flag at Spec
            // position 123 puts each fact into just one of the two grids.
            foreach (var item in calcData)
            {
                if (IsUserDefinedCode(item.Op))
                {
                    await AddUserDefinedDeductionCodeToCalcData(item, calcSheet);
                }
                else if (IsSystemCodeWhichMustAppearInDeductionsGrid(item.Op))
                {
                    await AddSystemDeductionCodeToCalcData(item, calcSheet);
                }
            }
            calcSheet.DeductionItems.Sort((item1, item2) => { return item1.Code.CompareTo(item2.Code); });
        }

        async Task AddPayableDataToCalcSheet(CalculationSheet calcSheet)
        {
            foreach (var item in calcData)
            {
                if (IsSystemCodeWhichMustAppearInPayableGrid(item.Op))
                {
                    CalculationSheet.PayableItem payableItem = new CalculationSheet.PayableItem();
                    // The payable list holds only 951 and 953, so every row added here has its
                    // code, name and sum set.
                    if (item.Op == "951")
                    {
                        payableItem.Code = item.Op;
                        payableItem.Name = await GetNameOfAccrDedCodeFromFact(item);
                        payableItem.Sum = item.Sum;
                    }
                    if (item.Op == "953")
                    {
                        payableItem.Code = item.Op;
                        payableItem.Name = await GetNameOfAccrDedCodeFromFact(item);
                        payableItem.Sum = item.Sum;
                    }
                    calcSheet.PayableItems.Add(payableItem);
                }
            }
            calcSheet.PayableItems.Sort((item1, item2) => { return item1.Code.CompareTo(item2.Code); });
        }

        async Task AddPaidDataToCalcSheet(CalculationSheet calcSheet)
        {
            foreach (var item in calcData)
            {
                if (IsSystemCodeWhichMustAppearInPaidGrid(item.Op))
                {
                    CalculationSheet.PaidItem paidItem = new CalculationSheet.PaidItem();

                    if (item.Op == "971")
                    {
                        paidItem.Code = item.Op;
                        paidItem.Name = await GetNameOfAccrDedCodeFromFact(item);
                        paidItem.Sum = item.Sum;
                        // The payment date is read as an eight-character YYYYMMDD value starting
                        // at Spec position 17.
                        paidItem.Date = item.Spec.SubstringOneBased(17, 8).YYYYMMDDToDate();
                    }
                    if (item.Op == "972")
                    {
                        paidItem.Code = item.Op;
                        paidItem.Name = await GetNameOfAccrDedCodeFromFact(item);
                        paidItem.Sum = item.Sum;
                        paidItem.Date = item.Spec.SubstringOneBased(17, 8).YYYYMMDDToDate();
                    }
                    if (item.Op == "973")
                    {
                        paidItem.Code = item.Op;
                        paidItem.Name = await GetNameOfAccrDedCodeFromFact(item);
                        paidItem.Sum = item.Sum;
                        paidItem.Date = item.Spec.SubstringOneBased(17, 8).YYYYMMDDToDate();
                    }
                    if (item.Op == "974")
                    {
                        // Throwing here aborts the whole sheet rather than leaving out one payment
                        // row.
                        throw new RESTException(string.Format("The code {0} is not implemented.", item.Op.Trim()));
                    }
                    calcSheet.PaidItems.Add(paidItem);
                    // TotalPayments adds up every paid row, with no exclusion flag as in the
                    // accrual and deduction totals.
                    calcSheet.TotalPayments += paidItem.Sum;
                }
            }
            // Dated rows come first in ascending date order and undated rows after them; rows with
            // equal dates, or with no date, are ordered by code.
            calcSheet.PaidItems.Sort((item1, item2) =>
            {
                int result = 0;
                if (item1.Date != null)
                {
                    if (item2.Date != null)
                    {
                        result = ((DateTime)item1.Date).CompareTo(item2.Date);
                    }
                    else
                    {
                        result = -1;
                    }
                }
                else if (item2.Date != null)
                {
                    result = 1;
                }
                if (result == 0)
                {
                    result = item1.Code.CompareTo(item2.Code);
                }
                return result;
            });
        }

        async Task AddDebtDataToCalcSheet(CalculationSheet calcSheet)
        {
            foreach (var item in calcData)
            {
                if (IsSystemCodeWhichMustAppearInDebtGrid(item.Op))
                {
                    CalculationSheet.DebtItem debtItem = new CalculationSheet.DebtItem();
                    if (item.Op == "952")
                    {
                        debtItem.Code = item.Op;
                        debtItem.Name = await GetNameOfAccrDedCodeFromFact(item);
                        // Code 952 is stored as an absolute value, so a negative fact sum shows as
                        // a positive debt.
                        debtItem.Sum = Math.Abs(item.Sum);
                    }
                    if (item.Op == "975")
                    {
                        // Code 975 takes its name and sum from ProcessDeponentCode, and its sum
                        // keeps its sign.
                        await ProcessDeponentCode(item, debtItem);
                    }
                    calcSheet.DebtItems.Add(debtItem);
                }
            }
            calcSheet.DebtItems.Sort((item1, item2) => { return item1.Code.CompareTo(item2.Code); });
        }

        async Task AddOtherCalcDataToCalcSheet(CalculationSheet calcSheet)
        {
            foreach (var item in calcData)
            {
                if (IsSystemCodeWhichMustAppearOtherCalcDataGrid(item.Op))
                {
                    CalculationSheet.OtherCalcItem otherItem = new CalculationSheet.OtherCalcItem();
                    otherItem.Code = item.Op;
                    otherItem.Name = await GetNameOfAccrDedCodeFromFact(item);
                    otherItem.Sum = item.Sum;
                    // Other rows are dated by the fact's OpDate field, not by a date parsed from
                    // Spec.
                    otherItem.Date = item.OpDate;
                    calcSheet.OtherCalcItems.Add(otherItem);
                }
            }
            calcSheet.OtherCalcItems.Sort((item1, item2) => { return item1.Code.CompareTo(item2.Code); });
        }

        /// <summary>
        /// Compares the trimmed code as a string against "900" and "999": "150" sorts before "900"
        /// and is user-defined, "951" falls inside and is not, and "1000" also sorts before "900"
        /// and counts as user-defined.
        /// </summary>
        bool IsUserDefinedCode(string code)
        {
            code = code.Trim();
            return (String.Compare(code, "900") == -1)
                || (String.Compare(code, "999") == 1);
        }

        bool IsSystemCodeWhichMustAppearInAccrualsGrid(string code)
        {
            code = code.Trim();
            // Wrapping the code in commas and prefixing the list with one means only whole entries
            // match; for example "91" becomes ",91," and does not match inside ",915,". An entry
            // matches only if a comma follows it in the list.
            return ("," + SystemCodesInAccrualsGrid).Contains("," + code + ",");
        }

        bool IsSystemCodeWhichMustAppearInDeductionsGrid(string code)
        {
            code = code.Trim();
            return ("," + SystemCodesInDeductionsGrid).Contains("," + code + ",");
        }

        bool IsSystemCodeWhichMustAppearInPaidGrid(string code)
        {
            code = code.Trim();
            return ("," + SystemCodesInPaidCalcDataGrid).Contains("," + code + ",");
        }

        bool IsSystemCodeWhichMustAppearInPayableGrid(string code)
        {
            code = code.Trim();
            return ("," + SystemCodesInPayableCalcDataGrid).Contains("," + code + ",");
        }

        bool IsSystemCodeWhichMustAppearInDebtGrid(string code)
        {
            code = code.Trim();
            return ("," + SystemCodesInDebtCalcDataGrid).Contains("," + code + ",");
        }

        bool IsSystemCodeWhichMustAppearOtherCalcDataGrid(string code)
        {
            code = code.Trim();
            return ("," + SystemCodesInOtherCalcDataGrid).Contains("," + code + ",");
        }

        /// <summary>
        /// Adds a user-defined fact to the accrual grid if Spec position 123 holds "1", then adds
        /// its sum to TotalAccruals unless the item is tax-only.
        /// </summary>
        async Task AddUserDefinedAccrualCodeToCalcData(Fact fact, CalculationSheet calcSheet)
        {
            //If not accrual, 
            if (fact.Spec.SubstringOneBased(123, 1) != "1")
            {
                return;
            }

            CalculationSheet.ADItem adItem = new CalculationSheet.ADItem();

            await ProcessCommonPartOfStandardAccrDedItem(fact, adItem);

            // Tax amounts are attached only when the tax year-month differs from the item's start
            // month; they are read as 13-character numbers from Spec positions 214 and 227.
            if (adItem.OtherTaxYearMonth)
            {
                decimal curSum;
                decimal.TryParse(fact.Spec.SubstringOneBased(214, 13), out curSum);
                // A field that fails to parse leaves curSum at 0, so it is skipped, just as a real
                // zero amount is.
                if (curSum != 0)
                {
                    adItem.Taxes.Add("911", curSum);
                }
                decimal.TryParse(fact.Spec.SubstringOneBased(227, 13), out curSum);
                if (curSum != 0)
                {
                    adItem.Taxes.Add("903", curSum);
                }
            }

            calcSheet.AccrualItems.Add(adItem);
            if (!adItem.ExcludeFromTotals)
            {
                calcSheet.TotalAccruals += adItem.Sum;
            }
        }

        /// <summary>
        /// Mirrors the accrual handler with the flag test reversed: any value other than "1" at
        /// Spec position 123, a blank included, counts as a deduction.
        /// </summary>
        async Task AddUserDefinedDeductionCodeToCalcData(Fact fact, CalculationSheet calcSheet)
        {
            //If it is not deduction
            if (fact.Spec.SubstringOneBased(123, 1) == "1")
            {
                return;
            }

            CalculationSheet.ADItem adItem = new CalculationSheet.ADItem();

            await ProcessCommonPartOfStandardAccrDedItem(fact, adItem);

            if (adItem.OtherTaxYearMonth)
            {
                decimal curSum;
                decimal.TryParse(fact.Spec.SubstringOneBased(214, 13), out curSum);
                if (curSum != 0)
                {
                    adItem.Taxes.Add("911", curSum);
                }
                decimal.TryParse(fact.Spec.SubstringOneBased(227, 13), out curSum);
                if (curSum != 0)
                {
                    adItem.Taxes.Add("903", curSum);
                }
            }

            calcSheet.DeductionItems.Add(adItem);
            if (!adItem.ExcludeFromTotals)
            {
                calcSheet.TotalDeductions += adItem.Sum;
            }
        }

        /// <summary>
        /// Handles the system codes listed for the accrual grid; facts whose flag marks them as
        /// deductions are dropped before the switch.
        /// </summary>
        async Task AddSystemAccrualCodeToCalcData(Fact fact, CalculationSheet calcSheet)
        {
            //If not accrual, 
            if (fact.Spec.SubstringOneBased(123, 1) != "1")
            {
                return;
            }

            CalculationSheet.ADItem adItem = new CalculationSheet.ADItem();

            // The switch tests the untrimmed Op, so an Op with padding reaches the default branch
            // and throws.
            switch (fact.Op)
            {
                //907, 908, 909, 910
                case "907":
                case "908":
                case "909":
                case "910":
                    // Codes 907–910 take only their code, name and sum; every other field is set
                    // to its neutral value, with no dates and no taxes.
                    adItem.Code = fact.Op.Trim();
                    adItem.Name = await GetNameOfAccrDedCodeFromFact(fact);
                    adItem.IsAccrual = true;
                    adItem.Sum = fact.Sum;
                    adItem.IsMainOrder = false;
                    adItem.IsOnlyForTaxes = false;
                    adItem.ExcludeFromTotals = false;
                    adItem.WorkedDays = 0;
                    adItem.WorkedHours = 0;
                    adItem.StartDate = null;
                    adItem.EndDate = null;
                    adItem.OtherTaxYearMonth = false;
                    adItem.Taxes = new Dictionary<string, decimal>();
                    break;
                //Other accrual (915, 916, 917, 918, 919, 920)
                case "915":
                case "916":
                case "917":
                case "918":
                case "919":
                case "920":
                    await ProcessCommonPartOfStandardAccrDedItem(fact, adItem);
                    break;
                //Accrual (931, 932, 933, 934)
                case "931":
                case "932":
                case "933":
                case "934":
                    await ProcessCommonPartOfStandardAccrDedItem(fact, adItem);
                    break;
                //Accrual (941, 945, 946)
                case "941":
                case "945":
                case "946":
                    await ProcessCommonPartOfStandardAccrDedItem(fact, adItem);
                    break;
                //Accrual (942 ,943 ,947 ,948)
                case "942":
                case "943":
                case "947":
                case "948":
                    await Process_942_943_947_948(fact, adItem);
                    break;
                // Any accrual-grid code without a case here stops the sheet with an exception.
                default:
                    throw new RESTException(string.Format("The code {0} is not implemented.", fact.Op.Trim()));
            }

            calcSheet.AccrualItems.Add(adItem);
            if (!adItem.ExcludeFromTotals)
            {
                calcSheet.TotalAccruals += adItem.Sum;
            }
        }

        /// <summary>
        /// Handles the system codes listed for the deduction grid; codes 915–920 appear in both
        /// grids, and the Spec flag decides which one receives the row.
        /// </summary>
        async Task AddSystemDeductionCodeToCalcData(Fact fact, CalculationSheet calcSheet)
        {
            //If it is not deduction
            if (fact.Spec.SubstringOneBased(123, 1) == "1")
            {
                return;
            }

            CalculationSheet.ADItem adItem = new CalculationSheet.ADItem();

            switch (fact.Op)
            {
                //901, 902, 903, 904, 905, 906, 911, 913, 914
                case "901":
                case "902":
                case "903":
                case "904":
                case "905":
                case "906":
                case "911":
                case "913":
                case "914":
                    // Codes 901–906, 911, 913 and 914 are set up like codes 907–910 in the accrual
                    // handler, except that IsAccrual is false.
                    adItem.Code = fact.Op.Trim();
                    adItem.Name = await GetNameOfAccrDedCodeFromFact(fact);
                    adItem.IsAccrual = false;
                    adItem.Sum = fact.Sum;
                    adItem.IsMainOrder = false;
                    adItem.IsOnlyForTaxes = false;
                    adItem.ExcludeFromTotals = false;
                    adItem.WorkedDays = 0;
                    adItem.WorkedHours = 0;
                    adItem.StartDate = null;
                    adItem.EndDate = null;
                    adItem.OtherTaxYearMonth = false;
                    adItem.Taxes = new Dictionary<string, decimal>();
                    break;
                //Deduction (915-920)
                case "915":
                case "916":
                case "917":
                case "918":
                case "919":
                case "920":
                    await ProcessCommonPartOfStandardAccrDedItem(fact, adItem);
                    break;
                default:
                    throw new RESTException(string.Format("The code {0} is not implemented.", fact.Op.Trim()));
            }
            calcSheet.DeductionItems.Add(adItem);
            if (!adItem.ExcludeFromTotals)
            {
                calcSheet.TotalDeductions += adItem.Sum;
            }
        }

        /// <summary>
        /// Looks for the last "W1" fact with the order's code whose Spec field at position 174,
        /// trimmed, equals the order's DocIsn; it returns the three-character day count at position
        /// 165, or 0 when there is no list, no match or no number.
        /// </summary>
        int GetMaxDaysForAccrDedCode(AccrDedOrder order)
        {
            if (preCalcData == null)
                return 0;

            // FindLast means that when several facts match, the one latest in the list wins.
            Fact foundFact = preCalcData.FindLast(fact => { return fact.Op == order.AccrDedCode && fact.Spec.SubstringOneBased(174, 10).Trim() == order.DocIsn.ToString(); });
            if (foundFact == null)
                return 0;

            int maxDays;
            int.TryParse(foundFact.Spec.SubstringOneBased(165, 3), out maxDays);

            return maxDays;
        }

        /// <summary>
        /// Uses the same fact match as the day lookup, but reads a six-character float at Spec
        /// position 168; 0 comes back when there is no list, no match or no number.
        /// </summary>
        float GetMaxHoursForAccrDedCode(AccrDedOrder order)
        {
            if (preCalcData == null)
                return 0;

            Fact foundFact = preCalcData.FindLast(fact => { return fact.Op == order.AccrDedCode && fact.Spec.SubstringOneBased(174, 10).Trim() == order.DocIsn.ToString(); });
            if (foundFact == null)
                return 0;

            float maxHours;
            float.TryParse(foundFact.Spec.SubstringOneBased(168, 6), out maxHours);

            return maxHours;
        }

        /// <summary>
        /// Fills an accrual/deduction item from the fact's Spec flags and fields; it is shared by
        /// user-defined codes and by system codes 915–920, 931–934, 941, 945 and 946.
        /// </summary>
        async Task ProcessCommonPartOfStandardAccrDedItem(Fact fact, CalculationSheet.ADItem adItem)
        {
            adItem.Code = fact.Op.Trim();
            adItem.Name = await GetNameOfAccrDedCodeFromFact(fact);
            adItem.IsAccrual = fact.Spec.SubstringOneBased(123, 1) == "1" ? true : false;
            adItem.Sum = fact.Sum;
            adItem.IsMainOrder = fact.Spec.SubstringOneBased(127, 1) == "1" ? true : false;
            adItem.IsOnlyForTaxes = fact.Spec.SubstringOneBased(128, 1) == "1" ? true : false;
            // Tax-only items are always left out of the grid totals, though they still appear as
            // rows.
            if (adItem.IsOnlyForTaxes)
            {
                adItem.ExcludeFromTotals = true;
            }
            else
            {
                adItem.ExcludeFromTotals = false;
            }

            int workedDaysOrHours;
            // The days field is three characters at position 108; text that does not parse gives
            // 0.
            if (int.TryParse(fact.Spec.SubstringOneBased(108, 3), out workedDaysOrHours))
            {
                adItem.WorkedDays = workedDaysOrHours;
            }
            else
            {
                adItem.WorkedDays = 0;
            }
            // The hours field is six characters at position 156 and is parsed as an integer, so
            // text with a decimal point also gives 0.
            if (int.TryParse(fact.Spec.SubstringOneBased(156, 6), out workedDaysOrHours))
            {
                adItem.WorkedHours = workedDaysOrHours;
            }
            else
            {
                adItem.WorkedHours = 0;
            }

            adItem.StartDate = fact.Spec.SubstringOneBased(1, 8).YYYYMMDDToDate();
            adItem.EndDate = fact.Spec.SubstringOneBased(9, 8).YYYYMMDDToDate();
            // The first six characters of the start date (its YYYYMM part) are compared with the
            // six characters at position 17; any difference marks the item as belonging to another
            // tax year-month.
            adItem.OtherTaxYearMonth = string.Compare(fact.Spec.SubstringOneBased(17, 6), fact.Spec.SubstringOneBased(1, 6)) == 0
                                        ? false : true;

            // Taxes starts empty here; the calling handlers fill it afterwards when
            // OtherTaxYearMonth is set.
            adItem.Taxes = new Dictionary<string, decimal>();
        }

        /// <summary>
        /// Handles codes 942, 943, 947 and 948 as accruals whatever the Spec flag says. The code
        /// alone decides whether the item counts in the totals and whether it belongs to another
        /// tax year-month.
        /// </summary>
        async Task Process_942_943_947_948(Fact fact, CalculationSheet.ADItem adItem)
        {
            adItem.Code = fact.Op.Trim();
            adItem.Name = await GetNameOfAccrDedCodeFromFact(fact);
            adItem.IsAccrual = true;
            adItem.Sum = fact.Sum;
            adItem.IsMainOrder = false;
            adItem.IsOnlyForTaxes = false;
            // Codes 943 and 948 appear as rows but are left out of TotalAccruals.
            if (fact.Op == "943" || fact.Op == "948")
            {
                adItem.ExcludeFromTotals = true;
            }
            else
            {
                adItem.ExcludeFromTotals = false;
            }

            int workedDaysOrHours;
            if (int.TryParse(fact.Spec.SubstringOneBased(108, 3), out workedDaysOrHours))
            {
                adItem.WorkedDays = workedDaysOrHours;
            }
            else
            {
                adItem.WorkedDays = 0;
            }
            if (int.TryParse(fact.Spec.SubstringOneBased(156, 6), out workedDaysOrHours))
            {
                adItem.WorkedHours = workedDaysOrHours;
            }
            else
            {
                adItem.WorkedHours = 0;
            }

            adItem.StartDate = fact.Spec.SubstringOneBased(1, 8).YYYYMMDDToDate();
            adItem.EndDate = fact.Spec.SubstringOneBased(9, 8).YYYYMMDDToDate();
            // Codes 942 and 947 are always treated as belonging to another tax year-month, with no
            // comparison of Spec dates.
            if (fact.Op == "942" || fact.Op == "947")
            {
                adItem.OtherTaxYearMonth = true;
            }
            else
            {
                adItem.OtherTaxYearMonth = false;
            }
            adItem.Taxes = new Dictionary<string, decimal>();
            decimal curSum;
            // The tax fields for these codes are read from Spec positions 93 and 214, not the 214
            // and 227 used for other accruals, and are stored under "911" and "903".
            decimal.TryParse(fact.Spec.SubstringOneBased(93, 13), out curSum);
            if (curSum != 0)
            {
                adItem.Taxes.Add("911", curSum);
            }
            decimal.TryParse(fact.Spec.SubstringOneBased(214, 13), out curSum);
            if (curSum != 0)
            {
                adItem.Taxes.Add("903", curSum);
            }
            // A nonzero CurSum on the fact is added as a third tax under "906".
            if (fact.CurSum != 0)
            {
                adItem.Taxes.Add("906", fact.CurSum);
            }
        }

        /// <summary>
        /// Fills a 975 debt row; the object id is read from ten characters at Spec position 184 and
        /// chooses where the name comes from.
        /// </summary>
        async Task ProcessDeponentCode(Fact fact, CalculationSheet.DebtItem debtItem)
        {
            int objectId;
            int.TryParse(fact.Spec.SubstringOneBased(184, 10), out objectId);

            debtItem.Code = fact.Op;
            // A zero or unparsable id takes the name from the 32-character text at Spec position
            // 61, converted by ToArmenianUnicode; any other id uses the localized paid-deponent
            // label.
            if (objectId == 0)
            {
                //Parse and encode Armenian bytes (winAnsi -> unicode)
                debtItem.Name = fact.Spec.SubstringOneBased(61, 32).Trim().ToArmenianUnicode();
            }
            else
            {
                debtItem.Name = EnterpiseResources.PaidDeponent(wagesDBService.Resources);
                List<Fact> facts = await wagesDBService.HIRepository.LoadFactByBaseAsync(objectId, "W9", "975");
            }
            debtItem.Sum = fact.Sum;
        }

        /// <summary>
        /// Chooses the display name by request culture. Armenian requests use the fact's own
        /// 32-character name at Spec position 61, or the folder element's Com if that is blank; all
        /// other cultures use the folder element's ECom.
        /// </summary>
        async Task<string> GetNameOfAccrDedCodeFromFact(Fact fact)
        {
            Enterpise.Service.Entities.Enums.Language lang = wagesDBService.RequestCulture();

            string result = "";
            if (lang == Enterpise.Service.Entities.Enums.Language.Armenian)
            {
                result = fact.Spec.SubstringOneBased(61, 32).Trim().ToArmenianUnicode();
                if (string.IsNullOrWhiteSpace(result))
                {
                    FolderElement folderElement = await wagesDBService.FolderRepository.FolderElPropAsync("WgCodRs", fact.Op.Trim());
                    result = folderElement.Com.Trim();
                }
            }
            else
            {
                FolderElement folderElement = await wagesDBService.FolderRepository.FolderElPropAsync("WgCodRs", fact.Op.Trim());
                result = folderElement.ECom.Trim();
            }
            return result;
        }

        /// <summary>
        /// A space-separated list, unlike the comma-separated grid lists below; it is sent to the
        /// "W2" fact load with a "-" in front.
        /// </summary>
        const string ExcludedSystemCodes = "976 981 982 988 992 999";
        /// <summary>
        /// Each grid list is searched with comma delimiters, so an entry is found only when a comma
        /// follows it.
        /// </summary>
        const string SystemCodesInAccrualsGrid = "907,908,909,910,915,916,917,918,919,920,931,932,933,934,941,942,943,945,946,947,948,";
        const string SystemCodesInDeductionsGrid = "901,902,903,904,905,906,911,913,914,915,916,917,918,919,920,";
        const string SystemCodesInPayableCalcDataGrid = "951,953,";
        const string SystemCodesInPaidCalcDataGrid = "971,972,973,974";
        const string SystemCodesInDebtCalcDataGrid = "952,975,";
        /// <summary>
        /// Code 900 sits inside the "900"–"999" range, so it counts as a system code and reaches
        /// this grid, not the user-defined handlers.
        /// </summary>
        const string SystemCodesInOtherCalcDataGrid = "983,984,985,986,987,989,900,";

        readonly WagesDBService wagesDBService;
        /// <summary>
        /// Set by each GetAsync call and read by every Add… method; it stays non-null while those
        /// methods run, because GetAsync returns early when the load yields null.
        /// </summary>
        List<Fact> calcData;
        /// <summary>
        /// May be null; only the maximum day and hour lookups read it, and both of them allow for
        /// null.
        /// </summary>
        List<Fact> preCalcData;
    }
}
