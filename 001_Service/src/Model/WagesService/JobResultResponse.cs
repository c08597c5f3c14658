/*
 * Holds where a job's result lies, as container and blob names.
 */
namespace QuataVik.Enterpise.Service.Model.WagesService
{
    public class JobResultResponse
    {
        public string container { get; set; }
        public string blobName { get; set; }
    }
}
