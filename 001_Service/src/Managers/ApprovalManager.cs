/*
 * Drives documents through a staged approval workflow. Callers approve, reject or recall a
 * document identified by isn. The manager first checks that the document is in process and, except
 * for recall, that the user is on the approvers list. Each state-changing path runs inside one
 * transaction opened on the shared DBService, writes approval log entries through the
 * ApprovalRepository, and rolls back and rethrows on any failure. When a stage completes,
 * MoveToNextStage or MoveToNextStageNew either opens the next stage or, on the last stage,
 * finishes the document by updating its body, folder specs and stored state. Email notices go out
 * inside empty catch blocks, so a failed notification does not abort the workflow step.
 */
using System;
using System.Collections.Generic;
using QuataVik.Enterpise.Service.Core;
using QuataVik.Enterpise.Service.DAL;
using QuataVik.Enterpise.Service.Documents;
using QuataVik.Enterpise.Service.Entities;
using QuataVik.Enterpise.Service.Entities.Enums;
using QuataVik.Enterpise.Service.Utils;
using System.Linq;
using System.Threading.Tasks;

namespace QuataVik.Enterpise.Service.Managers
{
    /// <summary>
    /// Keeps no per-document state. Each public method takes the document isn and reads its
    /// approval state from the database on every call.
    /// </summary>
    public class ApprovalManager
    {
        /// <summary>
        /// Built in the constructor over the same DBService instance that this class uses to begin,
        /// commit and roll back its transactions.
        /// </summary>
        public ApprovalRepository Approval { get; }

        private readonly SQLServerDBService DBService;

        /// <summary>
        /// The given service is stored and handed to a new ApprovalRepository right away, so the
        /// Approval property is ready as soon as the constructor returns.
        /// </summary>
        public ApprovalManager(SQLServerDBService dBService)
        {
            DBService = dBService; 
            Approval = new ApprovalRepository(DBService);
        }

        /// <summary>
        /// Approval path for purchase requests, internal requests and contracts. ts is the caller's
        /// copy of the document timestamp and is passed on to the per-type handlers, which refuse
        /// to finish approval if the stored timestamp differs. Any other document type is refused
        /// before the approval state is read.
        /// </summary>
        public async Task UserApproved(int isn, int suid, string comment, byte[] ts)
        {
            StringEnumeration<DocType> docType = await DBService.DocRepository.GetDocType(isn);
            if (docType != DocType.PurchaseRequest && docType != DocType.InternalRequest && docType != DocType.Contract)
            {
                throw new RESTException(EnterpiseResources.UnableToApprOrRej(DBService.Resources));
            }

            // A null result means the document has no active approval record, and the call stops
            // with an error.
            ApprovalRepository.ApprovalInfo approvalInfo = await Approval.GetApprovalInfoAsync(isn); 
            if (approvalInfo == null)
            {
                throw new RESTException(EnterpiseResources.ApprMngDocNotInProcess(DBService.Resources, isn));
            }
            // Membership check against the approvers list. All three checks run before
            // BeginTransAsync, so a refused call leaves no open transaction to roll back.
            bool canApprove = await Approval.CheckUserApprovalAccess(isn, suid); 
            if (!canApprove)
            {
                throw new RESTException(EnterpiseResources.ApprMngUserNotInApproversList(DBService.Resources, suid, isn));
            }
            // Everything from here to the commit is one unit: the log entry, the stage move or
            // response change, and any document update either all persist or none do.
            await DBService.BeginTransAsync(); 
            try
            {
                // The user's approval is logged first in every case, before deciding whether it
                // closes the stage. The comment is converted with ToArmenianANSI before storage.
                await Approval.WriteLog(isn, ApprovalRepository.ApprovalAction.UserApproved, suid, comment.ToArmenianANSI()); 
                // When WillStageComplete is true, the whole stage is closed and the workflow
                // advances. Otherwise only this user's response is recorded as approved and the
                // stage stays open.
                bool complete = await Approval.WillStageComplete(isn, suid);
                if (complete)
                {
                    await MoveToNextStage(isn, approvalInfo, suid, ts);
                }
                else
                {
                    await Approval.ChangeConfirmerResponse(isn, suid, ApprovalRepository.ApproveResponse.ResponseApprove);
                }
                await DBService.CommitTransAsync();
            }
            catch (Exception e)
            {
                // Any failure, including a DocChanged error from a handler, rolls back the log
                // entry and stage changes made so far before the exception is rethrown.
                await DBService.RollBackTransAsync();
                throw e;
            }
        }

