/*
 * Describes an approval scheme: its codes and names, formula, notification switches, stages and
 * the document types listed for it.
 */
using System.Collections.Generic;

namespace QuataVik.Enterpise.Service.Entities
{
    public class ApprovalScheme
    {
        public int ISN { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string EName { get; set; }
        public string Supervisor { get; set; }
        public string Formula { get; set; }
        public bool NotifyToApprovers { get; set; }
        public bool NotifyApprovedToSender { get; set; }
        public bool NotifyApprovedToCreator { get; set; }
        /// <summary>
        /// Additional recipients are kept as a string, while the sender and creator switches are
        /// plain flags.
        /// </summary>
        public string NotifyApprovedToAdditional { get; set; }
        public bool NotifyRejectedToSender { get; set; }
        public bool NotifyRejectedToCreator { get; set; }
        public string NotifyRejectedToAdditional { get; set; }
        /// <summary>
        /// Both lists start empty rather than null, so callers can add to them at once.
        /// </summary>
        public List<ApprovalStage> ApprovalStages { get; set; } = new List<ApprovalStage>();
        public List<string> ApprDocTypes { get; set; } = new List<string>();

        public class ApprovalStage
        {
            public string Number { get; set; }
            public string Code { get; set; }
        }
    }
}
