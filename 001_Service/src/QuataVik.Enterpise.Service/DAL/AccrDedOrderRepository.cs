/*
 * Reads an employee's accrual and deduction orders from the wages database and turns each row into
 * an AccrDedOrder. The query cuts most values out of one fixed-width fSPEC text column by
 * position, so SQL Server does the slicing and C# only trims and parses flags, numbers and dates.
 * A nested converter caches column ordinals in Bind and then builds one object per row in GetRow.
 * ExecuteListAsync receives that converter and returns the list.
 */
using QuataVik.Enterpise.Service.Entities;
using QuataVik.Enterpise.Service.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace QuataVik.Enterpise.Service.DAL
{
    public class AccrDedOrderRepository
    {
        /// <summary>
        /// Supplies the connection for the query. The repository never opens, closes or disposes
        /// it, and disposing a SqlCommand leaves its connection as it was.
        /// </summary>
        private readonly WagesDBService wagesDBService;

        public AccrDedOrderRepository(WagesDBService wagesDBService)
        {
            this.wagesDBService = wagesDBService;
        }
        /// <summary>
        /// Returns one order per HI row of type W0 whose fOBJECT equals employeeDocIsn. A row that
        /// fails to parse in GetRow ends the whole call with that exception instead of being
        /// skipped.
        /// </summary>
        public async Task<List<AccrDedOrder>> GetListAsync(int employeeDocIsn)
        {
            using (var cmd = new SqlCommand())
            {
                cmd.Connection = wagesDBService.Connection;
                // T-SQL substring is 1-based, so substring(fSPEC, 165, 8) takes characters 165 to
                // 172. These offsets and widths must match the fSPEC layout, and the aliases must
                // match the names looked up in Bind. If a slice cannot be read as a number, the
                // convert calls fail the query itself.
                cmd.CommandText = 
                    @" select fBASE as fDocIsn
                             , substring(fSPEC, 111, 12) as fEmplyeeNumber
                             , substring(fSPEC, 162, 3) as fEmployeeDepartment
                             , substring(fSPEC, 165, 8) as fOrderNumber
                             , fOP as fAccrDedCode
                             , substring(fSPEC, 155, 1) as fAccrDedType
                             , substring(fSPEC, 61, 32) as fAccrDedName
                             , substring(fSPEC, 44, 1) as fByTariff
                             , substring(fSPEC, 180, 1) as fTariffCalculationByDays
                             , convert(real, substring(fSPEC, 181, 7)) as fMaxHoursForTariff
                             , convert(int, substring(fSPEC, 188, 3)) as fMaxDaysForTariff
                             , substring(fSPEC, 30, 1) as fMainOrder
                             , fSUM as fSum
                             , convert(real, substring(fSPEC, 156, 6)) as fPercent
                             , substring(fSPEC, 1, 8) as fStartDate
                             , substring(fSPEC, 9, 8) as fEndDate
                             , substring(fSPEC, 106, 2) as fTimeSheetCode
                             , substring(fSPEC, 208, 2) as fWorkScheduleCode
                             , substring(fSPEC, 29, 1) as fOncePerMonth
                             , substring(fSPEC, 43, 1) as fWithoutPeriod
                             , substring(fSPEC, 45, 3) as fOrderDepartment
                             , substring(fSPEC, 48, 3) as fOrderGroup1
                             , substring(fSPEC, 51, 3) as fOrderGroup2
                         from HI
                         where fTYPE = 'W0' and fOBJECT = @EmplDocIsn ";
                // The type is set to Int explicitly instead of being inferred from the value.
                cmd.Parameters.Add("@EmplDocIsn", SqlDbType.Int).Value = employeeDocIsn;
                return await cmd.ExecuteListAsync(new AccrDedOrderRowConverter());
            }
        }

        /// <summary>
        /// Bind must run before GetRow, because GetRow reads through the Reader and the ordinals
        /// that Bind sets.
        /// </summary>
        private class AccrDedOrderRowConverter : RowConverter<AccrDedOrder>
        {
            /// <summary>
            /// Each column position is looked up once in Bind, so GetRow reads every row by index
            /// instead of by name.
            /// </summary>
            private int fDocIsnOrdinal;
            private int fEmplyeeNumberOrdinal;
            private int fEmployeeDepartmentOrdinal;
            private int fOrderNumberOrdinal;
            private int fAccrDedCodeOrdinal;
            private int fAccrDedTypeOrdinal;
            private int fAccrDedNameOrdinal;
            private int fByTariffOrdinal;
            private int fTariffCalculationByDaysOrdinal;
            private int fMaxHoursForTariffOrdinal;
            private int fMaxDaysForTariffOrdinal;
            private int fMainOrderOrdinal;
            private int fSumOrdinal;
            private int fPercentOrdinal;
            private int fStartDateOrdinal;
            private int fEndDateOrdinal;
            private int fTimeSheetCodeOrdinal;
            private int fWorkScheduleCodeOrdinal;
            private int fOncePerMonthOrdinal;
            private int fWithoutPeriodOrdinal;
            private int fOrderDepartmentOrdinal;
            private int fOrderGroup1Ordinal;
            private int fOrderGroup2Ordinal;

            public override void Bind(SqlDataReader reader)
            {
                Reader = reader;
                fDocIsnOrdinal = reader.GetOrdinal("fDocIsn");
                fEmplyeeNumberOrdinal = reader.GetOrdinal("fEmplyeeNumber");
                fEmployeeDepartmentOrdinal = reader.GetOrdinal("fEmployeeDepartment");
                fOrderNumberOrdinal = reader.GetOrdinal("fOrderNumber");
                fAccrDedCodeOrdinal = reader.GetOrdinal("fAccrDedCode");
                fAccrDedTypeOrdinal = reader.GetOrdinal("fAccrDedType");
                fAccrDedNameOrdinal = reader.GetOrdinal("fAccrDedName");
                fByTariffOrdinal = reader.GetOrdinal("fByTariff");
                fTariffCalculationByDaysOrdinal = reader.GetOrdinal("fTariffCalculationByDays");
                fMaxHoursForTariffOrdinal = reader.GetOrdinal("fMaxHoursForTariff");
                fMaxDaysForTariffOrdinal = reader.GetOrdinal("fMaxDaysForTariff");
                fMainOrderOrdinal = reader.GetOrdinal("fMainOrder");
                fSumOrdinal = reader.GetOrdinal("fSum");
                fPercentOrdinal = reader.GetOrdinal("fPercent");
                fStartDateOrdinal = reader.GetOrdinal("fStartDate");
                fEndDateOrdinal = reader.GetOrdinal("fEndDate");
                fTimeSheetCodeOrdinal = reader.GetOrdinal("fTimeSheetCode");
                fWorkScheduleCodeOrdinal = reader.GetOrdinal("fWorkScheduleCode");
                fOncePerMonthOrdinal = reader.GetOrdinal("fOncePerMonth");
                fWithoutPeriodOrdinal = reader.GetOrdinal("fWithoutPeriod");
                fOrderDepartmentOrdinal = reader.GetOrdinal("fOrderDepartment");
                fOrderGroup1Ordinal = reader.GetOrdinal("fOrderGroup1");
                fOrderGroup2Ordinal = reader.GetOrdinal("fOrderGroup2");
            }
            /// <summary>
            /// Reads only the current row and does not advance the reader. If fSPEC is NULL, every
            /// slice is NULL and the first getter throws.
            /// </summary>
            public override AccrDedOrder GetRow()
            {
                var accrDedOrder = new AccrDedOrder();
                accrDedOrder.DocIsn = Reader.GetInt32(fDocIsnOrdinal);
                // The one-character type code sets at most one flag: 1 sets Accrual, 2 sets
                // Deduction and 9 sets SpecialAccrDed. Any other character, a blank for example,
                // leaves all three false.
                accrDedOrder.Accrual = Reader.GetString(fAccrDedTypeOrdinal) == "1";
                accrDedOrder.Deduction = Reader.GetString(fAccrDedTypeOrdinal) == "2";
                accrDedOrder.SpecialAccrDed = Reader.GetString(fAccrDedTypeOrdinal) == "9";
                // Fixed-width slices come back padded. A 12-character slice that holds a
                // 5-character employee number yields only those 5 characters after Trim.
                accrDedOrder.EmplyeeNumber = Reader.GetString(fEmplyeeNumberOrdinal).Trim();
                accrDedOrder.EmployeeDepartment = Reader.GetString(fEmployeeDepartmentOrdinal).Trim();
                accrDedOrder.OrderNumber = Reader.GetString(fOrderNumberOrdinal).Trim();
                accrDedOrder.AccrDedCode = Reader.GetString(fAccrDedCodeOrdinal).Trim();
                accrDedOrder.AccrDedName = Reader.GetString(fAccrDedNameOrdinal).Trim().ToArmenianUnicode();
                accrDedOrder.ByTariff = Reader.GetString(fByTariffOrdinal) == "1";
                accrDedOrder.TariffCalculationByDays = Reader.GetString(fTariffCalculationByDaysOrdinal) == "1";
                // GetFloat matches the real and GetInt32 matches the int produced by convert in
                // the query. If either SQL type changes, the getter must change too, or an
                // InvalidCastException follows.
                accrDedOrder.MaxHoursForTariff = Reader.GetFloat(fMaxHoursForTariffOrdinal);
                accrDedOrder.MaxDaysForTariff = Reader.GetInt32(fMaxDaysForTariffOrdinal);
                accrDedOrder.MainOrder = Reader.GetString(fMainOrderOrdinal) == "1";
                accrDedOrder.Sum = Reader.GetDecimal(fSumOrdinal);
                accrDedOrder.Percent = Reader.GetFloat(fPercentOrdinal);
                // The start date has no empty-value check, so these eight characters must form a
                // valid yyyyMMdd date or ParseExact throws FormatException.
                accrDedOrder.StartDate = DateTime.ParseExact(Reader.GetString(fStartDateOrdinal), "yyyyMMdd", null);
                // An all-zero end date marks an open-ended order and becomes null. Any other value
                // must parse as yyyyMMdd.
                if (Reader.GetString(fEndDateOrdinal) == "00000000")
                {
                    accrDedOrder.EndDate = null;
                }
                else
                {
                    accrDedOrder.EndDate = DateTime.ParseExact(Reader.GetString(fEndDateOrdinal), "yyyyMMdd", null);
                }
                // These two codes are not trimmed, so any padding stays in the value.
                accrDedOrder.TimeSheetCode = Reader.GetString(fTimeSheetCodeOrdinal);
                accrDedOrder.WorkScheduleCode = Reader.GetString(fWorkScheduleCodeOrdinal);
                accrDedOrder.OncePerMonth = Reader.GetString(fOncePerMonthOrdinal) == "1";
                accrDedOrder.WithoutPeriod = Reader.GetString(fWithoutPeriodOrdinal) == "1";
                accrDedOrder.OrderDepartment = Reader.GetString(fOrderDepartmentOrdinal).Trim();
                accrDedOrder.OrderGroup1 = Reader.GetString(fOrderGroup1Ordinal).Trim();
                accrDedOrder.OrderGroup2 = Reader.GetString(fOrderGroup2Ordinal).Trim();
                return accrDedOrder;
            }
        }
    }
}
