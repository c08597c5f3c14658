/*
 * Loads one stored document by its ISN into the Fields and Grids dictionaries, turning raw stored
 * strings into typed values and lookup names, and runs the approve and reject workflows on it.
 * LoadDoc runs a fixed chain: definition, header row, body fields, notes, approval info, grids,
 * tree and folder lookups, type conversion, derived-class extras, approval padding and sorting.
 * ApproveAsync and RejectAsync load with forApproval set, check the approval status and the user's
 * access through ApprovalRepository, and then work inside a dbService transaction. That work
 * either moves the approval scheme to its next stage or rewrites the document through the virtual
 * hooks Action, UpdateFolder and UpdateDocBody, which derived classes must override. ISN, State
 * and Fields are filled by loading and read by every later write, so LoadDoc must run first.
 */
using QuataVik.Enterpise.Service.DAL;
using QuataVik.Enterpise.Service.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;

namespace QuataVik.Enterpise.Service.Core.Base
{
    // Փաստաթղթի բազային դաս
    public class Doc
    {
        /// <summary>
        /// Every command in this class is created from this service's Connection, and the
        /// transaction calls also go through it.
        /// </summary>
        protected readonly SQLServerDBService dbService;

        /// <summary>
        /// Built in the constructor on the same dbService; it answers all approval status, stage
        /// and approval-log questions for the approve and reject paths.
        /// </summary>
        private readonly ApprovalRepository Approval;
        /// <summary>
        /// Taken from dbService and initialized per call with the document type and user;
        /// DocApprovingMode reads its HasApprovalPhase and HasCheckPhase flags.
        /// </summary>
        private readonly ApprovalService approvalService;

        /// <summary>
        /// Filled by FormatLookupQuery while GenerateSQLCommand builds the lookup query, and
        /// cleared at the start of each build; UpdateTreesAndFolders copies these entries into its
        /// command.
        /// </summary>
        private readonly List<SqlParameter> lookupParameters = new List<SqlParameter>();

        // Փաստաթուղթը բեռնված է հաստատման համար
        protected bool _forApproval { get; private set; }

        // Փաստաթղթի դաշտերը

        public int ISN { get; private set; }
        /// <summary>
        /// Read from fSTATE by LoadIntro. The approve and reject paths may switch it between 1 and
        /// 2, and UpdateDocState and StoreDocLog write whatever value it holds at that moment.
        /// </summary>
        public short State { get; set; }
        public DateTime CreationDate { get; private set; }
        public short CreatorSUID { get; private set; }
        /// <summary>
        /// Set by LoadDocDef from DocDefinitionsCache using the document type read from DOCS; every
        /// later loading step depends on it.
        /// </summary>
        public DocDefinition DocDef { get; set; }
        /// <summary>
        /// Keyed by field name. Loaders insert with Add, so a name seen twice throws, and
        /// SortByOrder replaces the whole dictionary with a sorted copy at the end of LoadDoc.
        /// </summary>
        public Dictionary<string, Field> Fields { get; private set; }
        /// <summary>
        /// LoadGrid adds a grid only when it has stored rows; in approval mode PrepareForApproval
        /// adds empty grids for the rest of the definitions.
        /// </summary>
        public Dictionary<string, Grid> Grids { get; private set; }

        // Փաստաթղթում ներառվող դաշտերը և դրանց կարգը, վերասահմանվում է ժառանգ դասերում
        protected virtual Dictionary<string, int> FieldsWithOrder()
        {
            // A null map keeps every body field in the order its lines appear, and makes LoadMemo
            // and LoadApprovalInfo add nothing; a map keeps only the fields named in it, with
            // their Order taken from the map value.
            return null;
        }

        // Աղյուսակում ներառվող սյունակները և դրանց կարգը
        protected virtual Dictionary<string, int> ColumnsWithOrder(string GridName)
        {
            // A null map makes LoadGrid select every column of the grid definition and number them
            // from 1 in definition order; a map selects only its keys and uses its values as the
            // order.
            return null;
        }

        // Լրացուցիչ դաշտերի ավելացումը փաստաթղթի դաշտերի արժեքների բեռնումից հետո
        protected virtual void AddCustomRekvizits()
        { }

        /// <summary>
        /// Only wires up services and empty collections; nothing is read until LoadDoc, so a fresh
        /// instance has no ISN, DocDef or fields.
        /// </summary>
        public Doc(SQLServerDBService dbService)
        {
            this.dbService = dbService;
            approvalService = this.dbService.ApprovalService;
            Approval = new ApprovalRepository(this.dbService);

            // Created empty so the loaders can Add into them; loading twice on one instance would
            // hit duplicate keys, so each document needs a fresh instance.
            Fields = new Dictionary<string, Field>();
            Grids = new Dictionary<string, Grid>();
        }

        /// <summary>
        /// Approves as user userInfo.Item1; Item2 is not read here. Both checks run before the
        /// transaction opens, so a document that is not in approval, or a user who is not an
        /// approver, fails without writing anything.
        /// </summary>
        public async Task ApproveAsync(int isn, Tuple<short, string> userInfo, string comment)
        {
            // Approval mode keeps stored text encodings and pads in every defined field, so fields
            // such as APPRSTATUS and CHECKEDSTATUS exist even when the body lacks them.
            LoadDoc(isn, true);
            // Prepares the shared approval service for this document type and user before any
            // approval decisions are made.
            approvalService.Initialize(DocDef.DocType, userInfo.Item1);

            // A null result means the document has no approval status row, which counts as not
            // being in the approval process.
            var approvalInfo = await Approval.GetApprovalInfoAsync(isn);
            if (approvalInfo == null)
                throw new RESTException(EnterpiseResources.ApprMngDocNotInProcess(dbService.Resources, isn));

            var hasActiveUserAccess = await Approval.CheckUserApprovalAccess(isn, userInfo.Item1);
            if (!hasActiveUserAccess)
                throw new RESTException(EnterpiseResources.ApprMngUserNotInApproversList(dbService.Resources, userInfo.Item1, isn));

            // From here on, the log entry and the stage change either both commit or are both
            // rolled back, because any exception reaches the catch block.
            await dbService.BeginTransAsync();
            try
            {
                // log the user's approve action
                await Approval.WriteLog(isn, ApprovalRepository.ApprovalAction.UserApproved, userInfo.Item1, comment.ToArmenianANSI());

                // move to the next stage or complete the approval if it's the last stage
                var willStageComplete = await Approval.WillStageComplete(isn, userInfo.Item1);
                // When this user's approval finishes the current stage, the whole stage advances
                // and its stage data is deleted there; otherwise only this approver's response is
                // recorded and the stage stays open.
                if (willStageComplete)
                {
                    // Only the scheme and the current stage are passed, so docnum, date, sum and
                    // comment keep their defaults; they matter only if the stored stage is blank
                    // and a new status row gets created.
                    await MoveToNextStageNew(userInfo.Item1, approvalInfo.Scheme, approvalInfo.Stage);
                }
                else
                {
                    await Approval.ChangeConfirmerResponse(isn, userInfo.Item1, ApprovalRepository.ApproveResponse.ResponseApprove);
                }

                await dbService.CommitTransAsync();
            }
            catch (Exception e)
            {
                // The exception is rethrown after the rollback, so callers still see the original
                // failure.
                await dbService.RollBackTransAsync();
                throw e;
            }
        }

