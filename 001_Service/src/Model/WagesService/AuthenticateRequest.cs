/*
 * Holds the user name and password sent to authenticate with the wages service.
 */
namespace QuataVik.Enterpise.Service.Model.WagesService
{
    public class AuthenticateRequest
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
