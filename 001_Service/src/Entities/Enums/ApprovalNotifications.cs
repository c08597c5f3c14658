/*
 * Lists seven approval notification cases; numbering runs from 0 in declared order, so reordering
 * changes the values.
 */
namespace QuataVik.Enterpise.Service.Entities.Enums
{
    public enum ApprovalNotifications
    {
        NotifyApproversOnArrival,
        NotifySenderOnApproved,
        NotifySenderOnRejected,
        NotifyCreatorOnApproved,
        NotifyCreatorOnRejected,
        NotifyAdditionalOnApproved,
        NotifyAdditionalOnRejected
    }
}