        /// <summary>
        /// Rejects as user userInfo.Item1 after the same status and access checks as ApproveAsync.
        /// Inside one transaction it marks the document rejected, recomputes State, rewrites the
        /// document through the hooks, removes all approval status and stage data, and logs the
        /// rejection.
        /// </summary>
        public async Task RejectAsync(int isn, Tuple<short, string> userInfo, string comment)
        {
            LoadDoc(isn, true);
            approvalService.Initialize(DocDef.DocType, userInfo.Item1);

            var approvalInfo = await Approval.GetApprovalInfoAsync(isn);
            if (approvalInfo == null)
                throw new RESTException(EnterpiseResources.ApprMngDocNotInProcess(dbService.Resources, isn));

            var hasActiveUserAccess = await Approval.CheckUserApprovalAccess(isn, userInfo.Item1);
            if (!hasActiveUserAccess)
                throw new RESTException(EnterpiseResources.ApprMngUserNotInApproversList(dbService.Resources, userInfo.Item1, isn));

            await dbService.BeginTransAsync();
            try
            {
                // Sets APPRSTATUS to the Rejected code. DocApprovingState then returns
                // ReadyForApproving when CHECKEDSTATUS is not "0", and throws when it is "0",
                // because Rejected is not an accepted value in that branch.
                ApprovingProcedure(Shared.DocApprState.Rejected);

                // Example: State 2 with CHECKEDSTATUS "1" gives ReadyForApproving, so State drops
                // to 1. State 1 can never reach the Approved branch after a rejection, so it stays
                // 1.
                Shared.ApprovingState docApprState = DocApprovingState();
                if ((State == 1) && (docApprState == Shared.ApprovingState.Approved))
                {
                    State = 2;
                }
                else if (State == 2 && (docApprState == Shared.ApprovingState.Initial || docApprState == Shared.ApprovingState.ReadyForApproving))
                {
                    State = 1;
                }

                // The hooks run after State is set so they see the new value. StoreDocLog comes
                // after UpdateDocState so the "E" log row records the state that was just saved.
                await Action(userInfo.Item1);
                await UpdateFolder();
                await UpdateDocBody();
                await UpdateDocState();
                await StoreDocLog(userInfo.Item1, "E");
                // The status row and the stage data both go, so a later GetApprovalInfoAsync
                // returns null and the document is no longer in approval.
                await Approval.DeleteApprovalStatus(isn);
                await Approval.DeleteStageData(isn);

                // Two approval-log entries are written, one for the document's rejection and one
                // for this user's action, plus a DOCLOG message carrying the localized rejected
                // text.
                await Approval.WriteLog(isn, ApprovalRepository.ApprovalAction.Rejected, userInfo.Item1, comment.ToArmenianANSI());
                await Approval.WriteLog(isn, ApprovalRepository.ApprovalAction.UserRejected, userInfo.Item1, comment.ToArmenianANSI());
                await WriteLog(userInfo.Item1, EnterpiseResources.Rejected(dbService.Resources));

                await dbService.CommitTransAsync();
            }
            catch (Exception e)
            {
                await dbService.RollBackTransAsync();
                throw e;
            }
        }

        /// <summary>
        /// Works on the loaded ISN. A blank oldStageCode means the document is entering the scheme,
        /// so there is no old stage data to delete and a new status row is added. A blank next
        /// stage means the scheme is finished: the status row is deleted, approval is logged, and
        /// Approved rewrites the document. Any other next stage gets its initial rows and either a
        /// new status row or an update of the existing one.
        /// </summary>
        private async Task MoveToNextStageNew(short approverSUID, string scheme, string oldStageCode, string docnum = "", DateTime? date = null, double sum = 0, string comment = "")
        {
            // The repository resolves the stage that follows oldStageCode in the scheme; a blank
            // result is treated as the end of the scheme.
            var newStageCode = await Approval.GetNextStageNew(scheme, oldStageCode);

            // Completing a real stage clears its data and logs StageCompleted with that stage's
            // comment before the next stage is set up.
            if (!string.IsNullOrWhiteSpace(oldStageCode))
            {
                await Approval.DeleteStageData(ISN);
                await Approval.WriteLog(ISN, ApprovalRepository.ApprovalAction.StageCompleted, approverSUID, await Approval.GetStageComment(oldStageCode));
            }

            // With no next stage the approval is final, so the status row is removed and both the
            // approval log and DOCLOG record it.
            if (string.IsNullOrWhiteSpace(newStageCode))
            {
                await Approval.DeleteApprovalStatus(ISN);
                await Approval.WriteLog(ISN, ApprovalRepository.ApprovalAction.Approved, approverSUID);
                await WriteLog(approverSUID, EnterpiseResources.Approved(dbService.Resources));
                await Approved(approverSUID);
            }
            else
            {
                // Seeds the new stage's data before the status points to it, and logs the move
                // with the new stage's comment.
                await Approval.AddStageInitials(ISN, newStageCode);
                await Approval.WriteLog(ISN, ApprovalRepository.ApprovalAction.MovedToNextStage, approverSUID, await Approval.GetStageComment(newStageCode));
                // A blank old stage means there is no status row yet, so one is inserted with the
                // sender data; otherwise only its stage column is updated.
                if (string.IsNullOrWhiteSpace(oldStageCode))
                {
                    await Approval.AddApprovalStatus(ISN, scheme, newStageCode, approverSUID, docnum, date, sum, comment);
                }
                else
                {
                    await Approval.UpdateApprovalStatusStage(ISN, scheme, newStageCode);
                }
            }
        }