        /// <summary>
        /// General approval path with no document-type filter and no timestamp check.
        /// userInfo.Item1 is used as the acting user in every check and log entry, and userInfo is
        /// also handed to the VacationApplication built for the document.
        /// </summary>
        public async Task Approve(int isn, Tuple<short, string> userInfo, string comment)
        {
            ApprovalRepository.ApprovalInfo approvalInfo = await Approval.GetApprovalInfoAsync(isn);
            if (approvalInfo == null)
            {
                throw new RESTException(EnterpiseResources.ApprMngDocNotInProcess(DBService.Resources, isn));
            }
            bool canApprove = await Approval.CheckUserApprovalAccess(isn, userInfo.Item1);
            if (!canApprove)
            {
                throw new RESTException(EnterpiseResources.ApprMngUserNotInApproversList(DBService.Resources, userInfo.Item1, isn));
            }
            await DBService.BeginTransAsync();
            try
            {
                await Approval.WriteLog(isn, ApprovalRepository.ApprovalAction.UserApproved, userInfo.Item1, comment.ToArmenianANSI());
                bool complete = await Approval.WillStageComplete(isn, userInfo.Item1);
                if (complete)
                {
                    try
                    {
                        // The document is loaded only when the stage completes, because only
                        // MoveToNextStageNew uses the document object: it reads its Isn and UserId
                        // and, on the last stage, calls its approval hook.
                        AsDoc doc = new VacationApplication(DBService, userInfo); 
                        await doc.LoadDoc(isn);
                        // Passes the current scheme and stage. When approvalInfo.Stage is
                        // nonblank, MoveToNextStageNew first closes that stage. A blank stage
                        // would instead make it create a new approval status.
                        await MoveToNextStageNew(doc, approvalInfo.Scheme, approvalInfo.Stage);
                    }
                    catch
                    {
                        throw;
                    }
                }
                else
                {
                    await Approval.ChangeConfirmerResponse(isn, userInfo.Item1, ApprovalRepository.ApproveResponse.ResponseApprove);
                }
                await DBService.CommitTransAsync();
            }
            catch (Exception e)
            {
                await DBService.RollBackTransAsync();
                throw e;
            }
        }

        /// <summary>
        /// Rejects in one step with no stage counting, so a single approver's rejection ends the
        /// approval for the whole document.
        /// </summary>
        public async Task Reject(int isn, Tuple<short, string> userInfo, string comment)
        {
            ApprovalRepository.ApprovalInfo approvalInfo = await Approval.GetApprovalInfoAsync(isn);
            if (approvalInfo == null)
            {
                throw new RESTException(EnterpiseResources.ApprMngDocNotInProcess(DBService.Resources, isn));
            }
            bool canApprove = await Approval.CheckUserApprovalAccess(isn, userInfo.Item1);
            if (!canApprove)
            {
                throw new RESTException(EnterpiseResources.ApprMngUserNotInApproversList(DBService.Resources, userInfo.Item1, isn));
            }
            await DBService.BeginTransAsync(); 
            try
            {
                // The document's own rejection hook runs before the approval status and stage data
                // are deleted. A failure in the hook therefore rolls back with the approval
                // records still intact.
                AsDoc doc = new VacationApplication(DBService, userInfo); 
                try
                {
                    await doc.LoadDoc(isn);
                    await doc.ApprovingFunctionalityRejected();
                }
                catch
                {
                    throw;
                }
                await Approval.DeleteApprovalStatus(isn);
                await Approval.DeleteStageData(isn);
                // Two approval log entries are written, a document-level Rejected and a user-level
                // UserRejected. They are followed by an entry in the document's own log through
                // doc.WriteLog with the "M" argument.
                await Approval.WriteLog(isn, ApprovalRepository.ApprovalAction.Rejected, userInfo.Item1, comment.ToArmenianANSI());
                await Approval.WriteLog(isn, ApprovalRepository.ApprovalAction.UserRejected, userInfo.Item1, comment.ToArmenianANSI());
                await doc.WriteLog(EnterpiseResources.Rejected(DBService.Resources), "M");
                await DBService.CommitTransAsync();
            }
            catch (Exception e)
            {
                await DBService.RollBackTransAsync();
                throw e;
            }
        }

        /// <summary>
        /// Timestamped counterpart of Reject for purchase requests, internal requests and
        /// contracts. It logs the user's rejection, sends notices, and runs the type-specific
        /// reject handler. Then it removes the approval status and stage data and writes both the
        /// approval log and the document log.
        /// </summary>
        public async Task UserRejected(int isn, int suid, string comment, byte[] ts)
        {
            StringEnumeration<DocType> docType = await DBService.DocRepository.GetDocType(isn);
            if (docType != DocType.PurchaseRequest && docType != DocType.InternalRequest && docType != DocType.Contract)
            {
                throw new RESTException(EnterpiseResources.UnableToApprOrRej(DBService.Resources));
            }
            ApprovalRepository.ApprovalInfo approvalInfo = await Approval.GetApprovalInfoAsync(isn);
            if (approvalInfo == null)
            {
                throw new RESTException(EnterpiseResources.ApprMngDocNotInProcess(DBService.Resources, isn));
            }
            bool canApprove = await Approval.CheckUserApprovalAccess(isn, suid);
            if (!canApprove)
            {
                throw new RESTException(EnterpiseResources.ApprMngUserNotInApproversList(DBService.Resources, suid, isn));
            }
            await DBService.BeginTransAsync();
            try
            {
                await Approval.WriteLog(isn, ApprovalRepository.ApprovalAction.UserRejected, suid, comment.ToArmenianANSI());
                // Notices go out before the reject handler runs, and any exception from them is
                // discarded. A mail problem, or a missing document record in NotifyCreatorAsync,
                // therefore cannot block the rejection.
                try
                {
                    await NotifySenderAsync(isn, false);
                    await NotifyCreatorAsync(isn, false);
                    await NotifyAdditionalAsync(isn, false);
                }
                catch (Exception ) { }
                // Only the three types admitted at the top reach this chain, so each of them is
                // matched by one branch.
                if (docType == DocType.PurchaseRequest)
                {
                    await RejectPurchaseRequestAsync(isn, suid, ts);
                }
                else if (docType == DocType.InternalRequest)
                {
                    await RejectInternalRequestAsync(isn, suid, ts);
                }
                else if (docType == DocType.Contract)
                {
                    await RejectContract(isn, suid, ts);
                }
                else throw new NotImplementedException();
                await Approval.DeleteApprovalStatus(isn);
                await Approval.DeleteStageData(isn);
                await Approval.WriteLog(isn, ApprovalRepository.ApprovalAction.Rejected, suid, comment.ToArmenianANSI());
                // DocStateAfterRejected maps the type to the state written to the document log: 3
                // for purchase and internal requests, 25 for contracts.
                await DBService.DocRepository.WriteToLog(isn, suid, DocStateAfterRejected(docType),
                        EnterpiseResources.Rejected(DBService.Resources).ToArmenianANSI(), "FROM MOBILE", "M");
                await DBService.CommitTransAsync();
            }
            catch (Exception e)
            {
                await DBService.RollBackTransAsync();
                throw e;
            }
        }

