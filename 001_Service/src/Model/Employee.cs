/*
 * Holds the personnel record of one employee: number, three-part name, department, position and
 * profession each as code plus name, hire and dismissal dates, photo bytes, and nested groups for
 * documents and contacts.
 */
using System;

namespace QuataVik.Enterpise.Service.Model
{
    public class Employee
    {
        public string EmployeeNumber { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string Patronymic { get; set; }
        public string Department { get; set; }
        public string DepartmentName { get; set; }
        public string Position { get; set; }
        public string PositionName { get; set; }
        public string Profession { get; set; }
        public string ProfessionName { get; set; }
        public DateTime RecruitmentDate { get; set; }
        /// <summary>
        /// Null when no dismissal date is set.
        /// </summary>
        public DateTime? DismissDate { get; set; }
        public byte[] Photo { get; set; }
        /// <summary>
        /// Documents and Contacts start as empty objects, so callers can set their fields directly
        /// unless null is assigned.
        /// </summary>
        public EmployeeDocuments Documents { get; set; } = new EmployeeDocuments();
        public EmployeeContacts Contacts { get; set; } = new EmployeeContacts();

        public class EmployeeDocuments
        {
            public string SeriesNumber { get; set; }
            public string SocialCardNumber { get; set; }
            public DateTime? GivenDate { get; set; }
            public DateTime? ExpirationDate { get; set; }
        }

        public class EmployeeContacts
        {
            public string PhoneNumber { get; set; }
            public string Email { get; set; }
            public string RegistrationAddress { get; set; }
            public string ResidenceAddress { get; set; }
            public string BankAccount { get; set; }
        }
    }
}
