/*
 * Holds the user name, PIN and password for setting a password.
 */
namespace QuataVik.Enterpise.Service.Model
{
    public class PasswordSetModel
    {
        public string UserName { get; set; }
        public string PIN { get; set; }
        public string Password { get; set; }
    }
}
