/*
 * English is 0 and so the enum's default; Armenian is 1.
 */
namespace QuataVik.Enterpise.Service.Entities.Enums
{
    public enum Language
    {
        English,
        Armenian
    }
}
