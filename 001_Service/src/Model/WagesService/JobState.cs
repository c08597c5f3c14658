/*
 * Job states: New, Running, then Finished or Failed.
 */
namespace QuataVik.Enterpise.Service.Model.WagesService
{
    public enum JobState
    {
        New,
        Running,
        Finished,
        Failed
    }
}