        public async Task SendToApproval(AsDoc doc, string docnum = "", DateTime? date = default,
            double sum = 0, string comment = "", bool isSchemeRequired = false)
        {
            throw new RESTException("Unable to call this function, since there is activaction formula coming from 4X that needs to be implemented ");
        }

        /// <summary>
        /// Withdraws a document from approval without the approvers-list check; only an existing
        /// approval record is required. userInfo.Item1 is the user recorded in the approval log.
        /// </summary>
        public async Task RecallFromApproval(int isn, Tuple<short, string> userInfo, string comment)
        {
            ApprovalRepository.ApprovalInfo approvalInfo = await Approval.GetApprovalInfoAsync(isn);
            if (approvalInfo == null)
            {
                throw new RESTException(EnterpiseResources.ApprMngDocNotInProcess(DBService.Resources, isn));
            }
            await DBService.BeginTransAsync();
            try
            {
                // The document's cancel hook runs first. The approval log and the document log are
                // written before the status and stage rows are deleted, all within the same
                // transaction.
                AsDoc doc = new VacationApplication(DBService, userInfo); 
                try
                {
                    await doc.LoadDoc(isn);
                    await doc.DocCancelApproval();
                }
                catch
                {
                    throw;
                }
                await Approval.WriteLog(isn, ApprovalRepository.ApprovalAction.RecallFromApproval, userInfo.Item1, comment.ToArmenianANSI());
                await doc.WriteLog(EnterpiseResources.RecallFromApproval(DBService.Resources), "M");

                await Approval.DeleteApprovalStatus(isn);
                await Approval.DeleteStageData(isn);
                await DBService.CommitTransAsync();
            }
            catch (Exception e)
            {
                await DBService.RollBackTransAsync();
                throw e;
            }
        }

        /// <summary>
        /// Closes the current stage on the timestamped path. The next stage is looked up from
        /// approvalInfo before the current stage data is deleted. A blank result means the
        /// completed stage was the last one, so the document is finished by type; otherwise the
        /// next stage is opened and its approvers notified.
        /// </summary>
        private async Task MoveToNextStage(int isn, ApprovalRepository.ApprovalInfo approvalInfo, int suid, byte[] ts)
        {
            string nextStage = await Approval.GetNextStage(approvalInfo);
            await Approval.DeleteStageData(isn);
            await Approval.WriteLog(isn, ApprovalRepository.ApprovalAction.StageCompleted, suid, await Approval.GetStageComment(approvalInfo.Stage));
            // A blank or whitespace next-stage code, such as an empty string or "  ", marks the
            // end of the scheme and takes this branch.
            if (string.IsNullOrWhiteSpace(nextStage)) // last stage
            {
                // Sender, creator and additional notices are sent before the type handler runs,
                // and any exception from them is swallowed.
                try
                {
                    await NotifySenderAsync(isn, true);
                    await NotifyCreatorAsync(isn, true);
                    await NotifyAdditionalAsync(isn, true);
                }
                catch (Exception ) { }
                // The type is read again here, because only isn and approvalInfo are passed in,
                // and it picks the handler that finishes the document.
                StringEnumeration<DocType> docType = await DBService.DocRepository.GetDocType(isn);
                if (docType == DocType.PurchaseRequest)
                {
                    await ApprovePurchaseRequestAsync(isn, suid, ts);
                }
                else if (docType == DocType.InternalRequest)
                {
                    await ApproveInternalRequestAsync(isn, suid, ts);
                }
                else if (docType == DocType.PurchaseOrder)
                {
                    // A purchase order is loaded as an object and finishes itself through
                    // ApprovedAsync. Before that, it gets the same timestamp comparison as the
                    // other handlers: mismatched bytes mean the document changed after the caller
                    // read it.
                    PurchaseOrder doc = await ((DBService)DBService).SCMRepository.LoadPurchaseOrderAsync(isn); 
                    if (!ts.SequenceEqual(doc.TS))
                    {
                        throw new RESTException(EnterpiseResources.DocChanged(DBService.Resources, isn));
                    }
                    await doc.ApprovedAsync(suid, DBService);
                }
                else if (docType == DocType.Contract)
                {
                    await ApproveContract(isn, suid, ts);
                }
                else throw new NotImplementedException();
                // The approval status is removed only after the type handler succeeds, so a
                // DocChanged error leaves the status in place for the rollback.
                await Approval.DeleteApprovalStatus(isn);
                await Approval.WriteLog(isn, ApprovalRepository.ApprovalAction.Approved, suid, "");

                // DocStateAfterApproved gives 2 for all four types handled above.
                await DBService.DocRepository.WriteToLog(isn, suid, DocStateAfterApproved(docType),
                    EnterpiseResources.Approved(DBService.Resources).ToArmenianANSI(), "FROM MOBILE", "M"); 
            }
            else
            {
                // Opens the next stage: AddStageInitials prepares its data, the move is logged
                // with that stage's comment, and the status row is pointed at the new stage within
                // the same scheme.
                await Approval.AddStageInitials(isn, nextStage);
                await Approval.WriteLog(isn, ApprovalRepository.ApprovalAction.MovedToNextStage, suid, await Approval.GetStageComment(nextStage));
                await Approval.UpdateApprovalStatusStage(isn, approvalInfo.Scheme, nextStage);
                try
                { 
                    // The new stage's approvers are notified. Failures are ignored, so the stage
                    // change still commits.
                    await NotifyApproversAsync(isn); 
                }
                catch (Exception ) { }
            }
        }

