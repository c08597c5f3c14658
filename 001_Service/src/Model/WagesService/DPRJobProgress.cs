/*
 * Holds the progress of a job, given as its JobState.
 */
namespace QuataVik.Enterpise.Service.Model.WagesService
{
    public class DPRJobProgress
    {
        public JobState State { get; set; }
    }
}
