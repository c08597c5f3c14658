/*
 * Holds an employee's main record: document numbers, employee number, names in two sets,
 * department, position, recruitment and dismissal dates, bank account and photo.
 */
using System;

namespace QuataVik.Enterpise.Service.Entities
{
    public class EmplBase
    {
        public int EmployeeDocIsn { get; set; }
        public int CadresDocISn { get; set; }
        public string EmplyeeNumber { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string Patronymic { get; set; }
        public string ELastName { get; set; }
        public string EFirstName { get; set; }
        public string EPatronymic { get; set; }
        public string GenDepartment { get; set; }
        public string Position { get; set; }
        public DateTime RecruitmentDate { get; set; }
        public DateTime? DismissDate { get; set; }
        public string Profession { get; set; }
        public string BankAccount { get; set; }
        public byte[] Photo { get; set; }

        public string Name
        {
            // Joins the three parts with single spaces and trims only the ends; null parts print
            // as empty, so LastName "A", FirstName null and Patronymic "C" give "A  C" with two
            // inner spaces.
            get { return $"{LastName} {FirstName} {Patronymic}".Trim(); }
        }
    }
}