        /// <summary>
        /// Stage transition used by Approve, driven by an AsDoc object instead of a timestamp.
        /// oldStageCode decides the mode: nonblank means an existing stage is being closed, blank
        /// means the document is entering its first stage. docnum, date, sum and comment are read
        /// only when a new approval status is created.
        /// </summary>
        private async Task MoveToNextStageNew(AsDoc doc, string scheme, string oldStageCode, 
            string docnum = "", DateTime? date = default, double sum = 0, string comment = "")
        {
            int Isn = doc.Isn; 
            string newStageCode = await Approval.GetNextStageNew(scheme, oldStageCode);
            // With no old stage there is nothing to close, so stage data deletion and the
            // StageCompleted entry are skipped.
            if ( ! string.IsNullOrWhiteSpace(oldStageCode))
            {
                await Approval.DeleteStageData(Isn);
                await Approval.WriteLog(Isn, ApprovalRepository.ApprovalAction.StageCompleted, doc.UserId, await Approval.GetStageComment(oldStageCode));
            }
            // On the last stage, the approval status is removed and both logs record the approval
            // before the document's ApprovingFunctionalityApproved hook runs. A hook failure
            // therefore rolls back these records with it.
            if (string.IsNullOrWhiteSpace(newStageCode)) // last stage
            { 
                await Approval.DeleteApprovalStatus(Isn);
                await Approval.WriteLog(Isn, ApprovalRepository.ApprovalAction.Approved, doc.UserId, "");
                await doc.WriteLog(EnterpiseResources.Approved(DBService.Resources), "M");

                await doc.ApprovingFunctionalityApproved();
            }
            else
            {
                await Approval.AddStageInitials(Isn, newStageCode);
                await Approval.WriteLog(Isn, ApprovalRepository.ApprovalAction.MovedToNextStage, doc.UserId, await Approval.GetStageComment(newStageCode));

                // A blank oldStageCode is treated as no status row existing yet, so one is created
                // with the scheme, new stage, user and document details. Otherwise the existing
                // row's stage is updated.
                if (string.IsNullOrWhiteSpace(oldStageCode))
                {
                    await Approval.AddApprovalStatus(Isn, scheme, newStageCode, doc.UserId, docnum, date, sum, comment); 
                }
                else
                {
                    await Approval.UpdateApprovalStatusStage(Isn, scheme, newStageCode);
                }
            }
        }

        /// <summary>
        /// Maps a document type to the state value written to the document log after approval. For
        /// example, a contract yields 2, and any type outside the four listed throws
        /// NotImplementedException.
        /// </summary>
        private int DocStateAfterApproved(StringEnumeration<DocType> docType)
        {
            if (docType == DocType.PurchaseRequest || docType == DocType.InternalRequest ||
                docType == DocType.PurchaseOrder || docType == DocType.Contract)
                return 2;
            throw new NotImplementedException();
        }

        /// <summary>
        /// Rejection counterpart: purchase and internal requests yield 3, contracts yield 25, and
        /// any other type throws NotImplementedException.
        /// </summary>
        private int DocStateAfterRejected(StringEnumeration<DocType> docType)
        {
            if (docType == DocType.PurchaseRequest || docType == DocType.InternalRequest)
                return 3;
            else if (docType == DocType.Contract)
                return 25;
            else throw new NotImplementedException();
        }