        /// <summary>
        /// Marks APPRSTATUS as Approved and recomputes State. Example: with CHECKEDSTATUS "0" the
        /// state is Initial, so State 2 becomes 1; with CHECKEDSTATUS "1" the state is Approved, so
        /// State 1 becomes 2. It then runs the same hook and write sequence as RejectAsync, except
        /// that no approval status data is deleted here.
        /// </summary>
        private async Task Approved(short approverSUID)
        {
            await dbService.BeginTransAsync();
            try
            {
                // Must run before DocApprovingState, which reads the new APPRSTATUS value to
                // choose the transition.
                ApprovingProcedure(Shared.DocApprState.Approved);

                Shared.ApprovingState docApprState = DocApprovingState();
                if ((State == 1) && (docApprState == Shared.ApprovingState.Approved))
                {
                    State = 2;
                }
                else if (State == 2 && (docApprState == Shared.ApprovingState.Initial || docApprState == Shared.ApprovingState.ReadyForApproving))
                {
                    State = 1;
                }

                // Same order as RejectAsync: Action, folder and body first, then the state row,
                // then a DOCLOG "E" entry that records the new State.
                await Action(approverSUID);
                await UpdateFolder();
                await UpdateDocBody();
                await UpdateDocState();
                await StoreDocLog(approverSUID, "E");

                await dbService.CommitTransAsync();
            }
            catch (Exception e)
            {
                await dbService.RollBackTransAsync();
                throw e;
            }
        }

        // Փաստաթղթի թղթապանակի թարմացումը, պետք է վերասահմանվի ժառանգ դասերում
        protected virtual async Task UpdateFolder()
        {
            // Because the method is async, this exception is stored in the returned task and
            // surfaces at the caller's await, inside its try block, which then rolls back.
            throw new Exception("UpdateFolder() function is Not implemented");
        }

        // Փաստաթղթի մարմնի թարմացումը, պետք է վերասահմանվի ժառանգ դասերում
        protected virtual async Task UpdateDocBody()
        {
            // Like UpdateFolder, the base version fails through its task, so a derived class that
            // does not override it makes every approve or reject roll back.
            throw new Exception("UpdateDocBody() function is Not implemented");
        }

        // Հաստատումից կամ մերժումից հետո կատարվող գործողությունները, պետք է վերասահմանվի ժառանգ դասերում
        protected virtual async Task Action(short approverSUID)
        {
            // Called first in the post-decision sequence with the acting user's SUID; the base
            // version fails the same way as the other hooks.
            throw new Exception("Action() function is Not implemented");
        }

        // Փաստաթղթի վիճակի թարմացումը տվյալների շտեմարանում
        public async Task UpdateDocState()
        {
            // Writes the in-memory State back to fSTATE for the row matching both ISN and document
            // type, so a DocDef whose type differs from the stored fNAME updates nothing.
            using (SqlCommand cmd = dbService.Connection.CreateCommand())
            {
                cmd.CommandText = $@"
                                   update DOCS
                                   set fSTATE = @State
                                   where fNAME = @DocType and fISN = @Isn";

                cmd.Parameters.AddWithValue("@Isn", ISN);
                cmd.Parameters.AddWithValue("@State", State);
                cmd.Parameters.AddWithValue("@DocType", DocDef.DocType);

                await cmd.ExecuteNonQueryAsync();
            }
        }

        // `Հաստատման կարգավիճակ` դաշտի արժեքի վերագրումը
        private void ApprovingProcedure(Shared.DocApprState ApprState)
        {
            // Stores the enum's integer as a string in both value and code, so the later string
            // comparisons in DocApprovingState see the same text. A document without an APPRSTATUS
            // field throws KeyNotFoundException here.
            Fields["APPRSTATUS"].code = (string)(Fields["APPRSTATUS"].value = ((int)ApprState).ToString());
        }

        // Փաստաթղթի հաստատման վիճակի որոշումը հաստատման դաշտերի արժեքներով
        public Shared.ApprovingState DocApprovingState()
        {
            // Mapping: CHECKEDSTATUS "0" with NotProcces or Approved gives Initial. Any other
            // CHECKEDSTATUS with NotProcces or Rejected gives ReadyForApproving, with Approving
            // gives Approving, and with Approved gives Approved. Every other combination, such as
            // "0" with Approving, falls through to the exception.
            if ((string)Fields["CHECKEDSTATUS"].value == "0")
            {
                if ((string)Fields["APPRSTATUS"].value == ((int)Shared.DocApprState.NotProcces).ToString() ||
                    (string)Fields["APPRSTATUS"].value == ((int)Shared.DocApprState.Approved).ToString())
                {
                    return Shared.ApprovingState.Initial;
                }
            }
            else
            {
                if ((string)Fields["APPRSTATUS"].value == ((int)Shared.DocApprState.NotProcces).ToString() ||
                    (string)Fields["APPRSTATUS"].value == ((int)Shared.DocApprState.Rejected).ToString())
                {
                    return Shared.ApprovingState.ReadyForApproving;
                }
                if ((string)Fields["APPRSTATUS"].value == ((int)Shared.DocApprState.Approving).ToString())
                {
                    return Shared.ApprovingState.Approving;
                }
                if ((string)Fields["APPRSTATUS"].value == ((int)Shared.DocApprState.Approved).ToString())
                {
                    return Shared.ApprovingState.Approved;
                }
            }

            // Reached only by combinations that are not in the table above; it is raised as a
            // RESTException that names the document's ISN.
            throw new RESTException(EnterpiseResources.IncorrectApprovalRekvizitValues(dbService.Resources, ISN));
        }

        // Փաստաթղթի հաստատման ռեժիմի որոշումը
        private Shared.ApprovingMode DocApprovingMode()
        {
            // The two phase flags give four cases, one mode each: neither phase, check only,
            // approve only, or both.
            if (!approvalService.HasApprovalPhase && !approvalService.HasCheckPhase)
            {
                return Shared.ApprovingMode.NeitherApproveNorCheck;
            }
            else if (!approvalService.HasApprovalPhase && approvalService.HasCheckPhase)
            {
                return Shared.ApprovingMode.OnlyCheck;
            }
            else if (approvalService.HasApprovalPhase && !approvalService.HasCheckPhase)
            {
                return Shared.ApprovingMode.OnlyApprove;
            }
            else
            {
                return Shared.ApprovingMode.BothApproveAndCheck;
            }
        }

        // Լոգի գրառումների ֆունկցիան
        private async Task WriteLog(short approverSUID, string comment = "", string op = "M")
        {
            // Defaults the operation code to "M" for message-style entries, while the
            // document-update paths call StoreDocLog directly with "E".
            await StoreDocLog(approverSUID, op, comment);
        }

