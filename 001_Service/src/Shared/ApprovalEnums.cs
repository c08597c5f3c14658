/*
 * Holds the enums of the approval workflow. DocApprState and ApprovingFlags fix their numbers 0 to
 * 3 explicitly, while ApprovingState and ApprovingMode count from 0 in declaration order, so
 * reordering those two changes their values.
 */
namespace QuataVik.Enterpise.Service.Shared
{
    // Значение реквизита APPRSTATUS документа
    public enum DocApprState
    {
        NotProcces = 0,
        Approving = 1,
        Approved = 2,
        Rejected = 3
    }

    public enum ApprovingFlags
    {
        ReadyForApproving = 0,
        Approving = 1,
        Approved = 2,
        Rejected = 3
    }

    public enum ApprovingState
    {
        Initial,
        ReadyForApproving,
        Approving,
        Approved
    }

    public enum ApprovingMode
    {
        NeitherApproveNorCheck,
        OnlyCheck,
        OnlyApprove,
        BothApproveAndCheck
    }

    public enum ErrorCodes
    {
        /// <summary>
        /// Codes start at 1, so 0 is no defined error.
        /// </summary>
        ChkdOrApprdDocEditForbidden = 1
    }
}
