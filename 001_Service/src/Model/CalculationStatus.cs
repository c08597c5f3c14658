/*
 * State of a calculation sheet; Empty is 0 and so the default.
 */
namespace QuataVik.Enterpise.Service.Model
{
    public enum CalculationStatus
    {
        Empty,
        OK
    }
}
