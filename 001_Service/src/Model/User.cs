/*
 * Holds a user's id, user name, full name, employee number and e-mail, plus separate
 * EnterpriseSUID and WagesSUID values.
 */
namespace QuataVik.Enterpise.Service.Model
{
    public class User
    {
        public int ID { get; set; }
        public string UserName { get; set; }
        public string FullName { get; set; }
        public short EnterpriseSUID { get; set; }
        public short WagesSUID { get; set; }
        public string EmployeeNumber { get; set; }
        public string Email { get; set; }
    }
}
