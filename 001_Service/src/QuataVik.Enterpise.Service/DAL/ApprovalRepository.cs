/*
 * Lists documents in approval stages together with their sender, type name, status, date, number,
 * sum, comment and row timestamp. GetApprDocsListAsync builds a SELECT on the SQLServerDBService
 * connection. The request culture chooses between the fNAME/fCAPTION columns and the
 * fENAME/fECAPTION columns. Optional filters for approver, document type and ISN are appended
 * before a GROUP BY that merges stage rows. After the rows are converted, documents of type
 * "RecTaxAc" get their type name replaced from the service's resources.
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
    public class ApprDocsRepository
    {
        private readonly SQLServerDBService DBService;

        public ApprDocsRepository(SQLServerDBService dBService)
        {
            DBService = dBService;
        }
    
        /// <summary>
        /// UserID null, DocType null or whitespace, and Isn equal to 0 each mean "no filter" for
        /// that value. Documents with fSTATE 999 are always excluded.
        /// </summary>
        public async Task<List<ApprDocsInfo>> GetApprDocsListAsync(int? UserID, string DocType = "", int Isn = 0)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.Connection = DBService.Connection;
                // The sender, type caption and status come from the culture-specific column set.
                // The same choice is repeated in the GROUP BY, so the two lists have to change
                // together or the query fails.
                cmd.CommandText = "select ss.fISN as fISN  \r\n      , " + (DBService.RequestCulture() == Entities.Enums.Language.Armenian ? "      ti.fNAME as fSENDER, s.fCAPTION as fDOCTYPENAME, ts.fNAME as fAPPROVALSTATUS" : "      ti.fENAME as fSENDER, s.fECAPTION as fDOCTYPENAME, ts.fENAME as fAPPROVALSTATUS") + " \r\n" +
                "      , s.fNAME as fDOCTYPE, a.fDATESENT As fSENDDATE \r\n      , a.fDATE, a.fDOCNUM, a.fSUM, d.fTS, a.fCOMMENT \r\n" +
                @"from APPRSTAGESTATUS ss 
     join APPRSTATUS a with (nolock) on (ss.fISN = a.fISN) 
     join DOCS d with (nolock) on (d.fISN = a.fISN) 
     join SYSDEF s with (nolock) on (rtrim(d.fNAME) = rtrim(s.fNAME) and s.fSYSTYPE = 0) 
     join TREES ti with (nolock) on (ti.fTREEID = 'USERS' and ti.fCODE = cast(a.fSENDERSUID as char(4)))
     join TREES ts with (nolock) on (ts.fTREEID = 'ApprStat' and ts.fCODE = ss.fRESPONSE)
     left join FOLDERS fAppr with (nolock) on (fAppr.fFOLDERID = 'Approver' and fAppr.fKEY = ss.fAPPROVERID) 
     left join DOCSG gAppr with (nolock) on (gAppr.fGRID = 'USERS' and gAppr.fISN = fAppr.fISN and gAppr.fCOL = 'CODE') 
 where d.fSTATE <> 999
 "
                ;

                // The approver is the stage's fSUID when fAPPROVERID is null. Otherwise it is the
                // CODE value from the approver folder's USERS grid, reached through the two left
                // joins.
                if (UserID.HasValue)
                {
                    cmd.CommandText += @"     and (case when ss.fAPPROVERID is null then ss.fSUID
             else gAppr.fVALUE  
        end) = @USERID 
 ";
                    cmd.Parameters.AddWithValue("@USERID", UserID);
                }

                if (!string.IsNullOrWhiteSpace(DocType))
                {
                    cmd.CommandText += @"      and d.fNAME = @DOCTYPE 
 ";
                    cmd.Parameters.AddWithValue("@DOCTYPE", DocType);
                }

                // 0 is the sentinel for "any ISN", so no document with ISN 0 can be selected by
                // number.
                if (Isn != 0)
                {
                    cmd.CommandText += @"      and d.fISN = @Isn 
 ";
                    cmd.Parameters.AddWithValue("@Isn", Isn);
                }

                // Grouping collapses duplicate rows that the joins produce for one document into a
                // single row. A document with stages in different statuses still yields one row
                // per distinct status. Ordering is by send date, then document date, then number.
                cmd.CommandText += @"group by ss.fISN, s.fNAME, a.fDATESENT, a.fDOCNUM, a.fDATE, a.fSUM, a.fCOMMENT 
      , " + (DBService.RequestCulture() == Entities.Enums.Language.Armenian ? "      ti.fNAME, s.fCAPTION, ts.fNAME, d.fTS" : "ti.fENAME, s.fECAPTION, ts.fENAME, d.fTS") + " \r\n order by fSENDDATE, a.fDATE, a.fDOCNUM";
                var result = await cmd.ExecuteListAsync(new ApprDocsRowConverter());
                // The type name from SYSDEF is overwritten for RecTaxAc documents only, with the
                // text supplied by EnterpiseResources.RecTaxInv.
                foreach (var item in result)
                {
                    if (item.DocumentType == "RecTaxAc")
                    {
                        item.DocumentTypeName = EnterpiseResources.RecTaxInv(DBService.Resources);
                    }
                }
                return result;
            }
        }

        private class ApprDocsRowConverter : RowConverter<ApprDocsInfo>
        {
            #region Column Ordinals

            int ISNOrdinal;
            int SenderOrdinal;
            int DocumentTypeOrdinal;
            int DocumentTypeNameOrdinal;
            int ApprovalSendDateOrdinal;
            int DocumentDateOrdinal;
            int DocumentNumberOrdinal;
            int ApprovalSendCommentOrdinal;
            int SumOrdinal;
            int ApprovalStatusOrdinal;
            int TSOrdinal;

            #endregion

            public override void Bind(SqlDataReader reader)
            {
                Reader = reader;
                ISNOrdinal = reader.GetOrdinal("fISN");
                SenderOrdinal = reader.GetOrdinal("fSENDER");
                DocumentTypeOrdinal = reader.GetOrdinal("fDOCTYPE");
                DocumentTypeNameOrdinal = reader.GetOrdinal("fDOCTYPENAME");
                ApprovalSendDateOrdinal = reader.GetOrdinal("fSENDDATE");
                DocumentDateOrdinal = reader.GetOrdinal("fDATE");
                DocumentNumberOrdinal = reader.GetOrdinal("fDOCNUM");
                ApprovalSendCommentOrdinal = reader.GetOrdinal("fCOMMENT");
                SumOrdinal = reader.GetOrdinal("fSUM");
                ApprovalStatusOrdinal = reader.GetOrdinal("fAPPROVALSTATUS");
                TSOrdinal = reader.GetOrdinal("fTS");
            }

            /// <summary>
            /// Document type is kept raw, without conversion, because the loop after the query
            /// compares it to "RecTaxAc". The document number and comment lose trailing spaces. fTS
            /// is read as a byte array.
            /// </summary>
            public override ApprDocsInfo GetRow()
            {
                var returnValue = new ApprDocsInfo
                {
                    ISN = Reader.GetInt32(ISNOrdinal),
                    Sender = Reader.GetString(SenderOrdinal).ToArmenianUnicode(),
                    DocumentType = Reader.GetString(DocumentTypeOrdinal),
                    DocumentTypeName = Reader.GetString(DocumentTypeNameOrdinal).ToArmenianUnicode(),
                    ApprovalSendDate = TimeZoneInfo.ConvertTime(Reader.GetDateTime(ApprovalSendDateOrdinal), TimeZoneInfo.Local),
                    DocumentDate = Reader.GetDateTime(DocumentDateOrdinal),
                    DocumentNumber = Reader.GetString(DocumentNumberOrdinal).ToArmenianUnicode().TrimEnd(),
                    ApprovalSendComment = Reader.GetString(ApprovalSendCommentOrdinal).ToArmenianUnicode().TrimEnd(),
                    Sum = Reader.GetDecimal(SumOrdinal),
                    ApprovalStatus = Reader.GetString(ApprovalStatusOrdinal).ToArmenianUnicode(),
                    TS = Reader.GetFieldValue<byte[]>(TSOrdinal)
                };
                return returnValue;
            }
        }

    }
}
