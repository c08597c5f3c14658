/*
 * Reads approval log entries from SQL Server for a date range and turns each row into an
 * ApprovalHistory object. GetListAsync builds one parameterized SELECT on the shared DBService
 * connection and adds a filter clause for each optional argument that is supplied. It then hands
 * the command to ExecuteListAsync with a private row converter. The converter's Bind looks up
 * column ordinals once per reader, and GetRow reads each row by those cached indexes.
 */
using QuataVik.Enterpise.Service.Model;
using QuataVik.Enterpise.Service.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace QuataVik.Enterpise.Service.DAL
{
    public class ApprovalHistoryRepository
    {
        private readonly DBService DBService;

        public ApprovalHistoryRepository(DBService DBService)
        {
            this.DBService = DBService;
        }

        /// <summary>
        /// Returns log entries whose date lies between startDate and endDate, both ends included. A
        /// null ISN, userID or actionID, or a null or empty docType, leaves that filter out. An
        /// empty result set gives an empty list.
        /// </summary>
        public async Task<List<ApprovalHistory>> GetListAsync(DateTime startDate, DateTime endDate, int? ISN, int? userID, string docType, int? actionID)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.Connection = DBService.Connection;
                // All joins are inner joins, so a log entry with no matching document, system
                // definition, user tree entry or event tree entry is left out. The user join casts
                // fSUID to char(4) so it can be compared with the tree's fCODE.
                cmd.CommandText = @"select ALOG.fISN 
      ,ALOG.fDATE 
      ,ALOG.fSUID 
      ,ALOG.fCOMPNAME 
      ,ALOG.fCOMMENT 
      ,s.fCAPTION As fDOCTYPE 
      ,tus.fNAME as fUSERNAME 
      ,tev.fNAME as fACTION 
from APPRLOG ALOG 
   join DOCS d on d.fISN = ALOG.fISN 
   join SYSDEF s on (s.fNAME = d.fNAME And s.fSYSTYPE=0) 
   join TREES tus on (tus.fTREEID = 'USERS'and tus.fCODE = cast(ALOG.fSUID as char(4))) 
   join TREES tev With (Nolock) on (tev.fTREEID = 'ApprEvnt' and tev.fCODE = ALOG.fACTION) 
where ALOG.fDATE between @startDate and @endDate";
                cmd.Parameters.AddWithValue("@startDate", startDate);
                cmd.Parameters.AddWithValue("@endDate", endDate);

                // Each filter adds its own " and ..." line before the ORDER BY, so clauses combine
                // in any mix. For example, with ISN = 5 and every other filter missing, the query
                // ends "between @startDate and @endDate and ALOG.fISN = @ISN order by fISN,
                // fDATE".
                if (ISN.HasValue)
                {
                    cmd.CommandText += @"
 and ALOG.fISN = @ISN";
                    cmd.Parameters.AddWithValue("@ISN", ISN);
                }

                if (userID.HasValue)
                {
                    cmd.CommandText += @"
 and tus.fCODE = @userID";
                    cmd.Parameters.AddWithValue("@userID", userID);
                }

                if (!string.IsNullOrEmpty(docType))
                {
                    cmd.CommandText += @"
 and d.fNAME = @docType";
                    cmd.Parameters.AddWithValue("@docType", docType);
                }

                if (actionID.HasValue)
                {
                    cmd.CommandText += @"
 and tev.fCODE = @actionID";
                    cmd.Parameters.AddWithValue("@actionID", actionID);
                }

                // This is appended after every optional filter so it stays the final clause.
                cmd.CommandText += @"
 order by fISN, fDATE";

                return await cmd.ExecuteListAsync(new ApprovalHistoryRowConverter());
            }
        }

        private class ApprovalHistoryRowConverter : RowConverter<ApprovalHistory>
        {
            #region Column Ordinals

            int ISNOrdinal;
            int DATEOrdinal;
            int SUIDOrdinal;
            int COMPNAMEOrdinal;
            int COMMENTOrdinal;
            int DOCTYPEOrdinal;
            int USERNAMEOrdinal;
            int ACTIONOrdinal;

            #endregion Column Ordinals

            /// <summary>
            /// Saves the reader and looks up each column by its alias once, so GetRow does not
            /// repeat name lookups. Bind has to run before GetRow because GetRow uses these fields.
            /// </summary>
            public override void Bind(SqlDataReader reader)
            {
                Reader = reader;
                ISNOrdinal = reader.GetOrdinal("fISN");
                DATEOrdinal = reader.GetOrdinal("fDATE");
                SUIDOrdinal = reader.GetOrdinal("fSUID");
                COMPNAMEOrdinal = reader.GetOrdinal("fCOMPNAME");
                COMMENTOrdinal = reader.GetOrdinal("fCOMMENT");
                DOCTYPEOrdinal = reader.GetOrdinal("fDOCTYPE");
                USERNAMEOrdinal = reader.GetOrdinal("fUSERNAME");
                ACTIONOrdinal = reader.GetOrdinal("fACTION");
            }

            /// <summary>
            /// fSUID is read with GetInt16, so it has to be a smallint column. The text columns go
            /// through ToArmenianUnicode, and the user name is also upper-cased.
            /// </summary>
            public override ApprovalHistory GetRow()
            {
                var returnValue = new ApprovalHistory
                {
                    ISN = Reader.GetInt32(ISNOrdinal),
                    Date = Reader.GetDateTime(DATEOrdinal),
                    UserId = Reader.GetInt16(SUIDOrdinal),
                    CompName = Reader.GetString(COMPNAMEOrdinal),
                    Comment = Reader.GetString(COMMENTOrdinal).ToArmenianUnicode(),
                    DocType = Reader.GetString(DOCTYPEOrdinal).ToArmenianUnicode(),
                    UserName = Reader.GetString(USERNAMEOrdinal).ToArmenianUnicode().ToUpper(),
                    Action = Reader.GetString(ACTIONOrdinal).ToArmenianUnicode()
                };
                return returnValue;
            }
        }
    }
}
