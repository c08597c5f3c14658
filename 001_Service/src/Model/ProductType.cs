/*
 * Separates materials from services; Material has the value 0 and so is the default.
 */
namespace QuataVik.Enterpise.Service.Model
{
    public enum ProductType
    {
        Material,
        Service
    }
}
