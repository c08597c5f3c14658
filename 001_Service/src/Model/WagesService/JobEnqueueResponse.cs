/*
 * Holds the Id given to a newly queued job.
 */
namespace QuataVik.Enterpise.Service.Model.WagesService
{
    public class JobEnqueueResponse
    {
        public string Id { get; set; }
    }
}
