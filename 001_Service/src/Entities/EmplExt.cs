/*
 * Holds an employee's extra details under the same document numbers and employee number as
 * EmplBase: card and series numbers with optional given and expiration dates, phone, email and two
 * addresses.
 */
using System;

namespace QuataVik.Enterpise.Service.Entities
{
    public class EmplExt
    {
        public int EmployeeDocIsn { get; set; }
        public int CadresDocISn { get; set; }
        public string EmplyeeNumber { get; set; }
        public string SocialCardNumber { get; set; }
        public string SeriesNumber { get; set; }
        public DateTime? GivenDate { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public string PhoneNumber { get; set; }
        public string Email { get; set; }
        public string RegistrationAddress { get; set; }
        public string ResidenceAddress { get; set; }
    }
}
