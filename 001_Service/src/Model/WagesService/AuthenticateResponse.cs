/*
 * Holds the token the wages service returns on authentication.
 */
namespace QuataVik.Enterpise.Service.Model.WagesService
{
    public class AuthenticateResponse
    {
        public string Token { get; set; }
    }
}
