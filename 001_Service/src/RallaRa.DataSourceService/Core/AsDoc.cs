/*
 * Persists a document and its approval workflow through the SQL Server connection held by
 * SQLServerDBService. Store opens a transaction and assigns an ISN to new documents. It then lets
 * ApprovingFunctionalityAction turn flag keys in Properties into new CheckedStatus and ApprStatus
 * values, aligns State with the resulting approval state, and either inserts FOLDERS, DOCS and
 * DOCLOG rows or calls the update hooks. Subclasses supply the body, folder spec, loading and
 * per-action hooks through virtual members whose base versions throw. FinalizeStore must follow a
 * successful Store: it clears IsNew, may run a second Store for an automatic send to approval, and
 * empties Properties.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading.Tasks;

using QuataVik.Enterpise.Service.DAL;
using QuataVik.Enterpise.Service.Managers;
using QuataVik.Enterpise.Service.Utils;

namespace QuataVik.Enterpise.Service.Core
{
    public class AsDoc
    {
        protected readonly SQLServerDBService dbService;
        protected readonly ApprovalService approvalService;
        protected readonly ApprovalManager ApprovalManager;

        public int Isn { get; set; }
        public string DocType { get; set; }
        public string FolderId { get; set; }
        /// <summary>
        /// Document state written to DOCS and DOCLOG; Store moves it between 1 and 2 to follow
        /// approval, and Delete sets it to 999.
        /// </summary>
        public int State { get; set; }
        public string Comment { get; set; }
        public DateTime CreationDate { get; set; }
        public short UserId { get; private set; }
        public string UserName { get; private set; }
        /// <summary>
        /// Per-operation flags and values keyed by name (ConsiderChecked, SendToApproval, Approved,
        /// Date, DocNum, Sum and others); for flags only the presence of the key matters, and
        /// FinalizeStore clears the whole dictionary.
        /// </summary>
        public Dictionary<string, object> Properties { get; set; }

        /// <summary>
        /// Holds an ApprovingFlags member as the text of its integer value, so comparisons here are
        /// string comparisons against ((int)flag).ToString().
        /// </summary>
        public string ApprStatus { get; set; }
        /// <summary>
        /// Set to "1" for checked and "0" for unchecked by InitializeApprFields and
        /// ApprovingFunctionalityAction.
        /// </summary>
        public string CheckedStatus { get; set; }

        public DateTime? Date { get; set; }
        public string DocNum { get; set; }
        public double Sum { get; set; }

        /// <summary>
        /// Chooses between the insert path and the update path in Store; within this class only
        /// FinalizeStore changes it, setting it to false.
        /// </summary>
        public bool IsNew { get; protected set; }

        /// <summary>
        /// Leaves dbService and both approval services null, so an instance built this way cannot
        /// run any of the database or approval methods.
        /// </summary>
        public AsDoc()
        {
        }

        /// <summary>
        /// userInfo carries the user id in Item1 and the user name in Item2; the name is later
        /// written into the spec of the folder entry that DeleteFolder creates.
        /// </summary>
        public AsDoc(SQLServerDBService dbService, Tuple<short, string> userInfo, string docType, string folderId)
        {
            this.UserId = userInfo.Item1;
            this.UserName = userInfo.Item2;
            this.DocType = docType;
            this.FolderId = folderId;

            // Every command below runs on dbService.Connection, and the approval settings and
            // manager are taken from the same service instance.
            this.dbService = dbService;
            this.approvalService = dbService.ApprovalService;
            this.ApprovalManager = dbService.ApprovalManager;

            this.Properties = new Dictionary<string, object>();
        }

        /// <summary>
        /// Base version always throws; document types that support loading must override it.
        /// </summary>
        public virtual Task LoadDoc(int isn)
        {
            throw new Exception("LoadDoc function is Not implemented");
        }

        #region DOCLOG

        /// <summary>
        /// Appends one DOCLOG row for the current Isn, user and State; op is a one-letter code,
        /// with "N" used on insert, "E" on update, "D" on delete and "M" for approval messages and
        /// as the WriteLog default.
        /// </summary>
        async Task StoreDocLog(string op, string comment = "")
        {
            using SqlCommand cmd = new SqlCommand();

            cmd.Connection = dbService.Connection;

            cmd.CommandText = @"
                                        insert into DOCLOG (fISN, fSUID, fDATE, fOP, fSTATE, fSUIDCOR, fCOM, fCOMPNAME)
                                        values (@Isn, @UserId, @Date, @Op, @State, @UserIdCor, @Com, @CompName)";

            cmd.Parameters.AddWithValue("@Isn", Isn);
            cmd.Parameters.AddWithValue("@UserId", UserId);
            cmd.Parameters.AddWithValue("@Date", DateTime.Now);
            cmd.Parameters.AddWithValue("@Op", op);
            cmd.Parameters.AddWithValue("@State", State);
            // fSUIDCOR is always -1 and fCOMPNAME always "MOBILE" for rows written here.
            cmd.Parameters.AddWithValue("@UserIdCor", -1);
            cmd.Parameters.AddWithValue("@Com", comment.ToArmenianANSI());
            cmd.Parameters.AddWithValue("@CompName", "MOBILE");

            await cmd.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Removes every DOCLOG row for the current Isn; unlike the other database methods it runs
        /// synchronously.
        /// </summary>
        public void DeleteDocLog()
        {
            using SqlCommand c = new SqlCommand();
            c.Connection = dbService.Connection;

            c.CommandText = @"delete
                                         from DOCLOG
                                         where fISN = @Isn";

            c.Parameters.AddWithValue("@Isn", Isn);

            c.ExecuteNonQuery();
        }

        #endregion

        #region DOCS

        /// <summary>
        /// Inserts the DOCS row; the body comes from the subclass's ConstructDocBody, so a subclass
        /// without that override makes this throw and reaches Store's rollback.
        /// </summary>
        async Task StoreDoc()
        {
            using SqlCommand cmd = new SqlCommand();

            cmd.Connection = dbService.Connection;

            cmd.CommandText = @"insert into DOCS (fISN, fNAME, fSTATE, fNEXTTRANS, fBODY, fCREATIONDATE, fCREATORSUID)
                                            values (@Isn, @Name, @State, @NextTrans, @Body, @CreationDate, @CreatorSUID)";

            cmd.Parameters.AddWithValue("@Isn", Isn);
            cmd.Parameters.AddWithValue("@Name", DocType);
            cmd.Parameters.AddWithValue("@State", State);
            // fNEXTTRANS starts at 1 for every new document.
            cmd.Parameters.AddWithValue("@NextTrans", 1);
            cmd.Parameters.AddWithValue("@Body", ConstructDocBody());
            cmd.Parameters.AddWithValue("@CreationDate", CreationDate);
            cmd.Parameters.AddWithValue("@CreatorSUID", UserId);

            await cmd.ExecuteNonQueryAsync();
        }

        public virtual string ConstructDocBody()
        {
            throw new Exception("ConstructDocBody function is Not implemented");
        }

        public virtual void UpdateDocBody()
        {
            throw new Exception("UpdateDocBody function is Not implemented");
        }

        /// <summary>
        /// Called by Store on the update path after State has been aligned with the approval state.
        /// </summary>
        public async Task UpdateDocState()
        {
            using SqlCommand cmd = new SqlCommand();

            cmd.Connection = dbService.Connection;

            cmd.CommandText = @"
                                   update DOCS
                                   set fSTATE = @State
                                   where fNAME = 'VacAppl' and fISN = @Isn";

            cmd.Parameters.AddWithValue("@Isn", Isn);
            cmd.Parameters.AddWithValue("@State", State);

            await cmd.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Does not remove the DOCS row; it stores the current State, which Delete has set to 999
        /// beforehand.
        /// </summary>
        public async Task DeleteDoc()
        {
            using SqlCommand cmd = new SqlCommand();

            cmd.Connection = dbService.Connection;

            cmd.CommandText = @"update DOCS
                                         set fSTATE = @State
                                         from DOCS
                                         where fISN = @Isn";

            cmd.Parameters.AddWithValue("@Isn", Isn);
            cmd.Parameters.AddWithValue("@State", State);

            await cmd.ExecuteNonQueryAsync();
        }

        #endregion

        #region FOLDERS

        /// <summary>
        /// Inserts the FOLDERS entry for a new document; fKEY and fISN both hold Isn, and fSPEC
        /// comes from ConstructFolderSpec, whose base version throws.
        /// </summary>
        async Task StoreFolder(string folderId)
        {
            using SqlCommand cmd = new SqlCommand();

            cmd.Connection = dbService.Connection;

            cmd.CommandText = @"
                                    insert into FOLDERS (fFOLDERID, fNAME, fKEY, fISN, fSTATUS, fCOM, fSPEC, fECOM, fDCDATE, fDCBRANCH, fDCDEPART)
                                    values (@FolderId, @Name, @Key, @Isn, @Status, @Com, @Spec, @ECom, @DCDate, @Branch, @Depart)";

            cmd.Parameters.AddWithValue("@FolderId", folderId);
            cmd.Parameters.AddWithValue("@Name", DocType);
            cmd.Parameters.AddWithValue("@Key", Isn);
            cmd.Parameters.AddWithValue("@Isn", Isn);
            cmd.Parameters.AddWithValue("@Status", 0);
            cmd.Parameters.AddWithValue("@Com", this.Comment.ToArmenianANSI());
            cmd.Parameters.AddWithValue("@Spec", ConstructFolderSpec());
            cmd.Parameters.AddWithValue("@ECom", "");
            cmd.Parameters.AddWithValue("@DCDate", CreationDate);
            cmd.Parameters.AddWithValue("@Branch", "000");
            cmd.Parameters.AddWithValue("@Depart", "000");

            await cmd.ExecuteNonQueryAsync();
        }

        public virtual string ConstructFolderSpec()
        {
            throw new Exception("Not implemented");
        }

        public virtual void UpdateFolder() { throw new Exception("Not implemented"); }

        /// <summary>
        /// Replaces the document's folder entries with one entry in a folder named ".R." plus
        /// today's date as formatted by FormatYYYYMMDD.
        /// </summary>
        public async Task DeleteFolder()
        {
            using SqlCommand cmd = new SqlCommand();

            cmd.Connection = dbService.Connection;

            cmd.CommandText = @"delete
                                         from FOLDERS
                                         where fISN = @Isn";

            cmd.Parameters.AddWithValue("@Isn", Isn);

            await cmd.ExecuteNonQueryAsync();

            // The same command is reused, so the @Isn parameter added for the delete stays in its
            // parameter list and supplies the insert's @Isn value.
            cmd.CommandText = @"
                    insert into FOLDERS (fFOLDERID, fNAME, fKEY, fISN, fSTATUS, fCOM, fSPEC, fECOM, fDCDATE, fDCBRANCH, fDCDEPART)
                    values (@FolderId, @Name, @Key, @Isn, @Status, @Com, @Spec, @ECom, @DCDate, @Branch, @Depart)";

            cmd.Parameters.AddWithValue("@FolderId", ".R." + (DateTime.Now.Date.FormatYYYYMMDD()));
            cmd.Parameters.AddWithValue("@Name", DocType);
            cmd.Parameters.AddWithValue("@Key", Isn);
            cmd.Parameters.AddWithValue("@Status", 0);
            cmd.Parameters.AddWithValue("@Com", "");
            // Spec is "MOBILE" left-aligned to 16 characters, then "MOBILE" left-aligned to 8,
            // then the user name; for user "ops" it is "MOBILE          MOBILE  ops".
            cmd.Parameters.AddWithValue("@Spec", String.Format("{0,-16}", "MOBILE") + String.Format("{0,-8}", "MOBILE") + UserName);
            cmd.Parameters.AddWithValue("@ECom", "");
            cmd.Parameters.AddWithValue("@DCDate", CreationDate);
            cmd.Parameters.AddWithValue("@Branch", "");
            cmd.Parameters.AddWithValue("@Depart", "");

            await cmd.ExecuteNonQueryAsync();
        }

        #endregion

        #region Approval

        /// <summary>
        /// Sets the starting statuses from the approval mode: NeitherApproveNorCheck gives "1" and
        /// Approved, OnlyApprove gives "1" and ReadyForApproving, OnlyCheck gives "0" and Approved,
        /// and BothApproveAndCheck gives "0" and ReadyForApproving.
        /// </summary>
        public void InitializeApprFields()
        {
            // The permission check either throws or returns true, so the body runs whenever no
            // exception is raised.
            if (CheckChkdApprDocEditPermission())
            {
                if (DocApprovingMode() == Shared.ApprovingMode.NeitherApproveNorCheck || DocApprovingMode() == Shared.ApprovingMode.OnlyApprove)
                {
                    this.CheckedStatus = "1";
                }
                else
                    this.CheckedStatus = "0";

                if (DocApprovingMode() == Shared.ApprovingMode.NeitherApproveNorCheck || DocApprovingMode() == Shared.ApprovingMode.OnlyCheck)
                    this.ApprStatus = ((int)Shared.ApprovingFlags.Approved).ToString();
                else
                    this.ApprStatus = ((int)Shared.ApprovingFlags.ReadyForApproving).ToString();
            }
        }

        bool CheckChkdApprDocDeletePermission()
        {
            throw new Exception("CheckChkdApprDocDeletePermission function is Not implemented");
        }

        /// <summary>
        /// Throws ChkdOrApprdDocEditForbidden when CanEditCheckAppr is off and the document is
        /// already checked in a mode with a check phase, or already approved in a mode with an
        /// approval phase; otherwise returns true.
        /// </summary>
        bool CheckChkdApprDocEditPermission()
        {
            var approvingMode = DocApprovingMode();

            if (!approvalService.CanEditCheckAppr)
                if (((approvingMode == Shared.ApprovingMode.OnlyCheck || approvingMode == Shared.ApprovingMode.BothApproveAndCheck) && CheckedStatus == "1")
                    ||
                    ((approvingMode == Shared.ApprovingMode.OnlyApprove || approvingMode == Shared.ApprovingMode.BothApproveAndCheck) && ApprStatus == ((int)Shared.ApprovingFlags.Approved).ToString()))
                    throw new RESTException("", Convert.ToString(Shared.ErrorCodes.ChkdOrApprdDocEditForbidden));

            return true;
        }

        /// <summary>
        /// Combines CheckedStatus and ApprStatus into one state, and any CheckedStatus other than
        /// "0", null included, counts as checked. A pair not listed raises
        /// IncorrectApprovalRekvizitValues, for example "0" with Approving. Example: CheckedStatus
        /// "1" with Rejected gives ReadyForApproving.
        /// </summary>
        public Shared.ApprovingState DocApprovingState()
        {
            if (CheckedStatus == "0")
            {
                if (ApprStatus == ((int)Shared.ApprovingFlags.ReadyForApproving).ToString() || ApprStatus == ((int)Shared.ApprovingFlags.Approved).ToString())
                    return Shared.ApprovingState.Initial;
            }
            else
            {
                if (ApprStatus == ((int)Shared.ApprovingFlags.ReadyForApproving).ToString() || ApprStatus == ((int)Shared.ApprovingFlags.Rejected).ToString())
                    return Shared.ApprovingState.ReadyForApproving;
                else if (ApprStatus == ((int)Shared.ApprovingFlags.Approving).ToString())
                    return Shared.ApprovingState.Approving;
                else if (ApprStatus == ((int)Shared.ApprovingFlags.Approved).ToString())
                    return Shared.ApprovingState.Approved;
            }

            throw new RESTException(EnterpiseResources.IncorrectApprovalRekvizitValues(dbService.Resources, this.Isn));
        }

        /// <summary>
        /// Applies at most one action chosen from the flag keys in Properties. In modes with an
        /// approval phase the keys are tried in the order below and the first match returns, so
        /// ConsiderChecked outranks SendToApproval, which outranks Approved.
        /// </summary>
        async Task ApprovingFunctionalityAction()
        {
            if (DocApprovingMode() == Shared.ApprovingMode.OnlyApprove || DocApprovingMode() == Shared.ApprovingMode.BothApproveAndCheck)
            {
                // A new document in OnlyApprove mode counts as checked even without the
                // ConsiderChecked flag, but only the explicit flag writes a log entry.
                if (Properties.ContainsKey("ConsiderChecked") || (this.IsNew && DocApprovingMode() == Shared.ApprovingMode.OnlyApprove))
                {
                    if (Properties.ContainsKey("ConsiderChecked"))
                        await StoreDocLog("M", EnterpiseResources.Checked(dbService.Resources));

                    CheckedStatus = "1";

                    // This only schedules the send: FinalizeStore sees the added key and calls
                    // AutoSendToApproval after this Store.
                    if (approvalService.AutoSendToAppr && !Properties.ContainsKey("AutoSendToApproval"))
                        Properties.Add("AutoSendToApproval", "");

                    return;
                }
                else if (Properties.ContainsKey("ConsiderNotApproved"))
                {
                    string notApprComment = "";

                    object comment;
                    if (Properties.TryGetValue("ConsNotApprovedComment", out comment))
                        notApprComment = comment.ToString();

                    await ApprovalManager.Approval.WriteLog(this.Isn, ApprovalRepository.ApprovalAction.NotApproved, this.UserId, notApprComment);

                    await StoreDocLog("M", EnterpiseResources.ConsideredNotApproved(dbService.Resources));

                    ApprStatus = ((int)Shared.ApprovingFlags.ReadyForApproving).ToString();

                    // The base hook throws; the empty catch keeps a subclass without an override
                    // from aborting Store, and it also hides any error raised by an override.
                    try { await DocConsiderNotApproved(); } catch { }

                    return;
                }
                else if (Properties.ContainsKey("ConsiderUnChecked"))
                {
                    await StoreDocLog("M", EnterpiseResources.ConsideredUnChecked(dbService.Resources));

                    CheckedStatus = "0";
                    return;
                }
                else if (Properties.ContainsKey("SendToApproval") || Properties.ContainsKey("AutoSendToApproval"))
                {
                    DateTime? date0 = null;
                    string docNum0 = "";
                    double sum0 = 0;

                    // From here this fails with ApprovalPropertyNotSet unless Date, DocNum and Sum
                    // are all in Properties, because the arguments start as null, "" and 0.
                    this.GetApprovalProperties(ref date0, ref docNum0, ref sum0);

                    string comment = "";
                    object comment1;
                    if (Properties.TryGetValue("SendToApprovalComment", out comment1))
                        comment = comment1.ToString();

                    await this.ApprovalManager.SendToApproval(this, docNum0, date0, sum0, comment, approvalService.AppSchemeReq);

                    // An Approved flag present together with the send marks the document approved
                    // at once; otherwise it is left in Approving.
                    if (Properties.ContainsKey("Approved"))
                        this.ApprStatus = ((int)Shared.ApprovingFlags.Approved).ToString();
                    else
                        this.ApprStatus = ((int)Shared.ApprovingFlags.Approving).ToString();

                    try { await DocSendToApproval(); } catch { }

                    return;
                }
                else if (Properties.ContainsKey("CancelApproval"))
                {
                    ApprStatus = ((int)Shared.ApprovingFlags.ReadyForApproving).ToString();
                    return;
                }
                else if (Properties.ContainsKey("Approved"))
                {
                    ApprStatus = ((int)Shared.ApprovingFlags.Approved).ToString();
                    return;
                }
                else if (Properties.ContainsKey("Rejected"))
                {
                    ApprStatus = ((int)Shared.ApprovingFlags.Rejected).ToString();
                    return;
                }
            }
            else if (DocApprovingMode() == Shared.ApprovingMode.OnlyCheck)
            {
                // In OnlyCheck mode only the two check flags are handled, and with neither phase
                // no flag changes any status.
                if (Properties.ContainsKey("ConsiderChecked"))
                {
                    await StoreDocLog("M", EnterpiseResources.Checked(dbService.Resources));

                    CheckedStatus = "1";

                    try { await DocConsiderChecked(); } catch { }

                    return;
                }
                else if (Properties.ContainsKey("ConsiderUnChecked"))
                {
                    await StoreDocLog("M", EnterpiseResources.ConsideredUnChecked(dbService.Resources));

                    CheckedStatus = "0";

                    try { await DocConsiderUnChecked(); } catch { }
                }
            }
        }

        /// <summary>
        /// Fills the three ref values from the Date, DocNum and Sum entries of Properties,
        /// converting each with Convert. A missing key falls back to the document's own property
        /// only when the incoming ref value is already non-empty; otherwise it throws
        /// ApprovalPropertyNotSet naming the key.
        /// </summary>
        void GetApprovalProperties(ref DateTime? date, ref string docNum, ref double sum)
        {
            if (Properties.ContainsKey("Date"))
            {
                object opd;
                if (Properties.TryGetValue("Date", out opd))
                    date = Convert.ToDateTime(opd);
            }
            else
            {
                if (date != null)
                    date = this.Date;
                else
                    throw new RESTException(EnterpiseResources.ApprovalPropertyNotSet(dbService.Resources, "Date"));
            }

            if (Properties.ContainsKey("DocNum"))
            {
                object opd;
                if (Properties.TryGetValue("DocNum", out opd))
                    docNum = Convert.ToString(opd);
            }
            else if (docNum != "")
                docNum = this.DocNum;
            else
                throw new RESTException(EnterpiseResources.ApprovalPropertyNotSet(dbService.Resources, "DocNum"));


            if (Properties.ContainsKey("Sum"))
            {
                object opd;
                if (Properties.TryGetValue("Sum", out opd))
                    sum = Convert.ToDouble(opd);
            }
            else
            {
                if (sum != 0)
                    sum = this.Sum;
                else
                    throw new RESTException(EnterpiseResources.ApprovalPropertyNotSet(dbService.Resources, "Sum"));
            }
        }

        /// <summary>
        /// Adds the Approved flag and stores; Dictionary.Add throws ArgumentException on a
        /// duplicate key, so calling this twice before FinalizeStore clears Properties fails.
        /// </summary>
        public async Task ApprovingFunctionalityApproved()
        {
            this.Properties.Add("Approved", "");
            await this.Store();
        }

        public async Task ApprovingFunctionalityRejected()
        {
            this.Properties.Add("Rejected", "");
            await this.Store();
        }

        /// <summary>
        /// Stores with CancelApproval, which in modes with an approval phase resets ApprStatus to
        /// ReadyForApproving unless a higher-priority flag is also present.
        /// </summary>
        public async Task DocCancelApproval()
        {
            Properties.Add("CancelApproval", "");
            await this.Store();
        }

        /// <summary>
        /// Adds an entry only for each non-null argument; Add throws if the key is already present,
        /// for example when Date was set earlier in the same operation.
        /// </summary>
        protected void SetApprovalPropertiesInner(object date = null, object docNum = null, object sum = null, object comment = null)
        {
            if (date != null)
                Properties.Add("Date", date);

            if (docNum != null)
                this.Properties.Add("DocNum", docNum);

            if (sum != null)
                this.Properties.Add("Sum", sum);

            if (comment != null)
                this.Properties.Add("Comment", comment);
        }

        /// <summary>
        /// Runs after the first Store through FinalizeStore. It sets ApprStatus to Approving, lets
        /// the subclass fill approval values, and stores again on the update path. The key is still
        /// in Properties during that Store, so the send-to-approval branch can run.
        /// </summary>
        public async Task AutoSendToApproval()
        {
            if (Properties.ContainsKey("AutoSendToApproval"))
            {
                this.Properties["AutoSendToApproval"] = "";

                ApprStatus = ((int)Shared.ApprovingFlags.Approving).ToString();

                // Errors from SetApprovalProperties are ignored, so missing values can surface
                // later as ApprovalPropertyNotSet inside Store.
                try { await SetApprovalProperties(); } catch { }

                await Store();
            }
        }

        protected virtual Task DocConsiderNotApproved()
        {
            throw new Exception("ConsiderNotApproved function is Not implemented");
        }

        protected virtual Task DocSendToApproval()
        {
            throw new Exception("SendToApproval function is Not implemented");
        }

        protected virtual Task DocConsiderChecked()
        {
            throw new Exception("ConsiderChecked function is Not implemented");
        }

        protected virtual Task DocConsiderUnChecked()
        {
            throw new Exception("ConsiderUnChecked function is Not implemented");
        }

        /// <summary>
        /// Base version adds nothing; subclasses override it to put Date, DocNum, Sum or Comment
        /// into Properties before an automatic send.
        /// </summary>
        public virtual Task SetApprovalProperties()
        {
            this.SetApprovalPropertiesInner(null, null, null, null);

            return Task.CompletedTask;
        }

        #endregion

        public virtual Task InitializeDoc() { throw new Exception("InitializeDoc function is Not implemented"); }

        /// <summary>
        /// Writes the document inside one transaction opened on dbService; an exception in the body
        /// triggers the rollback call and is rethrown.
        /// </summary>
        public async Task Store()
        {
            await dbService.BeginTransAsync();

            try
            {
                // Isn == 0 also gets a fresh ISN, so an object whose Isn was never set is numbered
                // even though it still follows the update path.
                if (IsNew || Isn == 0)
                    Isn = await SettingsHelper.GenerateISN(dbService.Connection);

                // Must run before the state alignment below, since it can change the CheckedStatus
                // and ApprStatus that DocApprovingState reads.
                await ApprovingFunctionalityAction();

                int docApprState = (int)DocApprovingState();

                // State follows approval: 1 becomes 2 once approved, and 2 drops back to 1 when
                // the approval state is Initial or ReadyForApproving; other values such as 999 are
                // left alone. Example: State 1 with CheckedStatus "1" and ApprStatus Approved
                // becomes 2.
                if (State == 1 && docApprState == (int)Shared.ApprovingState.Approved)
                    State = 2;
                else if (State == 2 && (docApprState == (int)Shared.ApprovingState.Initial || docApprState == (int)Shared.ApprovingState.ReadyForApproving))
                    State = 1;

                if (IsNew)
                {
                    // Folder first, then DOCS, then the "N" log; each insert reads the Isn and
                    // State settled above.
                    await StoreFolder(this.FolderId);
                    await StoreDoc();
                    await StoreDocLog("N", "");
                }
                else
                {
                    // UpdateFolder and UpdateDocBody are synchronous virtuals whose base versions
                    // throw, so a subclass that uses the update path must override both.
                    UpdateFolder();
                    UpdateDocBody();
                    await UpdateDocState();
                    await StoreDocLog("E", "");
                }
            }
            catch (Exception e)
            {
                await dbService.RollBackTransAsync();
                throw e;
            }
            finally
            {
                await dbService.CommitTransAsync();
            }
        }

        /// <summary>
        /// Call after Store succeeds; IsNew is cleared first so the Store run by the automatic send
        /// updates the rows just inserted instead of inserting them again.
        /// </summary>
        public async Task FinalizeStore()
        {
            this.IsNew = false;

            await AutoSendToApproval();

            // Clearing here keeps the flags of this operation from carrying into the next Store on
            // the same object.
            this.Properties.Clear();
        }

        /// <summary>
        /// Rejects deletion when the approval manager has approval info for the Isn, or when
        /// deleting checked or approved documents is disallowed and the document has that status;
        /// otherwise it logs "D", moves the folder entry and marks the DOCS row.
        /// </summary>
        public async Task Delete()
        {
            await dbService.BeginTransAsync();

            try
            {
                var ai = await ApprovalManager.Approval.GetApprovalInfoAsync(Isn);
                if (ai != null)
                    throw new RESTException(EnterpiseResources.CantDeleteDocInApprStage(dbService.Resources));

                if (!approvalService.CanDelCheckAppr)
                {
                    if ((approvalService.HasCheckPhase && CheckedStatus == "1") || (approvalService.HasApprovalPhase && ApprStatus == ((int)Shared.ApprovingFlags.Approved).ToString()))
                        throw new RESTException(EnterpiseResources.CantDeleteChkdApprSpecDocs(dbService.Resources, this.DocType));
                }

                // Set before logging so both the DOCLOG row and DeleteDoc record state 999.
                State = 999;

                await StoreDocLog("D", "");

                await DeleteFolder();
                await DeleteDoc();
            }
            catch (Exception e)
            {
                await dbService.RollBackTransAsync();
                throw e;
            }
            finally
            {
                await dbService.CommitTransAsync();
            }
        }

        /// <summary>
        /// Public entry to DOCLOG; its parameters come in the order comment then op, the reverse of
        /// StoreDocLog.
        /// </summary>
        public async Task WriteLog(string comment = "", string op = "M")
        {
            await StoreDocLog(op, comment);
        }

        /// <summary>
        /// Read afresh from the service's two phase flags on every call: neither flag gives
        /// NeitherApproveNorCheck, check only gives OnlyCheck, approval only gives OnlyApprove, and
        /// both give BothApproveAndCheck.
        /// </summary>
        Shared.ApprovingMode DocApprovingMode()
        {
            if (!approvalService.HasApprovalPhase && !approvalService.HasCheckPhase)
                return Shared.ApprovingMode.NeitherApproveNorCheck;
            else if (!approvalService.HasApprovalPhase && approvalService.HasCheckPhase)
                return Shared.ApprovingMode.OnlyCheck;
            else if (approvalService.HasApprovalPhase && !approvalService.HasCheckPhase)
                return Shared.ApprovingMode.OnlyApprove;
            else
                return Shared.ApprovingMode.BothApproveAndCheck;
        }
    }
}
