using Microsoft.Extensions.Localization;
using System.Linq;

namespace QuataVik.Enterpise.Service
{
    public static class EnterpiseResources
    {

        /// <summary>
        /// Invalid approval rekvizit values
        /// </summary>
        public static string IncorrectApprovalRekvizitValues(
             this IStringLocalizer<Resources> resources, int isn)
        {
            return string.Format(resources["IncorrectApprovalRekvizitValues"], isn);
        }

        /// <summary>
        /// Security Violation
        /// </summary>
        public static string SecurityViolation(this IStringLocalizer<Resources> resources)
        {
            return resources["SecurityViolation"];
        }

        /// <summary>
        /// Invalid username or password
        /// </summary>
        public static string InvalidUsernameOrPassword(this IStringLocalizer<Resources> resources)
        {
            return resources["InvalidUsernameOrPassword"];
        }

        /// <summary>
        /// Login is disabled
        /// </summary>
        public static string LoginDisabled(this IStringLocalizer<Resources> resources)
        {
            return resources["LoginDisabled"];
        }

        /// <summary>
        /// The password must be changed after time {0} ago.
        /// </summary>
        public static string PasswordMustBeChangedAfterChange(this IStringLocalizer<Resources> resources)
        {
            return resources["PasswordMustBeChangedAfterChange"];
        }

        /// <summary>
        /// The password must be changed
        /// </summary>
        public static string PasswordMustBeChanged(this IStringLocalizer<Resources> resources)
        {
            return resources["PasswordMustBeChanged"];
        }

        /// <summary>
        /// Parameter {0} does not exist in the database or you do not have permission to view it
        /// </summary>
        public static string ParameterNotFound(this IStringLocalizer<Resources> resources)
        {
            return resources["ParameterNotFound"];
        }

        #region Approved document
        /// <summary>
        /// The document with internal number {0} is not in the Process of approval step
        /// </summary>
        public static string ApprMngDocNotInProcess(this IStringLocalizer<Resources> resources, int isn)
        {
            return string.Format(resources["ApprMngDocNotInProcess"], isn);
        }
        /// <summary>
        /// Document with internal number {0} is already in an approval phase
        /// </summary>
        public static string ApprMngDocAlreadyInProcess(this IStringLocalizer<Resources> resources, int isn)
        {
            return string.Format(resources["ApprMngDocAlreadyInProcess"], isn);
        }
        /// <summary>
        /// No approval scheme has been entered without conditions
        /// </summary>
        public static string ApprMngDocNoScheme(this IStringLocalizer<Resources> resources)
        {
            return string.Format(resources["ApprMngDocNoScheme"]);
        }
        /// <summary>
        /// The document with internal number {0} is already deleted
        /// </summary>
        public static string DocAlreadyDeleted(this IStringLocalizer<Resources> resources, int isn)
        {
            return string.Format(resources["DocAlreadyDeleted"], isn);
        }
        #endregion

        #region contract

        /// <summary>
        /// Contract with code {0} is closed
        /// </summary>
        public static string ContractIsClosed(this IStringLocalizer<Resources> resources, string code)
        {
            return string.Format(resources["ContractIsClosed"], code);
        }

        /// <summary>
        /// Contract with code {0} does not exist
        /// </summary>
        public static string ContractNotExists(this IStringLocalizer<Resources> resources, string code)
        {
            return string.Format(resources["ContractNotExists"], code);
        }

        /// <summary>
        /// Invalid limit set for the contract with the code {0}
        /// </summary>
        public static string ContractInvalidLimit(this IStringLocalizer<Resources> resources, string code)
        {
            return string.Format(resources["ContractInvalidLimit"], code);
        }
        #endregion

        /// <summary>
        /// Transaction failed because document {0} has been changed by another user.
        /// </summary>
        public static string DocChanged(this IStringLocalizer<Resources> resources, int isn)
        {
            return string.Format(resources["DocChanged"], isn);
        }

        /// <summary>
        /// User {0} is not among the chosen users of the document {1}
        /// </summary>
        public static string ApprMngUserNotInApproversList(this IStringLocalizer<Resources> resources, int suid, int isn)
        {
            return string.Format(resources["ApprMngUserNotInApproversList"], suid, isn);
        }

        /// <summary>
        /// Approval
        /// </summary>

        public static string Approve(this IStringLocalizer<Resources> resources)
        {
            return resources["Approve"];
        }

        /// <summary>
        /// Disapproval
        /// </summary>

        public static string Unapprove(this IStringLocalizer<Resources> resources)
        {
            return resources["Unapprove"];
        }