        /// <summary>
        /// Finishes an approved purchase request. It checks the timestamp, creates order operations
        /// for each material and service line, and sets completion and status flags in the body and
        /// in two folder specs. Then it saves the document. Both folder elements are fetched up
        /// front because their current specs are rewritten at the end.
        /// </summary>
        private async Task ApprovePurchaseRequestAsync(int isn, int suid, byte[] ts)
        {
            PurchaseRequest pr = await ((DBService)DBService).SCMRepository.LoadPurchaseRequestAsync(isn);
            if (!ts.SequenceEqual(pr.TS))
            {
                throw new RESTException(EnterpiseResources.DocChanged(DBService.Resources, isn));
            }
            string body = pr.Body;

            FolderElement foldPurchReq = await DBService.FolderRepository.FolderElPropAsync("PurchReq",
                                                                            pr.DocNum);
            FolderElement foldSOBase = await DBService.FolderRepository.FolderElPropAsync("SOBase",
                                                                            pr.DocNum);
            // A part with no lines counts as complete. For example, a request with 2 materials and
            // no services gives mtPartCompleted "0" and srvPartCompleted "1".
            string mtPartCompleted = (pr.MTList.Count == 0 ? "1" : "0");    // Material part completed
            string srvPartCompleted = (pr.SrvList.Count == 0 ? "1" : "0");   // Service part completed

            // Each GetNewBody call takes the current body and returns the text used from then on,
            // so the calls are chained through body. Keys are upper-cased first, so "IsCmplMT" is
            // passed as "ISCMPLMT".
            body = await DBService.DocRepository.GetNewBody(body, "IsCmplMT".ToUpper(), mtPartCompleted);
            body = await DBService.DocRepository.GetNewBody(body, "IsCmplS".ToUpper(), srvPartCompleted);

            // One order operation per material line, with the material's DocISN looked up from the
            // Material folder by its code. Quantity, price and description come from the line.
            foreach (PurchaseRequest.Material mt in pr.MTList)
            { 
                int orderID = await ((DBService)DBService).SCMRepository.StoreOrderOpAsync(new OrderItem() {
                   OrderISN = pr.ISN,
                   Own = true,
                   MTISN = (await DBService.FolderRepository.FolderElPropAsync("Material", mt.Code)).DocISN,
                   Price = mt.Price,
                   EndDate = mt.DueDate,
                   Group1 = "",
                   Group2 = "",
                   Group3 = "",
                   MeasurementUnit = "",
                   ResponsiblePerson = ""
                 }, pr.Date, "PR", pr.ISN, "PRA", "D", "", mt.Quantity, mt.Price,
                   corRowId: -1, trans2: -1, mt.Descr); }
            // Service lines are stored through StoreOrderHIOpAsync with the line's code, name,
            // price, measure, quantity, sum and due date, plus the request's currency.
            foreach (PurchaseRequest.Service add in pr.SrvList)
            {
                int orderOpID = await ((DBService)DBService).SCMRepository.StoreOrderHIOpAsync("PR", pr.Date,
                    pr.ISN, pr.ISN, add.Code, add.Name, pr.Cur, add.Price, add.Measure, "D", "PRA", add.Quantity,
                    add.Price, add.Sum, -1, suid, "", add.DueDate, ""); }

            body = await DBService.DocRepository.GetNewBody(body, "ApprStatus".ToUpper(), "2");

            // Single-character flags are written at fixed offsets of each folder spec with Stuff,
            // chained so every call works on the previous result. The material and service flags
            // reuse the values computed above.
            string newFolderSpec = foldPurchReq.Spec.Stuff(30, 1, "2").Stuff(31, 1, mtPartCompleted).Stuff(32, 1, srvPartCompleted).Stuff(33,1,"1");
            string newSOBaseFolderSpec = foldSOBase.Spec.Stuff(45, 1, "1").Stuff(46, 1, mtPartCompleted).Stuff(47, 1, srvPartCompleted).Stuff(48, 1, "1");

            await DBService.FolderRepository.UpdateFoldersSpecAsync("PurchReq", pr.DocNum, newFolderSpec);
            await DBService.FolderRepository.UpdateFoldersSpecAsync("SOBase", pr.DocNum, newSOBaseFolderSpec);
            // Saved with NextTrans + 1 and state 2, passing the loaded TS along.
            await DBService.DocRepository.UpdateDoc(isn, pr.NextTrans + 1, 2, body, pr.TS);
        }

        /// <summary>
        /// Rejection for a purchase request. After the same timestamp check, the body's ApprStatus
        /// field and one flag in the PurchReq folder spec are set to "3". The document is then
        /// saved with state 25 and its NextTrans unchanged.
        /// </summary>
        private async Task RejectPurchaseRequestAsync(int isn, int suid, byte[] ts)
        {
            PurchaseRequest pr = await ((DBService)DBService).SCMRepository.LoadPurchaseRequestAsync(isn);
            if (!ts.SequenceEqual(pr.TS))
            {
                throw new RESTException(EnterpiseResources.DocChanged(DBService.Resources, isn));
            }
            string body = pr.Body;

            FolderElement foldPurchReq = await DBService.FolderRepository.FolderElPropAsync("PurchReq",
                                                                            pr.DocNum); 

            body = await DBService.DocRepository.GetNewBody(body, "ApprStatus".ToUpper(), "3");

            string newFolderSpec = foldPurchReq.Spec.Stuff(30, 1, "3");

            await DBService.FolderRepository.UpdateFoldersSpecAsync("PurchReq", pr.DocNum, newFolderSpec);
            await DBService.DocRepository.UpdateDoc(isn, pr.NextTrans, 25, body, pr.TS);
        }

