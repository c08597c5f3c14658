/*
 * Data access for a document approval workflow on SQL Server. APPRSTATUS holds one header row per
 * document ISN with its scheme, current stage and sender. APPRSTAGESTATUS holds one response row
 * per approver of that stage, and APPRLOG records each action. Stage order, approvers and scheme
 * settings are read from the FOLDERS and DOCSG grids. Every command runs on the connection taken
 * from SQLServerDBService, and no method here opens that connection or starts a transaction.
 * Several queries resolve who an approver is in the same way: when fAPPROVERID is null the row's
 * fSUID is the user; otherwise fAPPROVERID is a key into the 'Approver' folder, whose USERS grid
 * CODE cell gives the user.
 */
using System;
using System.Threading.Tasks;
using System.Data.SqlClient;
using System.Data;
using QuataVik.Enterpise.Service.Utils;
using QuataVik.Enterpise.Service.Entities;
using Dapper;
using System.Resources;
using System.Collections.Generic;

namespace QuataVik.Enterpise.Service.DAL
{
    public class ApprovalRepository 
    {
        /// <summary>
        /// Source of the shared connection, the resource set used for error texts, and the request
        /// culture that GetApprovalDocumentInfoAsync reads.
        /// </summary>
        readonly SQLServerDBService DBService;

        /// <summary>
        /// Snapshot of one APPRSTATUS row as filled by GetApprovalInfoAsync; GetNextStage takes its
        /// Scheme and Stage.
        /// </summary>
        public class ApprovalInfo
        {
            public string Scheme;
            public string Stage;
            public int SenderSUID;
        }

        /// <summary>
        /// String values written to APPRSTAGESTATUS.fRESPONSE. The queries here treat '0' as a
        /// response still outstanding, and WillStageComplete counts '1' as an approval.
        /// </summary>
        public class ApproveResponse : StringEnumeration<ApproveResponse>
        {
            public static ApproveResponse ResponseNone = new ApproveResponse("0");
            public static ApproveResponse ResponseApprove = new ApproveResponse("1");

            private ApproveResponse(string value) : base(value) { }
        }

        /// <summary>
        /// Two-digit codes written to APPRLOG.fACTION by WriteLog through ToString(). GetSenderSUID
        /// searches the log for the literal '01', the same code as SendToApproval.
        /// </summary>
        public class ApprovalAction : StringEnumeration<ApprovalAction>
        {
            public static readonly ApprovalAction SendToApproval = new ApprovalAction("01");
            public static readonly ApprovalAction UserApproved = new ApprovalAction("02");
            public static readonly ApprovalAction UserApprovementRollback = new ApprovalAction("03");
            public static readonly ApprovalAction UserRejected = new ApprovalAction("04");
            public static readonly ApprovalAction MovedToNextStage = new ApprovalAction("05");
            public static readonly ApprovalAction StageCompleted = new ApprovalAction("06");
            public static readonly ApprovalAction RecallFromApproval = new ApprovalAction("07");
            public static readonly ApprovalAction Approved = new ApprovalAction("08");
            public static readonly ApprovalAction Rejected = new ApprovalAction("09");
            public static readonly ApprovalAction ApprovedBySupervisor = new ApprovalAction("10");
            public static readonly ApprovalAction RejectedBySupervisor = new ApprovalAction("11");
            public static readonly ApprovalAction NotApproved = new ApprovalAction("12");
            public static readonly ApprovalAction RecalledBySupervisor = new ApprovalAction("13");
            public static readonly ApprovalAction Commented = new ApprovalAction("14");

            private ApprovalAction(string value) : base(value) { }
        }

        public ApprovalRepository(SQLServerDBService dBService)
        {
            DBService = dBService;
        }

