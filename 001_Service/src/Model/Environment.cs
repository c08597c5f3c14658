/*
 * Deployment environment: Development is 0 and the default, the other is Production.
 */
namespace QuataVik.Enterpise.Service.Model
{
    public enum Environment
    {
        Development,
        Production
    }
}