        /// <summary>
        /// Same shape as RejectPurchaseRequestAsync, but for the IODemReq folder, where the status
        /// flag is written at offset 42.
        /// </summary>
        private async Task RejectInternalRequestAsync(int isn, int suid, byte[] ts)
        {
            InternalRequest docInternalReq = await ((DBService)DBService).SCMRepository.LoadInternalRequestAsync(isn);
            if (!ts.SequenceEqual(docInternalReq.TS))
            {
                throw new RESTException(EnterpiseResources.DocChanged(DBService.Resources, isn));
            }
            string body = docInternalReq.Body;

            FolderElement foldInternalReq = await DBService.FolderRepository.FolderElPropAsync("IODemReq",
                                                                            docInternalReq.DocNum);
            body = await DBService.DocRepository.GetNewBody(body, "ApprStatus".ToUpper(), "3");

            string newFolderSpec = foldInternalReq.Spec.Stuff(42, 1, "3");

            await DBService.FolderRepository.UpdateFoldersSpecAsync("IODemReq", docInternalReq.DocNum, newFolderSpec);
            await DBService.DocRepository.UpdateDoc(isn, docInternalReq.NextTrans, 25, body, docInternalReq.TS);
        }

        /// <summary>
        /// Contracts get no folder update here. The timestamp comes from GetDocInfo and the body is
        /// read separately with GetDocBody. ApprStatus is then set to "3" and the document saved
        /// with state 25.
        /// </summary>
        private async Task RejectContract(int isn, int suid, byte[] ts)
        {
            DocInfo docContract = await DBService.DocRepository.GetDocInfo(isn);
            if (!ts.SequenceEqual(docContract.TS))
            {
                throw new RESTException(EnterpiseResources.DocChanged(DBService.Resources, isn));
            }
            string body = await DBService.DocRepository.GetDocBody(isn);

            body = await DBService.DocRepository.GetNewBody(body, "ApprStatus".ToUpper(), "3");

            await DBService.DocRepository.UpdateDoc(isn, docContract.NextTrans, 25, body, docContract.TS);

        }

        /// <summary>
        /// Finishes an approved internal request. It creates one order operation per order line,
        /// sets ApprStatus "2" in the body, and writes fixed flags in the IODemReq, SOBase and
        /// ReserveBase folder specs. Finally it saves with NextTrans + 1 and state 2.
        /// </summary>
        private async Task ApproveInternalRequestAsync(int isn, int suid, byte[] ts)
        {
            InternalRequest iReq = await ((DBService)DBService).SCMRepository.LoadInternalRequestAsync(isn);
            if (!ts.SequenceEqual(iReq.TS))
            {
                throw new RESTException(EnterpiseResources.DocChanged(DBService.Resources, isn));
            }

            FolderElement foldIODemReq = await DBService.FolderRepository.FolderElPropAsync("IODemReq",
                                                                            iReq.DocNum);
            FolderElement foldSOBase = await DBService.FolderRepository.FolderElPropAsync("SOBase",
                                                                            iReq.DocNum);
            FolderElement foldReserveBase = await DBService.FolderRepository.FolderElPropAsync("ReserveBase",
                                                                            iReq.DocNum);

            foreach (InternalRequest.Order ord in iReq.OrderList)
            {
                // Internal order items carry Price 0 and the request's due date; quantity and cost
                // come from the order line.
                await ((DBService)DBService).SCMRepository.StoreOrderOpAsync(new OrderItem()
                {
                    OrderISN = iReq.ISN,
                    MTISN = (await DBService.FolderRepository.FolderElPropAsync("Material", ord.Code)).DocISN,
                    Price = 0,
                    EndDate = iReq.DueDate,
                    Group1 = "",
                    Group2 = "",
                    Group3 = "",
                    MeasurementUnit = "",
                    ResponsiblePerson = ""
                }, iReq.Date, "ID", iReq.ISN, "TKO", "D", "", ord.Quantity, ord.Cost, corRowId: -1, trans2: -1, ord.Descr);
            }
            string body = await DBService.DocRepository.GetNewBody(iReq.Body, "ApprStatus".ToUpper(), "2");

            string newFolderSpec = foldIODemReq.Spec.Stuff(42, 1, "2").Stuff(61, 1, "1");

            // Unlike the purchase request path, these flags do not depend on the lines: the same
            // constant values are written every time.
            string newSOBaseFolderSpec = foldSOBase.Spec.Stuff(45, 1, "1").Stuff(46, 1, "0").Stuff(47, 1, "1").Stuff(48, 1, "1");

            string newReserveBaseFolderSpec = foldReserveBase.Spec.Stuff(45, 1, "1").Stuff(46, 1, "0").Stuff(47, 1, "1");

            await DBService.FolderRepository.UpdateFoldersSpecAsync("IODemReq", iReq.DocNum, newFolderSpec);
            await DBService.FolderRepository.UpdateFoldersSpecAsync("SOBase", iReq.DocNum, newSOBaseFolderSpec);
            await DBService.FolderRepository.UpdateFoldersSpecAsync("ReserveBase", iReq.DocNum, newReserveBaseFolderSpec);
            await DBService.DocRepository.UpdateDoc(isn, iReq.NextTrans + 1, 2, body, iReq.TS);
        }