        // Իրականացվող գործողությունների փաստացի գրառումը տվյալների շտեմարանում
        private async Task StoreDocLog(short approverSUID, string op, string comment = "")
        {
            // Inserts one DOCLOG row stamped with the local current time, the in-memory State, a
            // fixed fSUIDCOR of -1 and the fixed computer name "MOBILE". The comment is converted
            // with ToArmenianANSI before storage, so call this only after State holds the value to
            // be logged.
            using (SqlCommand cmd = dbService.Connection.CreateCommand())
            {
                cmd.CommandText = $@"
                                        insert into DOCLOG (fISN, fSUID, fDATE, fOP, fSTATE, fSUIDCOR, fCOM, fCOMPNAME)
                                        values (@Isn, @UserId, @Date, @Op, @State, @UserIdCor, @Com, @CompName)";

                cmd.Parameters.AddWithValue("@Isn", ISN);
                cmd.Parameters.AddWithValue("@UserId", approverSUID);
                cmd.Parameters.AddWithValue("@Date", DateTime.Now);
                cmd.Parameters.AddWithValue("@Op", op);
                cmd.Parameters.AddWithValue("@State", State);
                cmd.Parameters.AddWithValue("@UserIdCor", -1);
                cmd.Parameters.AddWithValue("@Com", comment.ToArmenianANSI());
                cmd.Parameters.AddWithValue("@CompName", "MOBILE");

                await cmd.ExecuteNonQueryAsync();
            }
        }

        /// <summary>
        /// Order matters. DocDef must load first because every later step reads it. Raw body and
        /// grid values must be in place before lookups replace codes with names. Type conversion
        /// runs before AddCustomRekvizits and PrepareForApproval, so fields added by those two
        /// steps are not converted. Sorting comes last so added fields are ordered too. It returns
        /// this instance.
        /// </summary>
        public virtual object LoadDoc(int isn, bool forApproval = false)
        {
            ISN = isn;
            _forApproval = forApproval;
            LoadDocDef();
            LoadIntro();
            LoadRekvizits();
            LoadMemo();
            LoadApprovalInfo();
            LoadGrids();
            ConverFieldsToType();
            AddCustomRekvizits();
            PrepareForApproval();
            SortByOrder();
            return this;
        }

        /// <summary>
        /// Adds MEMO only when the order map names it and the NOTES image for this ISN decodes to a
        /// non-empty string; its definition is registered in the cache under the document type each
        /// time it is added.
        /// </summary>
        private void LoadMemo()
        {
            var fieldsWithOrder = FieldsWithOrder();
            if (fieldsWithOrder != null && fieldsWithOrder.TryGetValue("MEMO", out var order))
            {
                string notes;
                using (var cmd = dbService.Connection.CreateCommand())
                {
                    cmd.CommandText = @"
                        select fVALUE
                        from DOCSIM
                        where fIMAGE = 'NOTES' 
                          and fISN = @ISN";

                    cmd.Parameters.AddWithValue("ISN", ISN);

                    // The image column holds bytes, which are decoded to Unicode text here rather
                    // than in ChangeTypesAndStringEncodings.
                    notes = ((byte[])cmd.ExecuteScalar()).ToArmenianUnicode();
                }

                if (!string.IsNullOrEmpty(notes))
                {
                    var fieldDef = new FieldDefinition("MEMO", "Նշումներ", "Notes", "C(1000)");
                    fieldDef.Order = order;
                    DocDefinitionsCache.AddFieldDefinition(DocDef.DocType, fieldDef);
                    var memo = new Field(fieldDef, notes);
                    Fields.Add("MEMO", memo);
                }
            }
        }