        /// <summary>
        /// Returns true when the document exists with fSTATE other than 999 and the user has an
        /// APPRSTAGESTATUS row still at response '0'. The user can match directly through fSUID or
        /// through the approver folder mapping. ExecuteScalarAsync returns null only when no row
        /// matches, so any matching row is enough.
        /// </summary>
        public async Task<bool> CheckUserApprovalAccess(int isn, int suid)
        {
            using var cmd = new SqlCommand();
            cmd.Connection = DBService.Connection;
            cmd.CommandText = @"select ss.fISN 
from APPRSTAGESTATUS ss 
   join DOCS d on (d.fISN = ss.fISN) 
    left join FOLDERS fAppr with (nolock) on (fAppr.fFOLDERID = 'Approver' and fAppr.fKEY = ss.fAPPROVERID) 
     left join DOCSG gAppr with (nolock) on (gAppr.fGRID = 'USERS' and gAppr.fISN = fAppr.fISN and gAppr.fCOL = 'CODE') 
 where d.fSTATE <> 999 
  and (case when ss.fAPPROVERID is null then ss.fSUID
             else gAppr.fVALUE  
        end) = @SUID 
   and ss.fRESPONSE = '0'  and ss.fISN = @ISN";
            cmd.Parameters.AddWithValue("@SUID", suid);
            cmd.Parameters.AddWithValue("@ISN", isn);
            var result = await cmd.ExecuteScalarAsync();
            return result != null;
        }

        /// <summary>
        /// Reads the APPRSTATUS header and returns null when the document has none. Only the first
        /// row is read.
        /// </summary>
        public async Task<ApprovalInfo> GetApprovalInfoAsync(int isn)
        {
            ApprovalInfo result = null;
            using var cmd = new SqlCommand();
            cmd.Connection = DBService.Connection;
            cmd.CommandText = @"select fSCHEME 
     , fSTAGE 
     , fSENDERSUID 
from APPRSTATUS 
where fISN = @ISN";
            cmd.Parameters.AddWithValue("@ISN", isn);
            using var reader = await cmd.ExecuteReaderAsync();
            if (await reader.ReadAsync())
            {
                // GetInt16 requires fSENDERSUID to be a smallint column, and GetString throws on a
                // NULL scheme or stage. This differs from the int column type the other methods
                // pass for the sender.
                result = new ApprovalInfo()
                {
                    Scheme = reader.GetString(reader.GetOrdinal("fSCHEME")),
                    Stage = reader.GetString(reader.GetOrdinal("fSTAGE")),
                    SenderSUID = reader.GetInt16(reader.GetOrdinal("fSENDERSUID"))
                };
            }
            return result;
        }