        /// <summary>
        /// The contract is loaded through ContractRepository, checked against ts, and stored again
        /// with StoreContract. Then ApprStatus "2" is written to its body and the document is saved
        /// with state 2 and its NextTrans unchanged.
        /// </summary>
        private async Task ApproveContract(int isn, int suid, byte[] ts)
        {
            Contract contract = await ((DBService)DBService).ContractRepository.LoadContract(isn);
            if (!ts.SequenceEqual(contract.TS))
            {
                throw new RESTException(EnterpiseResources.DocChanged(DBService.Resources, isn));
            }
            string body = await DBService.DocRepository.GetDocBody(isn);

            await ((DBService)DBService).ContractRepository.StoreContract(contract, suid);

            body = await DBService.DocRepository.GetNewBody(body, "ApprStatus".ToUpper(), "2");
            await DBService.DocRepository.UpdateDoc(isn, contract.NextTrans, 2, body, contract.TS);
        }

        /// <summary>
        /// Sends the arrival notice to the current approvers when the scheme enables it. A null
        /// address list ends quietly, and an empty one is stopped by SendNotificationAsync.
        /// </summary>
        private async Task NotifyApproversAsync(int isn)
        {
            if (!await IsNotificationEnabledAsync(isn, ApprovalNotifications.NotifyApproversOnArrival))
            {
                return;
            }
            List<string> mails = await Approval.GetApproversMailAsync(isn);
            if (mails is null)
            {
                return;
            }
            string subject = EnterpiseResources.ApprArrivalSubject(DBService.Resources);
            await SendNotificationAsync(mails, isn, subject);
        }

        /// <summary>
        /// Addresses come from the scheme's semicolon-separated NotifyApprovedToAdditional or
        /// NotifyRejectedToAdditional text, chosen by approved. For example, "a;b" becomes two
        /// recipients, and blank text sends nothing.
        /// </summary>
        private async Task NotifyAdditionalAsync(int isn, bool approved)
        {
            if (!await IsNotificationEnabledAsync(isn,
                                          approved ? ApprovalNotifications.NotifyCreatorOnApproved :
                                                     ApprovalNotifications.NotifyCreatorOnRejected))
            {
                return;
            }
            // Without approval document info there is nothing to send, so the call returns before
            // the scheme is read.
            ApprovalDocumentInfo approvalDocInfo = await Approval.GetApprovalDocumentInfoAsync(isn);
            if (approvalDocInfo is null)
            {
                return;
            }
            string schemeID = (await Approval.GetApprovalInfoAsync(isn)).Scheme;
            ApprovalScheme approvalScheme = await Approval.GetApprovalSchemeAsync(schemeID);
            string mails = approved ? approvalScheme.NotifyApprovedToAdditional :
                                      approvalScheme.NotifyRejectedToAdditional;

            if (!string.IsNullOrWhiteSpace(mails))
            {
                string subject = approved ? EnterpiseResources.AppEngNotifyApproval(DBService.Resources) :
                                            EnterpiseResources.AppEngNotifyRejection(DBService.Resources);
                await SendNotificationAsync(mails.Split(';').ToList(), isn, subject);
            }
        }

        /// <summary>
        /// Mails the document's creator, whose address is found from CreatorSUID in the document
        /// info; a blank address sends nothing. A missing document record raises a RESTException,
        /// which the callers in this class discard.
        /// </summary>
        private async Task NotifyCreatorAsync(int isn, bool approved)
        {
            if (!await IsNotificationEnabledAsync(isn,
                                          approved ? ApprovalNotifications.NotifyCreatorOnApproved :
                                                     ApprovalNotifications.NotifyCreatorOnRejected))
            {
                return;
            }
            
            ApprovalDocumentInfo approvalDocInfo = await Approval.GetApprovalDocumentInfoAsync(isn);
            if (approvalDocInfo is null)
            {
                return;
            }
            DocInfo info = await DBService.DocRepository.GetDocInfo(isn);
            if (info == null)
            {
                throw new RESTException(EnterpiseResources.DocNotExistInDB(DBService.Resources, isn));
            }
            string mail = await DBService.ParamManager.UserEmailAddressAsync(info.CreatorSUID);
            if (!string.IsNullOrWhiteSpace(mail))
            {
                string subject = approved ? EnterpiseResources.AppEngApprSubjectCreator(DBService.Resources) :
                                            EnterpiseResources.AppEngRejSubjectCreator(DBService.Resources);
                await SendNotificationAsync(new List<string>() { mail }, isn, subject);
            }
        }

        /// <summary>
        /// Mails the user who sent the document to approval, found through SenderSUID in the
        /// approval document info. A blank address sends nothing.
        /// </summary>
        private async Task NotifySenderAsync(int isn, bool approved)
        {
            if (!await IsNotificationEnabledAsync(isn,
                                 approved ? ApprovalNotifications.NotifySenderOnApproved :
                                            ApprovalNotifications.NotifySenderOnRejected))
            {
                return;
            }
            ApprovalDocumentInfo approvalDocInfo = await Approval.GetApprovalDocumentInfoAsync(isn);
            if (approvalDocInfo is null)
            {
                return;
            }
            string mail = await DBService.ParamManager.UserEmailAddressAsync(approvalDocInfo.SenderSUID);

            if (!string.IsNullOrWhiteSpace(mail))
            {
                string subject = approved ? EnterpiseResources.AppEngApprSubjectSender(DBService.Resources) :
                                            EnterpiseResources.AppEngRejSubjectSender(DBService.Resources);
                await SendNotificationAsync(new List<string>() { mail }, isn, subject);
            }
        }