        /// <summary>
        /// Only in approval mode. It adds an empty Field for every defined field that was not
        /// loaded, an empty column for every defined column missing from an existing grid row, and
        /// an empty Grid for every defined grid with no stored rows, so later code can index any
        /// defined name.
        /// </summary>
        private void PrepareForApproval()
        {
            if (_forApproval)
            {
                foreach (KeyValuePair<string, FieldDefinition> fieldDef in DocDef.FieldDefs)
                {
                    if (!Fields.ContainsKey(fieldDef.Key))
                    {
                        Field field = new Field(fieldDef.Value);
                        Fields.Add(fieldDef.Key, field);
                    }
                }

                foreach (var grid in DocDef.GridDefs)
                {
                    if (Grids.ContainsKey(grid.Key))
                    {
                        foreach (var gridRow in Grids[grid.Key].Rows)
                        {
                            foreach (var gridColDef in grid.Value.Columns)
                            {
                                if (!gridRow.ContainsKey(gridColDef.Key))
                                {
                                    var gridCol = grid.Value.GetColDefinition(gridColDef.Key);
                                    Field column = new Field(gridCol);
                                    gridRow.Add(gridColDef.Key, column);
                                }
                            }
                        }
                    }
                    else
                    {
                        Grid gridDef = new Grid(grid.Value);
                        Grids.Add(grid.Key, gridDef);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the document type (fNAME) for this ISN and uses it as the key into
        /// DocDefinitionsCache, passing the connection along.
        /// </summary>
        private void LoadDocDef()
        {
            string docType;
            using (var cmd = dbService.Connection.CreateCommand())
            {
                cmd.CommandText = @"
                    select fNAME
                    from DOCS
                    where fISN = @ISN";
                cmd.Parameters.AddWithValue("@ISN", ISN);
                docType = (string)cmd.ExecuteScalar();
            }

            DocDef = DocDefinitionsCache.GetDocDef(docType, dbService.Connection);
        }

        /// <summary>
        /// Reads the header columns; if no row matches, State, CreationDate and CreatorSUID keep
        /// their defaults of 0, DateTime.MinValue and 0.
        /// </summary>
        private void LoadIntro()
        {
            using (var cmd = dbService.Connection.CreateCommand())
            {
                cmd.CommandText = @"
                    select fSTATE
                         , fCREATIONDATE
                         , fCREATORSUID
                    from DOCS
                    where 
                        fISN = @ISN";
                cmd.Parameters.AddWithValue("@ISN", ISN);

                var reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    State = reader.GetInt16(reader.GetOrdinal("fSTATE"));
                    CreationDate = reader.GetDateTime(reader.GetOrdinal("fCREATIONDATE"));
                    CreatorSUID = reader.GetInt16(reader.GetOrdinal("fCREATORSUID"));
                }

                // The reader is closed before the next command runs, since a single connection
                // normally allows only one open data reader unless MARS is enabled.
                reader.Close();
            }
        }

        /// <summary>
        /// fBODY holds one "NAME:value" pair per CRLF-separated line. Splitting stops at the first
        /// colon, so values may contain colons, and both parts are right-trimmed; for example
        /// "SUMMA   :1500.00  " gives name "SUMMA" and value "1500.00". Each non-blank line must
        /// contain a colon, and every name kept must have a definition in DocDef.
        /// </summary>
        private void LoadRekvizits()
        {
            var fieldsWithOrder = FieldsWithOrder();
            using (var cmd = dbService.Connection.CreateCommand())
            {
                cmd.CommandText = @"
                    select fBODY
                    from DOCS
                    where fISN = @ISN";
                cmd.Parameters.AddWithValue("@ISN", ISN);

                var result = (string)cmd.ExecuteScalar();
                if (!string.IsNullOrWhiteSpace(result))
                {
                    var no = 0;
                    foreach (var line in result.Split("\r\n"))
                    {
                        if (!string.IsNullOrWhiteSpace(line))
                        {
                            var x = line.Split(':', 2);
                            var name = x[0].TrimEnd();
                            var rowValue = x[1].TrimEnd();

                            // With a map, lines whose name is not in it are skipped and their
                            // Order comes from the map; without one, Order counts up 1, 2, 3 in
                            // line order.
                            if (fieldsWithOrder != null)
                            {
                                if (!fieldsWithOrder.TryGetValue(name, out no))
                                    continue;
                            }
                            else
                                no++;

                            var fieldDef = DocDef.GetFieldDefinition(name);
                            fieldDef.Order = no;
                            Fields.Add(name, new Field(fieldDef, rowValue));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Registers four extra definitions for the approval sender, send date, sum and send
        /// comment, then reads the document's APPRSTATUS row if there is one. A field is added only
        /// when the order map names it, and with a null map none are added.
        /// </summary>
        private void LoadApprovalInfo()
        {
            var cmd = dbService.Connection.CreateCommand();
            // Sender and sum are cast to varchar in SQL so they can be read with GetString; the
            // date stays a DateTime, which the date branch of ChangeTypesAndStringEncodings leaves
            // alone because it is no longer a string.
            cmd.CommandText = @"
                select cast(fSENDERSUID as varchar) as ApprInfoSender
                	 , fDATESENT as ApprInfoSendDate
                	 , cast(fSUM as varchar) as ApprInfoSum
                	 , fCOMMENT as ApprInfoSendComment
                from APPRSTATUS a
                where fISN = @ISN";
            cmd.Parameters.AddWithValue("@ISN", ISN);

            FieldDefinition approvalInfoSenderDef = new FieldDefinition("APPRINFOSENDER", "Ուղարկող", "Sender", "Tree(USERS)");
            FieldDefinition approvalInfoSendDateDef = new FieldDefinition("APPRINFOSENDDATE", "Հաստատման ուղարկման ամսաթիվ", "Approval send date", "SystemDate");
            FieldDefinition approvalInfoSumDef = new FieldDefinition("APPRINFOSUM", "Գումար", "Sum", "Summa");
            FieldDefinition approvalInfoSendCommentDef = new FieldDefinition("APPRINFOSENDCOMMENT", "Հաստատման ուղարկման մեկնաբանություն", "Approval send comment", "C(150)");

            // Registration happens on every load, whether or not an approval row exists.
            DocDefinitionsCache.AddFieldDefinition(DocDef.DocType, approvalInfoSenderDef);
            DocDefinitionsCache.AddFieldDefinition(DocDef.DocType, approvalInfoSendDateDef);
            DocDefinitionsCache.AddFieldDefinition(DocDef.DocType, approvalInfoSumDef);
            DocDefinitionsCache.AddFieldDefinition(DocDef.DocType, approvalInfoSendCommentDef);

            using (var reader = cmd.ExecuteReader())
            {
                if (reader.HasRows)
                {
                    // Only the first row is read; HasRows guards the call so a document that is
                    // not in approval adds nothing.
                    reader.Read();

                    var approvalInfoSender = new Field(approvalInfoSenderDef, reader.GetString(reader.GetOrdinal("ApprInfoSender")));
                    var approvalInfoDate = new Field(approvalInfoSendDateDef, reader.GetDateTime(reader.GetOrdinal("ApprInfoSendDate")));
                    var approvalInfoSum = new Field(approvalInfoSumDef, reader.GetString(reader.GetOrdinal("ApprInfoSum")));
                    var approvalInfoState = new Field(approvalInfoSendCommentDef, reader.GetString(reader.GetOrdinal("ApprInfoSendComment")));

                    var fieldsWithOrder = FieldsWithOrder();
                    int order = 0;

                    if (fieldsWithOrder == null)
                    {
                        return;
                    }

                    if (fieldsWithOrder.TryGetValue("APPRINFOSENDER", out order))
                    {
                        approvalInfoSender.FieldDef.Order = order;
                        Fields.Add("APPRINFOSENDER", approvalInfoSender);
                    }
                    if (fieldsWithOrder.TryGetValue("APPRINFOSENDDATE", out order))
                    {
                        approvalInfoDate.FieldDef.Order = order;
                        Fields.Add("APPRINFOSENDDATE", approvalInfoDate);
                    }
                    if (fieldsWithOrder.TryGetValue("APPRINFOSUM", out order))
                    {
                        approvalInfoSum.FieldDef.Order = order;
                        Fields.Add("APPRINFOSUM", approvalInfoSum);
                    }
                    if (fieldsWithOrder.TryGetValue("APPRINFOSENDCOMMENT", out order))
                    {
                        approvalInfoState.FieldDef.Order = order;
                        Fields.Add("APPRINFOSENDCOMMENT", approvalInfoState);
                    }
                }
            }
        }

        /// <summary>
        /// Loads each grid named in the definition, passing that grid's column map from the
        /// ColumnsWithOrder override.
        /// </summary>
        private void LoadGrids()
        {
            foreach (string gridName in DocDef.GridDefs.Keys)
            {
                LoadGrid(gridName, ColumnsWithOrder(gridName));
            }
        }

        // Փաստաթղթի աղյուսակների բեռնումը
        protected virtual void LoadGrid(string GridName, Dictionary<string, int> ColumnsWithOrder)
        {
            // Pivots DOCSG, which stores one (fROW, fCOL, fVALUE) entry per cell, into one result
            // row per stored row with one column per selected name; max(fVALUE) picks a single
            // value for each cell. The grid name and ISN are parameters, while column names go
            // into the SQL text in brackets.
            GridDefinition gridDef = DocDef.GetGridDefinition(GridName);

            string cols = string.Empty;

            SqlCommand cmd;

            if (ColumnsWithOrder == null)
            {
                foreach (KeyValuePair<string, FieldDefinition> col in gridDef.Columns)
                {
                    cols = $"{cols}[{col.Key}], ";
                }
            }
            else
            {
                foreach (string column in ColumnsWithOrder.Keys)
                {
                    cols = $"{cols}[{column}], ";
                }
            }

            // With no columns there is nothing to pivot, so the method returns and this grid is
            // left out of Grids.
            if (cols == string.Empty)
            {
                return;
            }

            // Drops the trailing ", "; for columns A and B the list "[A], [B], " becomes "[A],
            // [B]", which is used both in the select list and in the pivot's IN list.
            cols = cols.Substring(0, cols.Length - 2);

            var cmd_text = $@"
                select {cols}
                from 
                (
	                select  fROW, fCOL, fVALUE
	                from DOCSG
	                where fISN = @ISN
	                  and fGRID = @GridName
                )d
                pivot
                (
	                max(fVALUE)
	                for fCOL in ({cols})
                )piv";
            cmd = dbService.Connection.CreateCommand();
            cmd.CommandText = cmd_text;
            cmd.Parameters.AddWithValue("@ISN", ISN);
            cmd.Parameters.AddWithValue("@GridName", GridName);

            // A Grid is created and added only when at least one stored row exists; an empty grid
            // leaves Grids without the key.
            using (var reader = cmd.ExecuteReader())
            {
                if (reader.HasRows)
                {
                    Grid grid = new Grid(gridDef);
                    while (reader.Read())
                    {
                        grid.AddRow();

                        if (ColumnsWithOrder == null)
                        {
                            int order = 1;
                            foreach (string colName in gridDef.Columns.Keys)
                            {
                                string colValue = string.Empty;
                                try
                                {
                                    // A failed read, such as a NULL cell for which GetString
                                    // throws, is swallowed and leaves the empty string, so every
                                    // selected column appears in every row.
                                    colValue = reader.GetString(reader.GetOrdinal(colName));
                                }
                                catch
                                { }

                                grid.AddCol(colName, colValue.TrimEnd(), order);
                                order++;
                            }
                        }
                        else
                        {
                            foreach (KeyValuePair<string, int> colNameOrder in ColumnsWithOrder)
                            {
                                string colValue = string.Empty;
                                try
                                {
                                    colValue = reader.GetString(reader.GetOrdinal(colNameOrder.Key));
                                }
                                catch
                                { }

                                // In map mode each cell takes its order from the map value instead
                                // of a running counter.
                                grid.AddCol(colNameOrder.Key, colValue.TrimEnd(), colNameOrder.Value);
                            }
                        }
                    }
                    Grids.Add(GridName, grid);
                }
            }
        }

        // Դաշտերի բերումը կարգի
        private void SortByOrder()
        {
            // OrderBy is stable, so fields with equal Order keep their load order; the sorted
            // pairs are copied into a new Dictionary, which then enumerates in that sorted order
            // because nothing is ever removed from it.
            Fields = Fields.OrderBy(x => x.Value.FieldDef.Order).ToDictionary(x => x.Key, x => x.Value);
        }

        // Փաստաթղթի տվյալների դաշտերի արժեքների վերագրումը` ըստ դաշտերի տեսակների
        private void ConverFieldsToType()
        {
            // Lookups must run while values are still raw codes; ChangeTypesAndStringEncodings
            // then converts the names they put in place, along with all other values.
            UpdateTreesAndFolders();

            ChangeTypesAndStringEncodings();
        }

        private void UpdateTreesAndFolders()
        {
            // Each result row gives the grid name ("Rekv" for header fields), the field name, the
            // raw code and the display name. The matching field keeps the code in code and shows
            // the name in value. A code with no tree or folder entry returns no row, so its field
            // keeps the raw value and no code.
            var sql = GenerateSQLCommand();
            if (string.IsNullOrWhiteSpace(sql))
                return;
            var cmd = dbService.Connection.CreateCommand();
            cmd.CommandText = sql;
            foreach (var parameter in lookupParameters)
            {
                // Fresh SqlParameter copies are added, since one SqlParameter can belong to only
                // one parameter collection at a time.
                cmd.Parameters.Add(new SqlParameter(parameter.ParameterName, parameter.SqlDbType) { Value = parameter.Value });
            }

            using (var reader = cmd.ExecuteReader())
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        var grdName = reader.GetString(reader.GetOrdinal("GrdName"));
                        var rekvName = reader.GetString(reader.GetOrdinal("RekvName"));
                        var value = reader.GetString(reader.GetOrdinal("Value"));
                        var name = reader.GetString(reader.GetOrdinal("Name"));

                        if (grdName == "Rekv")
                        {
                            // The field is looked up by the upper-cased name, so header keys must
                            // already be stored in upper case to be found.
                            Fields[rekvName.ToUpper()].code = (string)Fields[rekvName.ToUpper()].value;
                            Fields[rekvName.ToUpper()].value = name;

                            if (string.IsNullOrEmpty(Fields[rekvName.ToUpper()].code))
                            {
                                Fields[rekvName.ToUpper()].code = "";
                            }
                        }
                        else
                        {
                            // Every grid row whose cell holds this code is updated. Example: two
                            // rows with code "01" produce two query rows; the first pass changes
                            // both cells to the name, so the second query row no longer matches
                            // either cell, unless the name equals the code.
                            foreach (var gridRow in Grids[grdName.ToUpper()].Rows)
                            {
                                if ((string)gridRow[rekvName.ToUpper()].value == value)
                                {
                                    gridRow[rekvName.ToUpper()].code = (string)gridRow[rekvName.ToUpper()].value;
                                    gridRow[rekvName.ToUpper()].value = name;

                                    if (string.IsNullOrEmpty(gridRow[rekvName.ToUpper()].code))
                                    {
                                        gridRow[rekvName.ToUpper()].code = "";
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks are tried in order, and the first substring that matches wins: any type
        /// containing "Date", such as "DateLong" or "SystemDate", takes the date branch, and
        /// "SummaP" is caught by "Summa". Only Field objects are changed, not the dictionary, which
        /// is why assigning while enumerating is allowed.
        /// </summary>
        private void ChangeTypesAndStringEncodings()
        {
            foreach (var field in Fields)
            {
                string type = field.Value.FieldDef.Type;

                if (type.Contains("Tree(", StringComparison.InvariantCultureIgnoreCase) ||
                    type.Contains("Folder(", StringComparison.InvariantCultureIgnoreCase))
                {
                    // In approval mode lookup names stay in stored encoding; otherwise they are
                    // converted to Unicode as Armenian for an Armenian request and as Russian for
                    // any other language.
                    field.Value.value = _forApproval ? (string)field.Value.value :
                          dbService.RequestCulture() == Entities.Enums.Language.Armenian ? ((string)field.Value.value).ToArmenianUnicode() : ((string)field.Value.value).ToRussianUnicode();
                }
                else if (type.Contains("C(", StringComparison.InvariantCultureIgnoreCase) ||
                         type.Contains("CH(", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Plain text converts as Armenian whatever the request language is, and is
                    // left unconverted in approval mode.
                    field.Value.value = _forApproval ? (string)field.Value.value : ((string)field.Value.value).ToArmenianUnicode();
                }
                else if (type.Contains("Boolean", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Only the string "1" becomes true; any other value, including empty, becomes
                    // false.
                    field.Value.value = (string)field.Value.value == "1" ? true : false;
                }
                else if (type.Contains("Date", StringComparison.InvariantCultureIgnoreCase)
                    || type.Contains("DateLong", StringComparison.InvariantCultureIgnoreCase)
                    || type.Contains("DateRep", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (field.Value.value.GetType() != typeof(DateTime))
                    {
                        if (!string.IsNullOrWhiteSpace((string)field.Value.value))
                        {
                            // Stored dates are eight digits, year then month then day, parsed
                            // exactly with the current culture's calendar; blank becomes
                            // DateTime.MinValue.
                            field.Value.value = DateTime.ParseExact((string)field.Value.value, "yyyyMMdd", null);
                        }
                        else
                        {
                            field.Value.value = DateTime.MinValue;
                        }
                    }
                }
                else if (type.Contains("N(", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Reads the digit after the comma in the type. For "N(10,2)" the steps give
                    // "10,2)", then "10,2", then "2", so the value becomes a decimal, while
                    // "N(5,0)" gives 0 and an int. A type without a comma throws.
                    int mask = int.Parse(type.Split("N(")[1].Split(")")[0].Split(",")[1]);
                    if (mask == 0)
                    {
                        if (field.Value.value.GetType() != typeof(int))
                        {
                            if (!string.IsNullOrWhiteSpace((string)field.Value.value))
                            {
                                field.Value.value = int.Parse((string)field.Value.value);
                            }
                            else
                            {
                                field.Value.value = default(int);
                            }
                        }
                    }
                    else
                    {
                        if (field.Value.value.GetType() != typeof(decimal))
                        {
                            if (!string.IsNullOrWhiteSpace((string)field.Value.value))
                            {
                                // decimal.Parse uses the current culture, so the stored decimal
                                // separator must match it; blank values become 0.
                                field.Value.value = decimal.Parse((string)field.Value.value);
                            }
                            else
                            {
                                field.Value.value = default(decimal);
                            }
                        }
                    }
                }
                else if (type.Contains("NP(", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Same parsing as the N( branch; "NP(" never matches "N(" because P sits
                    // between N and the parenthesis.
                    int mask = int.Parse(type.Split("NP(")[1].Split(")")[0].Split(",")[1]);
                    if (mask == 0)
                    {
                        if (field.Value.value.GetType() != typeof(int))
                        {
                            if (!string.IsNullOrWhiteSpace((string)field.Value.value))
                            {
                                field.Value.value = int.Parse((string)field.Value.value);
                            }
                            else
                            {
                                field.Value.value = default(int);
                            }
                        }
                    }
                    else
                    {
                        if (field.Value.value.GetType() != typeof(decimal))
                        {
                            if (!string.IsNullOrWhiteSpace((string)field.Value.value))
                            {
                                field.Value.value = decimal.Parse((string)field.Value.value);
                            }
                            else
                            {
                                field.Value.value = default(decimal);
                            }
                        }
                    }
                }
                else if (type.Contains("Summa", StringComparison.InvariantCultureIgnoreCase)
                    || type.Contains("SummaP", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Sums always become decimal, and the approval-info sum read as varchar is
                    // parsed here too.
                    if (field.Value.value.GetType() != typeof(decimal))
                    {
                        if (!string.IsNullOrWhiteSpace((string)field.Value.value))
                        {
                            field.Value.value = decimal.Parse((string)field.Value.value);
                        }
                        else
                        {
                            field.Value.value = default(decimal);
                        }
                    }
                }
            }

            // Grid cells go through the same conversions as header fields; here the Boolean branch
            // also skips cells that are already bool.
            foreach (var grid in Grids)
            {
                foreach (var gridRow in grid.Value.Rows)
                {
                    foreach (KeyValuePair<string, Field> gridCol in gridRow)
                    {
                        string type = gridCol.Value.FieldDef.Type;

                        if (type.Contains("Tree(", StringComparison.InvariantCultureIgnoreCase) ||
                            type.Contains("Folder(", StringComparison.InvariantCultureIgnoreCase))
                        {
                            gridCol.Value.value = _forApproval ? (string)gridCol.Value.value :
                                  dbService.RequestCulture() == Entities.Enums.Language.Armenian ?
                                  ((string)gridCol.Value.value).ToArmenianUnicode() : ((string)gridCol.Value.value).ToRussianUnicode();
                        }
                        else if (type.Contains("C(", StringComparison.InvariantCultureIgnoreCase) ||
                                 type.Contains("CH(", StringComparison.InvariantCultureIgnoreCase))
                        {
                            gridCol.Value.value = _forApproval ? (string)gridCol.Value.value : ((string)gridCol.Value.value).ToArmenianUnicode();
                        }
                        else if (type.Contains("Boolean", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (gridCol.Value.value.GetType() != typeof(Boolean))
                            {
                                gridCol.Value.value = (string)gridCol.Value.value == "1" ? true : false;
                            }
                        }
                        else if (type.Contains("Date", StringComparison.InvariantCultureIgnoreCase)
                            || type.Contains("DateLong", StringComparison.InvariantCultureIgnoreCase)
                            || type.Contains("DateRep", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (gridCol.Value.value.GetType() != typeof(DateTime))
                            {
                                if (!string.IsNullOrWhiteSpace((string)gridCol.Value.value))
                                {
                                    gridCol.Value.value = DateTime.ParseExact((string)gridCol.Value.value, "yyyyMMdd", null);
                                }
                                else
                                {
                                    gridCol.Value.value = DateTime.MinValue;
                                }
                            }
                        }
                        else if (type.Contains("N(", StringComparison.InvariantCultureIgnoreCase))
                        {
                            int mask = int.Parse(type.Split("N(")[1].Split(")")[0].Split(",")[1]);
                            if (mask == 0)
                            {
                                if (gridCol.Value.value.GetType() != typeof(int))
                                {
                                    if (!string.IsNullOrWhiteSpace((string)gridCol.Value.value))
                                    {
                                        gridCol.Value.value = int.Parse((string)gridCol.Value.value);
                                    }
                                    else
                                    {
                                        gridCol.Value.value = default(int);
                                    }
                                }
                            }
                            else
                            {
                                if (gridCol.Value.value.GetType() != typeof(decimal))
                                {
                                    if (!string.IsNullOrWhiteSpace((string)gridCol.Value.value))
                                    {
                                        gridCol.Value.value = decimal.Parse((string)gridCol.Value.value);
                                    }
                                    else
                                    {
                                        gridCol.Value.value = default(decimal);
                                    }
                                }
                            }
                        }
                        else if (type.Contains("NP(", StringComparison.InvariantCultureIgnoreCase))
                        {
                            int mask = int.Parse(type.Split("NP(")[1].Split(")")[0].Split(",")[1]);
                            if (mask == 0)
                            {
                                if (gridCol.Value.value.GetType() != typeof(int))
                                {
                                    if (!string.IsNullOrWhiteSpace((string)gridCol.Value.value))
                                    {
                                        gridCol.Value.value = int.Parse((string)gridCol.Value.value);
                                    }
                                    else
                                    {
                                        gridCol.Value.value = default(int);
                                    }
                                }
                            }
                            else
                            {
                                if (gridCol.Value.value.GetType() != typeof(decimal))
                                {
                                    if (!string.IsNullOrWhiteSpace((string)gridCol.Value.value))
                                    {
                                        gridCol.Value.value = decimal.Parse((string)gridCol.Value.value);
                                    }
                                    else
                                    {
                                        gridCol.Value.value = default(decimal);
                                    }
                                }
                            }
                        }
                        else if (type.Contains("Summa", StringComparison.InvariantCultureIgnoreCase)
                            || type.Contains("SummaP", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (gridCol.Value.value.GetType() != typeof(decimal))
                            {
                                if (!string.IsNullOrWhiteSpace((string)gridCol.Value.value))
                                {
                                    gridCol.Value.value = decimal.Parse((string)gridCol.Value.value);
                                }
                                else
                                {
                                    gridCol.Value.value = default(decimal);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds one UNION ALL query with a part for every header field and grid cell whose type
        /// names a tree or folder. Placeholders are {0} grid name, {1} field name, {2} tree or
        /// folder id and {3} the value's parameter name. The request language picks fNAME or fENAME
        /// for trees and fCOM or fECOM for folders. It returns an empty string when there are no
        /// lookup fields, which makes UpdateTreesAndFolders skip the query.
        /// </summary>
        private string GenerateSQLCommand()
        {
            lookupParameters.Clear();

            string single_sql_type1 = @"
               select '{0}' as GrdName
                    , '{1}' as RekvName
                    , {3} as Value
                    , " + (dbService.RequestCulture() == Entities.Enums.Language.Armenian ? "fNAME" : "fENAME") + @" as [Name] 
               from TREES
               where fTREEID = '{2}'
                 and fCODE = {3}";

            string single_sql_type2 = @"
                select '{0}' as GrdName
                     , '{1}' as RekvName
                     , {3} as Value
                     , " + (dbService.RequestCulture() == Entities.Enums.Language.Armenian ? "fCOM" : "fECOM") + @" as [Name] 
                from FOLDERS
                where fFOLDERID = '{2}'
                and fKEY = {3}";

            string single_sql_sep = @"
 union all 
";

            string sql = string.Empty;

            foreach (var field in Fields)
            {
                string tmp;
                // A non-empty first item from GetBlock is taken as the tree id found between
                // "TREE(" and ")"; folder ids are taken between "FOLDER(" and the first comma.
                if ((tmp = DocDefinitionsCache.GetBlock(field.Value.FieldDef.Type, "TREE(", ")").Item1) != string.Empty)
                {
                    sql = $"{sql}" +
                        $"{FormatLookupQuery(single_sql_type1, "Rekv", field.Key, tmp, field.Value.value.ToString())}{single_sql_sep}";
                }
                else if ((tmp = DocDefinitionsCache.GetBlock(field.Value.FieldDef.Type, "FOLDER(", ",").Item1) != string.Empty)
                {
                    sql = $"{sql}" +
                        $"{FormatLookupQuery(single_sql_type2, "Rekv", field.Key, tmp, field.Value.value.ToString())}{single_sql_sep}";
                }
            }

            foreach (var grid in Grids)
            {
                foreach (var gridRow in grid.Value.Rows)
                {
                    foreach (KeyValuePair<string, Field> gridCol in gridRow)
                    {
                        string tmp;
                        if ((tmp = DocDefinitionsCache.GetBlock(gridCol.Value.FieldDef.Type, "TREE(", ")").Item1) != string.Empty)
                        {
                            sql = $"{sql}" +
                                $"{FormatLookupQuery(single_sql_type1, grid.Key, gridCol.Key, tmp, gridCol.Value.value.ToString())}{single_sql_sep}";
                        }
                        else if ((tmp = DocDefinitionsCache.GetBlock(gridCol.Value.FieldDef.Type, "FOLDER(", ",").Item1) != string.Empty)
                        {
                            sql = $"{sql}" +
                                $"{FormatLookupQuery(single_sql_type2, grid.Key, gridCol.Key, tmp, gridCol.Value.value.ToString())}{single_sql_sep}";
                        }
                    }
                }
            }

            // Every part was appended with the separator, so the final trailing separator is cut
            // off by its exact length.
            if (!string.IsNullOrWhiteSpace(sql))
                sql = sql.Substring(0, sql.Length - single_sql_sep.Length);

            return sql;
        }

        private string FormatLookupQuery(string template, string grdName, string rekvName, string id, string value)
        {
            // Equal code values share one parameter; for example, two fields holding "01" both use
            // @LookupValue0, and the next distinct value gets @LookupValue1 from the current
            // count.
            var parameter = lookupParameters.FirstOrDefault(p => (string)p.Value == value);
            if (parameter == null)
            {
                parameter = new SqlParameter($"@LookupValue{lookupParameters.Count}", SqlDbType.VarChar) { Value = value };
                lookupParameters.Add(parameter);
            }

            // Quotes are doubled in the grid name, field name and id because they sit inside SQL
            // string literals; the code value is only referenced by parameter name.
            return string.Format(template, grdName.Replace("'", "''"), rekvName.Replace("'", "''"), id.Replace("'", "''"), parameter.ParameterName);
        }
    }
}
