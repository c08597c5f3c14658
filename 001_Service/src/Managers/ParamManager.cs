/*
 * Reads system-wide and per-user settings from the parameter repository and turns each into a
 * typed value. Every method makes one call by a fixed parameter name, and only the e-mail lookup
 * passes a user id.
 */
using System;
using System.Threading.Tasks;
using QuataVik.Enterpise.Service.DAL;
using QuataVik.Enterpise.Service.Entities.Enums;

namespace QuataVik.Enterpise.Service.Managers
{
    /// <summary>
    /// Параметры системы (PARAMS) и пользователей (USERPARAMS).
    /// </summary>
    public class ParamManager
    {
        private readonly SQLServerDBService DBService;

        public ParamManager(SQLServerDBService dBService)
        {
            DBService = dBService;
        }

        private ParamRepository ParamRepository
        {
            get { return DBService.ParamRepository; }
        }

        public async Task<string> UserEmailAddressAsync(short suid)
        {
            try
            {
                // Padding of the stored value is trimmed, and a RESTException gives an empty
                // address instead of reaching the caller.
                return (await ParamRepository.GetStringParamAsync("EMAILADDRESS", suid)).Trim();
            }
            catch (RESTException)
            {
                return string.Empty;
            }
        }

        public async Task<MailSendingMethod> MailSendingMethodAsync()
        {
            // A stored number with no enum member is cast through unchanged.
            return (MailSendingMethod)await ParamRepository.GetIntegerParamAsync("MAILSENDMETHOD");
        }

        public async Task<DateTime> GetShowCalcDataFromDateAsync()
        {
            // An unset bound widens the range: a missing start gives MinValue, and a missing end
            // below gives MaxValue.
            return await ParamRepository.GetDateParamAsync("SHOWCALCFROM") ?? DateTime.MinValue;
        }

        public async Task<DateTime> GetShowCalcDataToDateAsync()
        {
            return await ParamRepository.GetDateParamAsync("SHOWCALCTO") ?? DateTime.MaxValue;
        }
    }
}