        /// <summary>
        /// Joins recipients with semicolons into one string for SendMailAsync, so ["a", "b", "c"]
        /// becomes "a;b;c". The Count check must come first because Aggregate throws
        /// InvalidOperationException on an empty list.
        /// </summary>
        private async Task SendNotificationAsync(List<string> mails, int isn, string subject)
        {
            if (mails.Count == 0)
            {
                return;
            }
            string body = "";
            if (string.IsNullOrWhiteSpace(body))
            {
                body = await GetDefaultMailBodyAsync(isn);
            }
            await SendMailAsync(recipients: mails.Aggregate((i, j) => i + ";" + j) , subject: subject,
                                body: body, bodyFormat: "HTML");
        }

        /// <summary>
        /// Builds a one-paragraph HTML body listing document type, date, number, sum, comment and
        /// sender, with labels taken from the request's resources. The date uses the dd/MM/yyyy
        /// pattern and the sum two decimals, so 1234.5 gives 1234.50 with the current culture's
        /// decimal separator. The separator after the heading and the form of the sender name both
        /// depend on whether the request culture is Armenian.
        /// </summary>
        private async Task<string> GetDefaultMailBodyAsync(int isn)
        {
            ApprovalDocumentInfo approvalDocInfo = await Approval.GetApprovalDocumentInfoAsync(isn);
            // The sender's user record is read from the USERS tree, keyed by SenderSUID as a
            // string, and supplies the name shown at the end.
            TreeElement senderUser = await DBService.TreeElementRepository.TreeElPropAsync("USERS",
                                                                                approvalDocInfo.SenderSUID.ToString());

            string body = @"<html><head></head><body><p><font face=""Arial"">"
                            + EnterpiseResources.DocumentDetails(DBService.Resources) + (DBService.RequestCulture() == Language.Armenian ? "` " : ": ")
                            + EnterpiseResources.DocumentType(DBService.Resources) + " - " + approvalDocInfo.DocType.ToArmenianUnicode() + ", "
                            + EnterpiseResources.Date(DBService.Resources) + " - " + approvalDocInfo.Date.ToString("dd/MM/yyyy") + ", "
                            + EnterpiseResources.DocumentNumber(DBService.Resources) + " - " + approvalDocInfo.Number.Trim() + ", "
                            + EnterpiseResources.Sum(DBService.Resources) + " - " + approvalDocInfo.Sum.ToString("0.00") + ", "
                            + EnterpiseResources.Comment(DBService.Resources) + " - " + approvalDocInfo.Comment + ", "
                            + EnterpiseResources.ApprovalSender(DBService.Resources) + " - "
                            + (DBService.RequestCulture() == Language.Armenian ? senderUser.Com.ToArmenianUnicode() : senderUser.ECom)
                            + "</font></p></body></html>";
            return body;
        }
 
        /// <summary>
        /// Passes its arguments straight to the database mail call, but only when the configured
        /// method is DatabaseMail. For any other method it returns without sending or raising an
        /// error.
        /// </summary>
        public async Task SendMailAsync(string profileName = "", string recipients = "", string copyRecipients = "",
            string blindCopyRecipients = "", string subject = "", string body = "", string bodyFormat = "",
            string importance = "", string sensitivity = "", string fileAttachments = "")
        {
            MailSendingMethod method = await DBService.ParamManager.MailSendingMethodAsync();
            if (method == MailSendingMethod.DatabaseMail)
            {
                await DBService.UtilRepository.SendDBMailAsync(profileName, recipients, copyRecipients,
                    blindCopyRecipients, subject, body, bodyFormat, importance, sensitivity, fileAttachments);
            }
        }

        /// <summary>
        /// Decides whether a notification type is on for the document's scheme. A blank scheme
        /// code, or a scheme that loads as null, turns every notification off. The approver, sender
        /// and creator cases read boolean flags, while the two additional cases count as on when
        /// the matching address text is nonblank. Any other enum value raises an ArgumentException.
        /// </summary>
        private async Task<bool> IsNotificationEnabledAsync(int isn, ApprovalNotifications notificationType)
        {
            ApprovalRepository.ApprovalInfo approvalInfo = await Approval.GetApprovalInfoAsync(isn);
            if (approvalInfo.Scheme.Length == 0)
            {
                return false;
            }

            ApprovalScheme scheme = await Approval.GetApprovalSchemeAsync(approvalInfo.Scheme);
            if (scheme is null) { return false; }

            switch (notificationType)
            {
                case ApprovalNotifications.NotifyApproversOnArrival:
                    return scheme.NotifyToApprovers;
                case ApprovalNotifications.NotifySenderOnApproved:
                    return scheme.NotifyApprovedToSender;
                case ApprovalNotifications.NotifySenderOnRejected:
                    return scheme.NotifyRejectedToSender;
                case ApprovalNotifications.NotifyCreatorOnApproved:
                    return scheme.NotifyApprovedToCreator;
                case ApprovalNotifications.NotifyCreatorOnRejected:
                    return scheme.NotifyRejectedToCreator;
                case ApprovalNotifications.NotifyAdditionalOnApproved:
                    return !string.IsNullOrWhiteSpace(scheme.NotifyApprovedToAdditional);
                case ApprovalNotifications.NotifyAdditionalOnRejected:
                    return !string.IsNullOrWhiteSpace(scheme.NotifyRejectedToAdditional);
                default:
                    throw new ArgumentException($"The value '{notificationType.ToString()}' is not supported.");
            }
        }
    }
}