        public static string TreeNoExists(this IStringLocalizer<Resources> resources, string treeID)
        {
            return string.Format(resources["TreeNoExists"], treeID);
        }

        /// <summary>
        /// Operation {0} is not allowed for Document in the {1} state.
        /// </summary>
        public static string OpNotAllowedInState(this IStringLocalizer<Resources> resources, string opName, string state)
        {
            return string.Format(resources["OpNotAllowedInState"], opName, state);
        }

        /// <summary>
        /// Calculation is not completed
        /// </summary>
        public static string CalculationIsNotCompleted(this IStringLocalizer<Resources> resources)
        {
            return resources["CalculationIsNotCompleted"];
        }

        /// <summary>
        /// Recall data is temporarily unavailable for viewing
        /// </summary>
        public static string DataIsTempUnavailableForViewing(this IStringLocalizer<Resources> resources)
        {
            return resources["DataIsTempUnavailableForViewing"];
        }

        #region Deponents calculation

        /// <summary>
        /// Deponents Calculation Sheet
        /// </summary>
        public static string CalculationSheet(this IStringLocalizer<Resources> resources)
        {
            return resources["CalculationSheet"];
        }

        /// <summary>
        /// Payable
        /// </summary>
        public static string Payable(this IStringLocalizer<Resources> resources)
        {
            return resources["Payable"];
        }

        /// <summary>
        /// Paid deponents
        /// </summary>
        public static string PaidDeponent(this IStringLocalizer<Resources> resources)
        {
            return resources["PaidDeponent"];
        }

        #endregion
        #region Notification
        /// <summary>
        /// NotificationOfDocumentApprovalSent
        /// </summary>
        public static string ApprArrivalSubject(this IStringLocalizer<Resources> resources)
        {
            return resources["ApprArrivalSubject"];
        }

        /// <summary>
        /// Document details
        /// </summary>
        public static string DocumentDetails(this IStringLocalizer<Resources> resources)
        {
            return resources["DocumentDetails"];
        }

        /// <summary>
        /// Document type
        /// </summary>
        public static string DocumentType(this IStringLocalizer<Resources> resources)
        {
            return resources["DocumentType"];
        }

        /// <summary>
        /// Date
        /// </summary>
        public static string Date(this IStringLocalizer<Resources> resources)
        {
            return resources["Date"];
        }

        /// <summary>
        /// Sum
        /// </summary>
        public static string Sum(this IStringLocalizer<Resources> resources)
        {
            return resources["Sum"];
        }

        /// <summary>
        /// Comment
        /// </summary>
        public static string Comment(this IStringLocalizer<Resources> resources)
        {
            return resources["Comment"];
        }

        /// <summary>
        /// Approval sender
        /// </summary>
        public static string ApprovalSender(this IStringLocalizer<Resources> resources)
        {
            return resources["ApprovalSender"];
        }

        /// <summary>
        /// Document Number
        /// </summary>
        public static string DocumentNumber(this IStringLocalizer<Resources> resources)
        {
            return resources["DocumentNumber"];
        }

        /// <summary>
        /// Notification of your Approval
        /// </summary>
        public static string AppEngApprSubjectSender(this IStringLocalizer<Resources> resources)
        {
            return resources["AppEngApprSubjectSender"];
        }

        /// <summary>
        /// Notification of your Rejection
        /// </summary>
        public static string AppEngRejSubjectSender(this IStringLocalizer<Resources> resources)
        {
            return resources["AppEngRejSubjectSender"];
        }

        /// <summary>
        /// Notification of document approval
        /// </summary>
        public static string AppEngApprSubjectCreator(this IStringLocalizer<Resources> resources)
        {
            return resources["AppEngApprSubjectCreator"];
        }

        /// <summary>
        /// Notification of document rejection
        /// </summary>
        public static string AppEngRejSubjectCreator(this IStringLocalizer<Resources> resources)
        {
            return resources["AppEngRejSubjectCreator"];
        }

        /// <summary>
        /// The document passed the approval process
        /// </summary>
        public static string AppEngNotifyApproval(this IStringLocalizer<Resources> resources)
        {
            return resources["AppEngNotifyApproval"];
        }

        /// <summary>
        /// The document was rejected
        /// </summary>
        public static string AppEngNotifyRejection(this IStringLocalizer<Resources> resources)
        {
            return resources["AppEngNotifyRejection"];
        }
        /// <summary>
        /// No document exists in the database with internal number {0}
        /// </summary>
        public static string DocNotExistInDB(this IStringLocalizer<Resources> resources, int isn)
        {
            return string.Format(resources["DocNotExistInDB"], isn.ToString());
        }

