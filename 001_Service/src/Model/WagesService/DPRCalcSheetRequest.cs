/*
 * Asks for an employee's calculation sheet for one year and month.
 */
namespace QuataVik.Enterpise.Service.Model.WagesService
{
    public class DPRCalcSheetRequest
    {
        public string EmployeeNumber { get; set; }
        public int Year { get; set; }
        public int Month { get; set; }
    }
}
