/*
 * Builds the API employee model from the base and extended employee records, plus three lookups
 * that turn the department, position and profession codes into display names. The request culture
 * chooses between the Armenian fields and the E-prefixed fields for both the names and the lookup
 * texts. A missing base record throws. A missing lookup entry only leaves the matching name
 * property unset.
 */
using QuataVik.Enterpise.Service.Entities;
using QuataVik.Enterpise.Service.Entities.Enums;
using QuataVik.Enterpise.Service.Managers;
using QuataVik.Enterpise.Service.Model;
using QuataVik.Enterpise.Service.Utils;
using System;
using System.Threading.Tasks;

namespace QuataVik.Enterpise.Service.Managers
{
    public class EmployeeManager
    {
        private WagesDBService wagesDBService;

        public EmployeeManager(WagesDBService wagesDBService)
        {
            this.wagesDBService = wagesDBService;
        }
        public async Task<Model.Employee> GetAsync(string employeeNumber)
        {
            var emplbase = await wagesDBService.EmployeeRepository.GetEmplBaseAsync(employeeNumber);
            if (emplbase == null)
            {
                throw new RESTException(EnterpiseResources.EmployeeNull(wagesDBService.Resources, employeeNumber));
            }
            var emplext = await wagesDBService.EmployeeRepository.GetEmplExtAsync(employeeNumber);
            var employee = new Model.Employee();
            // Any culture other than Armenian falls back to the E-prefixed fields.
            var Lang = wagesDBService.RequestCulture();
            // The codes are trimmed before the lookups, but the model below keeps the untrimmed
            // Department, Position and Profession values.
            var felDepartm = await wagesDBService.FolderRepository.FolderElPropAsync("Departm", emplbase.GenDepartment.Trim());
            var felPosit = await wagesDBService.FolderRepository.FolderElPropAsync("WgPosit", emplbase.Position.Trim());
            var treel = await wagesDBService.TreeElementRepository.TreeElPropAsync("WgSpcl", emplbase.Profession.Trim());

            employee.EmployeeNumber = employeeNumber;
            employee.LastName = Lang == Language.Armenian ? emplbase.LastName : emplbase.ELastName;
            employee.FirstName = Lang == Language.Armenian ? emplbase.FirstName : emplbase.EFirstName;
            employee.Patronymic = Lang == Language.Armenian ? emplbase.Patronymic : emplbase.EPatronymic;
            employee.Department = emplbase.GenDepartment;
            employee.Position = emplbase.Position;
            employee.RecruitmentDate = emplbase.RecruitmentDate;
            employee.DismissDate = emplbase.DismissDate;
            employee.Profession = emplbase.Profession;
            employee.Photo = emplbase.Photo;
            if(felDepartm != null)
            {
                // Com is used for Armenian and ECom for every other culture, and the chosen text
                // is trimmed before it is stored.
                employee.DepartmentName = Lang == Language.Armenian ? felDepartm.Com.Trim() : felDepartm.ECom.Trim();
            }
            if (felPosit != null)
            {
                employee.PositionName = Lang == Language.Armenian ? felPosit.Com.Trim() : felPosit.ECom.Trim();
            }
            if (treel != null)
            {
                // Only the Armenian profession text goes through ToArmenianUnicode. The folder
                // lookup texts above and the ECom text are only trimmed.
                employee.ProfessionName = Lang == Language.Armenian ? treel.Com.Trim().ToArmenianUnicode() : treel.ECom.Trim();
            }
            // Document and contact details come from the extended record, except the bank account,
            // which is read from the base record.
            employee.Documents.SeriesNumber = emplext.SeriesNumber;
            employee.Documents.SocialCardNumber = emplext.SocialCardNumber;
            employee.Documents.GivenDate = emplext.GivenDate;
            employee.Documents.ExpirationDate = emplext.ExpirationDate;
            employee.Contacts.PhoneNumber = emplext.PhoneNumber;
            employee.Contacts.Email = emplext.Email;
            employee.Contacts.RegistrationAddress = emplext.RegistrationAddress;
            employee.Contacts.ResidenceAddress = emplext.ResidenceAddress;
            employee.Contacts.BankAccount = emplbase.BankAccount;
            return employee;
        }
    }
}
