/*
 * Reads configuration values from PARAMS, or a per-user override from USERPARAMS, and returns them
 * as a string, date, integer, decimal or boolean. Every public getter goes through the
 * two-argument lookup, which reads the user table only when a UserID other than -1 is given. If
 * the user has no value, it falls back to the global one. A parameter found in neither table
 * raises a RESTException with a localized not-found message, while a value that does not parse
 * yields null or 0 instead.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;
using QuataVik.Enterpise.Service.Model;
using QuataVik.Enterpise.Service.Utils;

namespace QuataVik.Enterpise.Service.DAL
{
    public class ParamRepository
    {
        /// <summary>
        /// Supplies the connection for every query and the resources used to build the not-found
        /// message.
        /// </summary>
        private readonly SQLServerDBService _Service;

        public ParamRepository(SQLServerDBService service)
        {
            _Service = service;
        }

        /// <summary>
        /// ExecuteScalarAsync returns the first column of the first row, or null when no row
        /// matches; that null is passed on so callers can tell a missing parameter from an empty
        /// one, while a stored DBNull turns into an empty string.
        /// </summary>
        private async Task<string> GetParamValueAsync(string ParID)
        {
            using (var cmd = new SqlCommand())
            {
                cmd.Connection = _Service.Connection;
                cmd.CommandText = "SELECT fVALUE FROM PARAMS WHERE fPARID = @PARAMID";
                cmd.Parameters.Add("@PARAMID", SqlDbType.Char, 20).Value = ParID;
                var result = await cmd.ExecuteScalarAsync();
                if (result == null)
                    return null;
                return result.ToString();
            }
        }

        private async Task<string> GetParamValueAsync(string ParID, Int16 UserID)
        {
            // -1 is the default in every public getter and means no user, so only the global table
            // is read.
            if (UserID == -1)
            {
                return await GetParamValueAsync(ParID);
            }
            else
            {
                using (var cmd =new SqlCommand())
                {
                    cmd.Connection = _Service.Connection;
                    cmd.CommandText = "SELECT fVALUE FROM USERPARAMS WHERE fPARID = @PARAMID AND fSUID = @USERID";
                    cmd.Parameters.Add("@USERID", SqlDbType.SmallInt).Value = UserID;
                    cmd.Parameters.Add("@PARAMID", SqlDbType.Char, 20).Value = ParID;
                    var result = await cmd.ExecuteScalarAsync();
                    // No user-specific row exists, so the global value is used; an override only
                    // needs to exist for users whose value differs.
                    if (result == null)
                    {
                        return await GetParamValueAsync(ParID);
                    }
                    return result.ToString();
                }
            }
        }

        public async Task<string> GetStringParamAsync(string ParID, Int16 UserID= -1)
        {
            var result = await GetParamValueAsync(ParID, UserID);
            if (result == null)
                throw new RESTException(string.Format(EnterpiseResources.ParameterNotFound(_Service.Resources), ParID));
            return result.ToString();
        }

        public async Task<DateTime?> GetDateParamAsync(string ParID, Int16 UserID = -1)
        {
            var result = (await GetParamValueAsync(ParID, UserID));
            if (result == null)
                throw new RESTException(string.Format(EnterpiseResources.ParameterNotFound(_Service.Resources), ParID));
            string res = result.ToString().Trim();
            // Both an all-zero and a blank value mean no date and return null; anything else is
            // handed to YYYYMMDDToDate as an eight-digit year-month-day string.
            if (res != "00000000" && !string.IsNullOrEmpty(res))
            {
                return StringExtension.YYYYMMDDToDate(res);
            }
            return null;            
        }

        public async Task<int> GetIntegerParamAsync(string ParID, Int16 UserID = -1)
        {
            var result = (await GetParamValueAsync(ParID, UserID));
            if (result == null)
                throw new RESTException(string.Format(EnterpiseResources.ParameterNotFound(_Service.Resources), ParID));
            string res = result.ToString().Trim();
            // The value is trimmed first because the stored text may be padded; text that is not
            // an integer, such as "12.5" or "", returns 0 rather than throwing.
            if (int.TryParse(res, out int i))
            {
                return i;
            }
            return 0;
        }
        public async Task<decimal> GetDecimalParamAsync(string ParID, Int16 UserID = -1)
        {
            var result = (await GetParamValueAsync(ParID, UserID));
            if (result == null)
                throw new RESTException(string.Format(EnterpiseResources.ParameterNotFound(_Service.Resources), ParID));
            string res = result.ToString().Trim();
            // decimal.TryParse uses the current thread culture, so the accepted decimal separator
            // depends on it; unparseable text returns 0.
            if (decimal.TryParse(res, out decimal i))
            {
                return i;
            }
            return 0;                     
        }

        public async Task<bool> GetBoolParamAsync(string ParID, Int16 UserID = -1)
        {
            var result = (await GetParamValueAsync(ParID, UserID));
            if (result == null)
                throw new RESTException(string.Format(EnterpiseResources.ParameterNotFound(_Service.Resources), ParID));
            var strRes = result.ToString().Trim();
            // How the trimmed text maps to true or false is left entirely to the CBool extension.
            return strRes.CBool();
        }
    }
}