        /// <summary>
        /// approved
        /// </summary>
        public static string Approved(this IStringLocalizer<Resources> resources)
        {
            return resources["Approved"];
        }

        /// <summary>
        /// rejected
        /// </summary>
        public static string Rejected(this IStringLocalizer<Resources> resources)
        {
            return resources["Rejected"];
        }

        /// <summary>
        /// S. order is created
        /// </summary>
        public static string CreatedSOOrderApproved(this IStringLocalizer<Resources> resources)
        {
            return resources["CreatedSOOrderApproved"];
        }

        /// <summary>
        /// sent
        /// </summary>
        public static string SentSOOrderApproved(this IStringLocalizer<Resources> resources)
        {
            return resources["SentSOOrderApproved"];
        }
        #endregion

        /// <summary>
        /// No emloyee found in personnel reference with number {0}.
        /// </summary>
        public static string EmployeeNull(this IStringLocalizer<Resources> resources, string employeeNumber)
        {
            return string.Format(resources["EmployeeNull"], employeeNumber);
        }

        /// <summary>
        /// No document exist with ISN = {0} and type = {1}.
        /// </summary>
        public static string DocWithIsnAndTypeNotExitst(this IStringLocalizer<Resources> resources, int docIsn, string docType)
        {
            return string.Format(resources["DocWithIsnAndTypeNotExitst"], docIsn, docType);
        }

        /// <summary>
        /// The time sheet {0} for the year {1} does not exist
        /// </summary>
        public static string TimeSheetNotExistsForYear(this IStringLocalizer<Resources> resources, string tabelCode, int year)
        {
            return string.Format(resources["TimeSheetNotExistsForYear"], tabelCode, year);
        }

        /// <summary>
        /// Regular type Absence does not exist
        /// </summary>
        public static string RegularLeaveDoesNotExist(this IStringLocalizer<Resources> resources)
        {
            return resources["RegularLeaveDoesNotExist"];
        }


        /// <summary>
        /// Checked
        /// </summary>
        public static string Checked(this IStringLocalizer<Resources> resources)
        {
            return string.Format(resources["Checked"]);
        }

        /// <summary>
        /// Considered disapproved
        /// </summary>
        public static string ConsideredNotApproved(this IStringLocalizer<Resources> resources)
        {
            return string.Format(resources["ConsideredNotApproved"]);
        }

        /// <summary>
        /// Considered unchecked
        /// </summary>
        public static string ConsideredUnChecked(this IStringLocalizer<Resources> resources)
        {
            return string.Format(resources["ConsideredUnChecked"]);
        }

        /// <summary>
        /// Approval property is not set {0}
        /// </summary>
        public static string ApprovalPropertyNotSet(this IStringLocalizer<Resources> resources, string ApprovalProperty)
        {
            return string.Format(resources["ApprovalPropertyNotSet"], ApprovalProperty);
        }

        /// <summary>
        /// Checked or approved docs of type {0} Cannot be deleted
        /// </summary>
        public static string CantDeleteChkdApprSpecDocs(this IStringLocalizer<Resources> resources, string DocType)
        {
            return string.Format(resources["CantDeleteChkdApprSpecDocs"], DocType);
        }

        /// <summary>
        /// Recall from approval
        /// </summary>
        public static string RecallFromApproval(this IStringLocalizer<Resources> resources)
        {
            return string.Format(resources["RecallFromApproval"]);
        }

        /// <summary>
        /// Sent to approval
        /// </summary>
        public static string SentToApproval(this IStringLocalizer<Resources> resources)
        {
            return string.Format(resources["SentToApproval"]);
        }

        /// <summary>
        /// Document can not be deleted as it is in approval process.
        /// </summary>
        public static string CantDeleteDocInApprStage(this IStringLocalizer<Resources> resources)
        {
            return string.Format(resources["CantDeleteDocInApprStage"]);
        }

        /// <summary>
        /// Customer account is created
        /// </summary>
        public static string SOrdCreated(this IStringLocalizer<Resources> resources)
        {
            return resources["SOrdCreated"];
        }

        /// <summary>
        /// Tax invoice is received
        /// </summary>
        public static string RecTaxInv(this IStringLocalizer<Resources> resources)
        {
            return resources["RecTaxInv"];
        }

        public static string UnableToApprOrRej(this IStringLocalizer<Resources> resources)
        {
            return resources["UnableToApprOrRej"];
        }
    }
}
