/*
 * Asks for a job's result by Id, with a Delete flag.
 */
namespace QuataVik.Enterpise.Service.Model.WagesService
{
    public class JobResultRequest
    {
        public string Id { get; set; }
        public bool Delete { get; set; }
    }
}