        /// <summary>
        /// Appends one history row. fCOMPNAME is fixed to 'FROM MOBILE', and the action is stored
        /// as its code string, for example "04" for UserRejected.
        /// </summary>
        public async Task WriteLog(int isn, ApprovalAction action, int suid, string comment = "")
        {
            using var cmd = new SqlCommand();
            cmd.Connection = DBService.Connection;
            cmd.CommandText = @"insert into APPRLOG (fISN, fSUID, fACTION, fCOMMENT, fCOMPNAME)
                                   values (@ISN, @SUID, @ACTION, @COMMENT, 'FROM MOBILE')";
            cmd.Parameters.AddWithValue("@ISN", isn);
            cmd.Parameters.AddWithValue("@SUID", suid);
            cmd.Parameters.AddWithValue("@ACTION", action.ToString());
            // The comment is sent as a varchar parameter with a size of 8000, not with the type
            // inferred by AddWithValue.
            cmd.Parameters.Add("@COMMENT", SqlDbType.VarChar, 8000).Value = comment;
            await cmd.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Reports whether the current stage would be complete once this user approves. For each
        /// sub-stage of the document's stage, the query counts rows already at '1' plus the row of
        /// this user, and it returns a sub-stage whose required count fRAPPRCOUNT is still larger
        /// than that sum. No such row means true. Example: a sub-stage needs 2 approvals, 1 is
        /// already given and this user's row is pending, so 2 &gt; 2 fails and the method returns
        /// true. If it needed 3, the sub-stage is returned and the method returns false.
        /// </summary>
        public async Task<bool> WillStageComplete(int isn, int suid)
        {
            using var cmd = new SqlCommand();
            cmd.Connection = DBService.Connection;
            cmd.CommandText = @"select top(1) su.fSUBSTAGEISN 
from APPRSTATUS s 
   join APPRSTAGESTATUS ss On(s.fISN = ss.fISN) 
   join APPRSTAGEUSERS su On (su.fSTAGECODE = s.fSTAGE And su.fSUID = cast(ss.fSUID as char)) 
   left join FOLDERS fAppr on fAppr.fFOLDERID = 'Approver' and fAppr.fKEY = ss.fAPPROVERID 
   left join DOCSG gAppr on gAppr.fISN = fAppr.fISN and gAppr.fGRID = 'USERS' and gAppr.fCOL = 'CODE' 
where s.fISN = @ISN 
group by su.fSUBSTAGEISN, su.fRAPPRCOUNT 
having su.fRAPPRCOUNT > Sum(case 
                              when ss.fRESPONSE = '1' 
                                Or (case when ss.fAPPROVERID is null then ss.fSUID 
                                         else gAppr.fVALUE 
                                    end) = @SUID 
                              then 1 
                              else 0 
                            end)";
            cmd.Parameters.AddWithValue("@ISN", isn);
            cmd.Parameters.AddWithValue("@SUID", suid);
            var result = await cmd.ExecuteScalarAsync();
            // Inverted on purpose: a row found marks a sub-stage still short of approvals.
            return result == null;
        }

        /// <summary>
        /// Inserts the document's approval header. userId is stored as the sender, and a null date
        /// is written as DBNull because AddWithValue cannot take a bare null. The method does not
        /// check for an existing header row for the same ISN.
        /// </summary>
        public async Task AddApprovalStatus(int isn
                                          , string scheme
                                          , string stage
                                          , int userId
                                          , string docnum = ""
                                          , DateTime? date = null
                                          , double sum = 0
                                          , string comment = "")
        {
            using var cmd = new SqlCommand();
            cmd.Connection = DBService.Connection;
            cmd.CommandText = @"insert into APPRSTATUS (fISN, fSCHEME, fSTAGE, fSENDERSUID, fDOCNUM, fDATE, fSUM, fCOMMENT) 
values  (@ISN, @SCHEME, @STAGE, @SENDERSUID, @DOCNUM, @DATE, @SUM, @COMMENT)";
            cmd.Parameters.AddWithValue("@ISN", isn);
            cmd.Parameters.AddWithValue("@SCHEME", scheme);
            cmd.Parameters.AddWithValue("@STAGE", stage);
            cmd.Parameters.AddWithValue("@SENDERSUID", userId);
            cmd.Parameters.AddWithValue("@DOCNUM", docnum);
            cmd.Parameters.AddWithValue("@DATE", (object)date ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@SUM", sum);
            cmd.Parameters.AddWithValue("@COMMENT", comment);
            await cmd.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Moves the header to a new stage. The scheme must also match, otherwise no row is updated
        /// and no error is raised.
        /// </summary>
        public async Task UpdateApprovalStatusStage(int isn, string scheme, string stage)
        {
            using var cmd = new SqlCommand();
            cmd.Connection = DBService.Connection;
            cmd.CommandText = @"update APPRSTATUS 
set fSTAGE = @STAGE 
where fISN = @ISN 
  and fSCHEME = @SCHEME";
            cmd.Parameters.AddWithValue("@STAGE", stage);
            cmd.Parameters.AddWithValue("@ISN", isn);
            cmd.Parameters.AddWithValue("@SCHEME", scheme);
            await cmd.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Creates the pending response rows for every sub-stage of a stage. In the APPROVERS grid
        /// the USRORAPP and CODE cells of the same row form a pair. Type '1' means CODE is an
        /// approver folder key, stored in fAPPROVERID with fSUID null; any other type stores CODE
        /// as the user id in fSUID. Every row starts at response '0', and DISTINCT keeps a user
        /// listed in two sub-stages from getting two rows. The rows from earlier stages are not
        /// removed here; DeleteStageData does that.
        /// </summary>
        public async Task AddStageInitials(int isn, string stage)
        {
            using var cmd = new SqlCommand();
            cmd.Connection = DBService.Connection;
            cmd.CommandText = @"insert into APPRSTAGESTATUS 
            ( 
              fISN 
            , fSUID 
            , fRESPONSE 
            , fAPPROVERID 
            )select distinct @ISN 
     , case when gType.fVALUE = '1' then null 
            else gu.fVALUE 
       end fSUID 
     , '0' 
     , case when gType.fVALUE = '1' then gu.fVALUE 
            else null 
       end fAPPROVERID 
from APPRSTAGEUSERS sg 
    join DOCSG gType on gType.fISN = sg.fSUBSTAGEISN and gType.fGRID = 'APPROVERS' and gType.fCOL = 'USRORAPP' 
    join DOCSG gu on gu.fISN = sg.fSUBSTAGEISN and gu.fGRID = 'APPROVERS' and gu.fCOL = 'CODE' 
                 and gu.fCOL = 'CODE' and gu.fROW = gType.fROW 
where fSTAGECODE = @STAGE";
            cmd.Parameters.AddWithValue("@STAGE", stage);
            cmd.Parameters.AddWithValue("@ISN", isn);
            await cmd.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Removes only the header row. The APPRSTAGESTATUS and APPRLOG rows of the document stay.
        /// </summary>
        public async Task DeleteApprovalStatus(int isn)
        {
            using var cmd = new SqlCommand();
            cmd.Connection = DBService.Connection;
            cmd.CommandText = @"delete 
from APPRSTATUS 
where fISN = @ISN";
            cmd.Parameters.AddWithValue("@ISN", isn);
            await cmd.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Returns the stage's display text from the 'AppStage' folder, or the stage code itself
        /// when no folder row exists.
        /// </summary>
        public async Task<string> GetStageComment(string stage)
        {
            using var cmd = new SqlCommand();
            cmd.Connection = DBService.Connection;
            cmd.CommandText = @"select fCOM 
from FOLDERS 
where fFOLDERID = 'AppStage' 
  and fKEY = @KEY";
            cmd.Parameters.AddWithValue("@KEY", stage);
            var result = (string)await cmd.ExecuteScalarAsync();
            if (result == null)
            {
                result = stage;
            }
            return result;
        }

        /// <summary>
        /// Returns the scheme's display text from the 'AppSch' folder, or the scheme code itself
        /// when no folder row exists.
        /// </summary>
        public async Task<string> GetSchemeComment(string scheme)
        {
            using var cmd = new SqlCommand();
            cmd.Connection = DBService.Connection;
            cmd.CommandText = @"select fCOM 
from FOLDERS 
where fFOLDERID = 'AppSch' 
  and fKEY = @KEY";
            cmd.Parameters.AddWithValue("@KEY", scheme);
            var result = (string)await cmd.ExecuteScalarAsync();
            if (result == null)
            {
                result = scheme;
            }
            return result;
        }

        /// <summary>
        /// Clears all per-approver response rows of the document, for every stage.
        /// </summary>
        public async Task DeleteStageData(int isn)
        {
            using var cmd = new SqlCommand();
            cmd.Connection = DBService.Connection;
            cmd.CommandText = @"delete 
from APPRSTAGESTATUS 
where fISN = @ISN";
            cmd.Parameters.AddWithValue("@ISN", isn);
            await cmd.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Finds the stage that follows the current one in the scheme's APPRSTAGES grid. gc is the
        /// row whose CODE (first 12 characters) equals the current stage, and gn is any later row
        /// of the same grid; ordering by gn.fROW picks the nearest. Example: with rows A, B, C,
        /// current B gives C, and current C has no gn, so it gives ''. A stage that is not in the
        /// scheme gives no row, and the method returns null.
        /// </summary>
        public async Task<string> GetNextStage(ApprovalInfo approvalInfo)
        {
            using var cmd = new SqlCommand();
            cmd.Connection = DBService.Connection;
            cmd.CommandText = @"select top(1) left(isnull(gn.fVALUE, ''), 12) as NextStage 
from FOLDERS f 
    join DOCSG gc on gc.fISN = f.fISN and gc.fGRID = 'APPRSTAGES' and gc.fCOL = 'CODE' 
    left join DOCSG gn on gn.fISN = f.fISN and gn.fGRID = 'APPRSTAGES' and gn.fCOL = 'CODE' and gn.fROW > gc.fROW 
where f.fFOLDERID = 'AppSch' 
  and left(gc.fVALUE, 12) = @CURRENTSTAGE 
  and f.fKEY = @SCHEMA 
order by gn.fROW";
            cmd.Parameters.AddWithValue("@CURRENTSTAGE", approvalInfo.Stage);
            cmd.Parameters.AddWithValue("@SCHEMA", approvalInfo.Scheme);
            var result = await cmd.ExecuteScalarAsync() as string;
            return result;
        }

        /// <summary>
        /// Same lookup as GetNextStage but takes the codes directly. A blank scheme returns ""
        /// without querying.
        /// </summary>
        public async Task<string> GetNextStageNew(string scheme, string currentStageCode)
        {
            if (string.IsNullOrWhiteSpace(scheme))
            {
                return "";
            }

            // With no current stage, the filter on gc's code is dropped, so every stage row of the
            // scheme can serve as gc.
            if (string.IsNullOrWhiteSpace(currentStageCode))
            {
                using var cmd = new SqlCommand();
                cmd.Connection = DBService.Connection;
                cmd.CommandText = @"select top(1) left(isnull(gn.fVALUE, ''), 12) as NextStage 
from FOLDERS f 
    join DOCSG gc on gc.fISN = f.fISN and gc.fGRID = 'APPRSTAGES' and gc.fCOL = 'CODE' 
    left join DOCSG gn on gn.fISN = f.fISN and gn.fGRID = 'APPRSTAGES' and gn.fCOL = 'CODE' and gn.fROW > gc.fROW 
where f.fFOLDERID = 'AppSch' 
  and f.fKEY = @SCHEMA 
order by gn.fROW";
                cmd.Parameters.AddWithValue("@SCHEMA", scheme);
                var result = await cmd.ExecuteScalarAsync() as string;
                return result;
            } 
            else
            {
                using var cmd = new SqlCommand();
                cmd.Connection = DBService.Connection;
                cmd.CommandText = @"select top(1) left(isnull(gn.fVALUE, ''), 12) as NextStage 
from FOLDERS f 
    join DOCSG gc on gc.fISN = f.fISN and gc.fGRID = 'APPRSTAGES' and gc.fCOL = 'CODE' 
    left join DOCSG gn on gn.fISN = f.fISN and gn.fGRID = 'APPRSTAGES' and gn.fCOL = 'CODE' and gn.fROW > gc.fROW 
where f.fFOLDERID = 'AppSch' 
  and left(gc.fVALUE, 12) = @CURRENTSTAGE 
  and f.fKEY = @SCHEMA 
order by gn.fROW";
                cmd.Parameters.AddWithValue("@CURRENTSTAGE", currentStageCode);
                cmd.Parameters.AddWithValue("@SCHEMA", scheme);
                var result = await cmd.ExecuteScalarAsync() as string;
                return result;
            }
        }

        /// <summary>
        /// Sets this user's response on the document and refuses a no-op change. First it reads the
        /// user's current fRESPONSE, resolving the user through the approver mapping. No row raises
        /// the "user not in approvers list" error. A stored value equal to the requested one raises
        /// "operation not allowed", worded as approve or unapprove. Example: a request of '1' with
        /// '0' stored proceeds, and a request of '1' with '1' stored throws.
        /// </summary>
        public async Task ChangeConfirmerResponse(int isn, int suid, ApproveResponse response)
        {
            using var cmd = new SqlCommand();
            cmd.Connection = DBService.Connection;
            cmd.CommandText = @"select a.fRESPONSE 
from APPRSTAGESTATUS a with (holdlock) 
    left join FOLDERS fAppr on fAppr.fFOLDERID = 'Approver' and fAppr.fKEY = a.fAPPROVERID 
    left join DOCSG gAppr on gAppr.fGRID = 'USERS' and gAppr.fISN = fAppr.fISN and gAppr.fCOL = 'CODE' 
where a.fISN = @ISN 
 and (case when a.fAPPROVERID is null then a.fSUID 
           else gAppr.fVALUE 
      end) = @SUID";
            cmd.Parameters.AddWithValue("@ISN", isn);
            cmd.Parameters.AddWithValue("@SUID", suid);
            var responseCurrentObject = await cmd.ExecuteScalarAsync();
            string responseCurrent = (string)responseCurrentObject;
            if (responseCurrent == null)
            {
                throw new RESTException(EnterpiseResources.ApprMngUserNotInApproversList(DBService.Resources, suid, isn));
            }
            if (response == responseCurrent)
            {
                string wording;
                if (response == ApproveResponse.ResponseApprove)
                {
                    wording = EnterpiseResources.Approve(DBService.Resources);
                }
                else
                {
                    wording = EnterpiseResources.Unapprove(DBService.Resources);
                }
                throw new RESTException(EnterpiseResources.OpNotAllowedInState(DBService.Resources, wording, response.ToString()));
            }

            // The same command object is reused, so @ISN and @SUID from the read stay bound and
            // only @RESPONSE is added. The derived table computes the resolved approver per row,
            // and the update changes every row of the document that resolves to this user.
            cmd.CommandText = @"update a 
set a.fRESPONSE = @RESPONSE 
from (select a.fISN, a.fRESPONSE, case when a.fAPPROVERID is null then a.fSUID 
                                       else gAppr.fVALUE 
                                  end Approver 
      from APPRSTAGESTATUS a with (holdlock) 
          left join FOLDERS fAppr on fAppr.fFOLDERID = 'Approver' and fAppr.fKEY = a.fAPPROVERID 
          left join DOCSG gAppr on gAppr.fGRID = 'USERS' and gAppr.fISN = fAppr.fISN and gAppr.fCOL = 'CODE' 
      ) a 
where a.fISN = @ISN and a.Approver = @SUID ";
            cmd.Parameters.AddWithValue("@RESPONSE", response.ToString());
            await cmd.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Loads a scheme by code and returns null when the 'AppSch' folder has no such key. Column
        /// aliases map onto ApprovalScheme by name through Dapper, and the settings come from the
        /// named fields of the scheme document body. QuerySingleOrDefaultAsync throws if the code
        /// matches more than one row.
        /// </summary>
        public async Task<ApprovalScheme> GetApprovalSchemeAsync(string schemeCode)
        {
            string sql = @"select f.fISN as ISN 
     , f.fKEY as Code 
     , f.fCOM as [Name] 
     , f.fECOM as EName 
     , dbo.asf_RekvValue(d.fBODY, 'SUPERVISOR') as Supervisor 
     , dbo.asf_RekvValue(d.fBODY, 'FORMULA') as Formula 
     , cast(dbo.asf_RekvValue(d.fBODY, 'NTFAPPR') as bit) as NotifyToApprovers 
     , cast(dbo.asf_RekvValue(d.fBODY, 'NTFSA') as bit) as NotifyApprovedToSender 
     , cast(dbo.asf_RekvValue(d.fBODY, 'NTFCA') as bit) as NotifyApprovedToCreator 
     , dbo.asf_RekvValue(d.fBODY, 'NTFADDA') as NotifyApprovedToAdditional 
     , cast(dbo.asf_RekvValue(d.fBODY, 'NTFSR') as bit) as NotifyRejectedToSender 
     , cast(dbo.asf_RekvValue(d.fBODY, 'NTFCR') as bit) as NotifyRejectedToCreator 
     , dbo.asf_RekvValue(d.fBODY, 'NTFADDR') as NotifyRejectedToAdditional 
from DOCS d 
    join FOLDERS f on f.fISN = d.fISN and f.fFOLDERID = 'AppSch' 
where f.fKEY = @SchemeCode";
            var sch = await DBService.Connection.QuerySingleOrDefaultAsync<ApprovalScheme>(sql, new { SchemeCode = schemeCode });
            if (sch != null)
            {
                // Stage NUMBER and CODE cells are paired by sharing the same grid row.
                sql = @"select g1.fVALUE as Number, g2.fVALUE as Code 
from DOCSG g1 
    join DOCSG g2 on g2.fISN = g1.fISN and g2.fGRID = g1.fGRID and  g2.fROW = g1.fROW and g2.fCOL = 'CODE' 
where g1.fISN = @ISN and g1.fGRID = 'APPRSTAGES' and g1.fCOL = 'NUMBER' 
";
                var res = await DBService.Connection.QueryAsync<ApprovalScheme.ApprovalStage>(sql, new { ISN = sch.ISN });
                if (res != null)
                {
                    // The cast relies on Dapper's default buffered query, which returns a List.
                    sch.ApprovalStages = (List<ApprovalScheme.ApprovalStage>)res;
                }

                // The document types the scheme applies to, one CODE cell per DOCTYPES grid row.
                sql = @"select fVALUE 
from DOCSG 
where fISN = @ISN and fGRID = 'DOCTYPES' and fCOL = 'CODE' 
";
                var types = await DBService.Connection.QueryAsync<string>(sql, new { ISN = sch.ISN });
                if (types != null)
                {
                    sch.ApprDocTypes = (List<string>)types;
                }
            }
            return sch;
        }

        /// <summary>
        /// Reads the header fields of the document plus its type name from the 'ApprDocs' tree. The
        /// Armenian request culture selects fNAME and any other culture selects fENAME. Only one of
        /// those two fixed column names is joined into the SQL text, and the ISN stays a parameter.
        /// Returns null when there is no header or no tree entry.
        /// </summary>
        public async Task<ApprovalDocumentInfo> GetApprovalDocumentInfoAsync(int isn)
        {
            string sql = @"select s.fDATE as Date, s.fDOCNUM as Number, s.fSUM as Sum, s.fCOMMENT as Comment, s.fSENDERSUID as SenderSUID 
     , t." + (DBService.RequestCulture() == Entities.Enums.Language.Armenian ? "fNAME" : "fENAME") + @" as DocType 
from APPRSTATUS s 
    join DOCS d on s.fISN = d.fISN 
    join TREES t on t.fCODE = d.fNAME 
where t.fTREEID = 'ApprDocs' 
  and s.fISN = @ISN";

            var res = await DBService.Connection.QuerySingleOrDefaultAsync<ApprovalDocumentInfo>(sql, new { ISN = isn });
            return res;
        }

        /// <summary>
        /// Collects the distinct EMAILADDRESS values of approvers whose response is still '0',
        /// using the same approver mapping. The inner join drops approvers with no address, so the
        /// list can be empty.
        /// </summary>
        public async Task<List<string>> GetApproversMailAsync(int isn)
        {
            string sql = @"select distinct p.fVALUE 
from APPRSTAGESTATUS s  
    left join FOLDERS f on f.fFOLDERID = 'Approver' and f.fKEY = s.fAPPROVERID  
    left join DOCSG g on g.fGRID = 'USERS' and g.fISN = f.fISN and g.fCOL = 'CODE'  
    join USERPARAMS p on p.fPARID = 'EMAILADDRESS' and p.fSUID = (case when s.fAPPROVERID is null then s.fSUID   
                                                                            else g.fVALUE   
                                                                       end)  
where s.fISN = @ISN and s.fRESPONSE = '0'";
            var res = await DBService.Connection.QueryAsync<string>(sql, new { ISN = isn });
            if (res != null)
            {
                return (List<string>)res;
            }
            return null;
        }

        /// <summary>
        /// Returns the user of the newest '01' (sent to approval) log entry, ordered by fDATE. When
        /// there is none, QuerySingleOrDefaultAsync gives the Int16 default of 0, not null.
        /// </summary>
        public async Task<Int16> GetSenderSUID(int isn)
        {
            var sql = @" select top(1) fSUID 
 from APPRLOG 
 where fISN = @ISN and fACTION =  '01' 
 order by fDATE desc";

            var res = await DBService.Connection.QuerySingleOrDefaultAsync<Int16>(sql, new { ISN = isn });
            return res;
        }
    }
}
