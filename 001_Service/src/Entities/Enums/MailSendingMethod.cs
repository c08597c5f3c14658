/*
 * Values are fixed explicitly; None, being 0, is the default.
 */
namespace QuataVik.Enterpise.Service.Entities.Enums
{
    public enum MailSendingMethod
    {
        None = 0,
        DatabaseMail = 1
    }
}
