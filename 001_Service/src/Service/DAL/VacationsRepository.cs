/*
 * Reads and writes vacation applications, which live in the wages database as FOLDERS rows with
 * fFOLDERID 'VacationApplication' joined to their DOCS row. The read queries cut fields out of the
 * fixed-layout fSPEC string: characters 1–12 hold the employee number, 13–20 the start date, 21–28
 * the end date, 29 the unpaid-leave flag and 41 the application state. Writes issue no SQL here.
 * They go through the VacationApplication document object, which is either initialized, stored and
 * finalized, or loaded and deleted.
 */
using QuataVik.Enterpise.Service.Documents;
using QuataVik.Enterpise.Service.Entities;
using QuataVik.Enterpise.Service.Model;
using QuataVik.Enterpise.Service.Utils;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;

namespace QuataVik.Enterpise.Service.DAL
{
    public class VacationsRepository
    {
        private readonly WagesDBService wagesDBService;
        private readonly Core.ApprovalService approvalService;
        private short userId;

        public VacationsRepository(WagesDBService wagesDBService)
        {
            this.wagesDBService = wagesDBService;
            approvalService = wagesDBService.ApprovalService;
        }

        /// <summary>
        /// Lists one employee's applications, newest first by fDCDATE; an isn of 0 means no ISN
        /// filter, and any other value narrows the list to that one application.
        /// </summary>
        public async Task<List<VacationsInfo>> GetVacationsListAsync(string EmployeeNumber, int isn = 0)
        {
            using (var cmd = new SqlCommand())
            {
                cmd.Connection = wagesDBService.Connection;
                // The format arguments fill the substring positions. {0},{1} = 1,12 gives the
                // employee number, {2},{3} = 13,8 and {4},{5} = 21,8 give the two dates, and {6} =
                // 29 and {7} = 41 are one-character flags. {8} = 1 makes the filter compare the
                // first 12 characters with @EmployeeNumber. The dates are cast to smalldatetime,
                // so those eight characters must be in a form SQL Server can convert.
                cmd.CommandText = string.Format(@"select f.fISN Isn, f.fCOM Comment
                                          , substring(f.fSPEC, {0}, {1}) EmployeeNumber
	                                      , cast(substring(f.fSPEC, {2}, {3}) as smalldatetime) StartDate
	                                      , cast(substring(f.fSPEC, {4}, {5}) as smalldatetime) EndDate
                                          , cast(substring(f.fSPEC, {6}, 1) as bit) UnpaidLeave
	                                      , substring(f.fSPEC, {7}, 1) ApplicationState
                                          , f.fDCDATE CreationDate
                                          , d.fSTATE DocState
                                    from FOLDERS f
                                        join DOCS d on f.fISN= d.fISN
                                    where f.fFOLDERID = 'VacationApplication'
                                      and substring(f.fSPEC, {8}, 12) = @EmployeeNumber", 1, 12, 13, 8, 21, 8, 29, 41, 1);

                cmd.Parameters.AddWithValue("@EmployeeNumber", EmployeeNumber);

                if (isn != 0)
                {
                    cmd.CommandText += " and f.fISN = @Isn";
                    cmd.Parameters.AddWithValue("@Isn", isn);
                }

                // ORDER BY is appended last so that it follows the optional ISN condition;
                // appending it before that condition would produce invalid SQL.
                cmd.CommandText += @"
                                    order by f.fDCDATE desc";

                var vacationsInfoList = await cmd.ExecuteListAsync(new VacationsRowConverter());

                foreach (var vacationItem in vacationsInfoList)
                {
                    vacationItem.Comment = vacationItem.Comment.ToArmenianUnicode();
                }

                return vacationsInfoList;
            }
        }

        /// <summary>
        /// Loads one application by ISN and also resolves the employee's name by joining the
        /// 'Cadres' folder on fKEY equal to the first 12 fSPEC characters ({8},{9} = 1,12). Because
        /// the join is inner, an application whose employee has no Cadres row is not returned and
        /// ends in the same RESTException as a missing ISN.
        /// </summary>
        public async Task<VacationsInfo> GetVacationAsync(int isn)
        {
            VacationsInfo vacationInfo = null;

            using (var cmd = new SqlCommand())
            {
                cmd.Connection = wagesDBService.Connection;
                cmd.CommandText = string.Format(@"select f.fISN Isn, f.fCOM Comment
                                          , substring(f.fSPEC, {0}, {1}) EmployeeNumber
                                          , emp.fCOM EmployeeName
	                                      , cast(substring(f.fSPEC, {2}, {3}) as smalldatetime) StartDate
	                                      , cast(substring(f.fSPEC, {4}, {5}) as smalldatetime) EndDate
                                          , cast(substring(f.fSPEC, {6}, 1) as bit) UnpaidLeave
	                                      , substring(f.fSPEC, {7}, 1) ApplicationState
                                          , f.fDCDATE CreationDate
                                          , d.fSTATE DocState
                                    from FOLDERS f
                                        join DOCS d on f.fISN= d.fISN
                                        join FOLDERS emp on emp.fFOLDERID = 'Cadres' and emp.fKEY = substring(f.fSPEC, {8}, {9})
                                    where f.fFOLDERID = 'VacationApplication'
                                      and f.fISN = @Isn
                                    order by f.fDCDATE desc", 1, 12, 13, 8, 21, 8, 29, 41, 1, 12);

                cmd.Parameters.AddWithValue("@Isn", isn);

                using (SqlDataReader reader = await cmd.ExecuteReaderAsync())
                {
                    // Only the first row is read. Comment and EmployeeName must be non-null for
                    // GetString, and both are converted with ToArmenianUnicode.
                    if (await reader.ReadAsync())
                    {
                        vacationInfo = new VacationsInfo
                        {
                            ISN = reader.GetInt32(reader.GetOrdinal("Isn")),
                            EmployeeNumber = reader.GetString(reader.GetOrdinal("EmployeeNumber")),
                            EmployeeName = reader.GetString(reader.GetOrdinal("EmployeeName")).ToArmenianUnicode(),
                            StartDate = reader.GetDateTime(reader.GetOrdinal("StartDate")),
                            EndDate = reader.GetDateTime(reader.GetOrdinal("EndDate")),
                            UnpaidLeave = reader.GetBoolean(reader.GetOrdinal("UnpaidLeave")),
                            Comment = reader.GetString(reader.GetOrdinal("Comment")).ToArmenianUnicode(),
                            ApprStatus = reader.GetString(reader.GetOrdinal("ApplicationState"))
                        };
                    }
                    else
                    {
                        throw new RESTException("VacationApplication not found");
                    }
                }

                return vacationInfo;
            }
        }

        /// <summary>
        /// Creates a document from the supplied values and the caller's (short, string) user info,
        /// then runs InitializeDoc, Store and FinalizeStore in that order, the same sequence the
        /// update path uses.
        /// </summary>
        public async Task CreateNewVacationApp(VacationsInfo vacation, Tuple<short, string> userInfo)
        {
            VacationApplication vacApplDoc = new VacationApplication(wagesDBService, userInfo, vacation);
            await vacApplDoc.InitializeDoc();

            await vacApplDoc.Store();
            await vacApplDoc.FinalizeStore();
        }

        public async Task UpdateExistingVacationApp(VacationsInfo vacationInfoNew, Tuple<short, string> userInfo)
        {
            VacationApplication vacApplDoc = new VacationApplication(wagesDBService, userInfo);
            // The document is loaded first so that the four assignments below overwrite the stored
            // values. Only StartDate, EndDate, UnpaidLeave and Comment are taken from
            // vacationInfoNew, and its other members are ignored.
            await vacApplDoc.LoadDoc(vacationInfoNew.ISN);

            vacApplDoc.StartDate = vacationInfoNew.StartDate;
            vacApplDoc.EndDate = vacationInfoNew.EndDate;
            vacApplDoc.UnpaidLeave = vacationInfoNew.UnpaidLeave;
            vacApplDoc.Comment = vacationInfoNew.Comment;
            await vacApplDoc.InitializeDoc();

            await vacApplDoc.Store();
            await vacApplDoc.FinalizeStore();
        }

        /// <summary>
        /// Deletion goes through the loaded document object rather than a direct SQL statement.
        /// </summary>
        public async Task DeleteVacation(int isn, Tuple<short, string> userInfo)
        {
            VacationApplication vacation = new VacationApplication(wagesDBService, userInfo);
            await vacation.LoadDoc(isn);
            await vacation.Delete();
        }

        private class VacationsRowConverter : RowConverter<VacationsInfo>
        {
            private int IsnOrdinal;
            private int StartDateOrdinal;
            private int EndDateOrdinal;
            private int UnpaidLeaveOrdinal;
            private int CommentOrdinal;
            private int ApplicationStateOrdinal;

            public override void Bind(SqlDataReader reader)
            {
                Reader = reader;
                IsnOrdinal = reader.GetOrdinal("Isn");
                StartDateOrdinal = reader.GetOrdinal("StartDate");
                EndDateOrdinal = reader.GetOrdinal("EndDate");
                UnpaidLeaveOrdinal = reader.GetOrdinal("UnpaidLeave");
                CommentOrdinal = reader.GetOrdinal("Comment");
                ApplicationStateOrdinal = reader.GetOrdinal("ApplicationState");
            }

            /// <summary>
            /// Fills only ISN, the two dates, the unpaid flag, Comment and ApprStatus, and other
            /// VacationsInfo members keep their default values. UnpaidLeave relies on SQL having
            /// cast the fSPEC character to bit.
            /// </summary>
            public override VacationsInfo GetRow()
            {
                VacationsInfo obj = new VacationsInfo()
                {
                    ISN = Reader.GetInt32(IsnOrdinal),
                    StartDate = Reader.GetDateTime(StartDateOrdinal),
                    EndDate = Reader.GetDateTime(EndDateOrdinal),
                    UnpaidLeave = Reader.GetBoolean(UnpaidLeaveOrdinal),
                    Comment = Reader.GetString(CommentOrdinal).ToArmenianUnicode(),
                    ApprStatus = Reader.GetString(ApplicationStateOrdinal)
                };
                return obj;
            }
        }
    }
}
