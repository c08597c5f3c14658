/*
 * Handles PIN-based password setup for users in the MobileUsers table. RequestPIN looks up the
 * user's phone and normalizes it, then reuses a still-valid PIN or draws a new four-digit one. It
 * starts the SMS send on a background task, stores the PIN with a two-minute expiry and returns a
 * masked number. CheckPin then confirms an unexpired username/PIN match, and SetPassword stores
 * the password hash while clearing the PIN in the same update. User names are upper-cased before
 * every query so lookups ignore the caller's casing.
 */
using System;
using System.Net;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using QuataVik.Enterpise.Service.Entities;
using QuataVik.Enterpise.Service.Model;
using QuataVik.Enterpise.Service.Utils;

namespace QuataVik.Enterpise.Service.DAL
{
    public class PasswordSetRepositary
    {
        private readonly WagesDBService wagesDBService;

        public PasswordSetRepositary(WagesDBService wagesDBService)
        {
            this.wagesDBService = wagesDBService;
        }

        public async Task<string> RequestPIN(string userName)
        {
            userName = userName.ToUpper();
            string phoneNumber;
            string pin;
            DateTime? expiration;
            using (var cmd = new System.Data.SqlClient.SqlCommand())
            {
                cmd.Connection = wagesDBService.Connection;
                cmd.CommandText = @"
                select top 1 PhoneNumber, PIN, PINExpiration
                from As4xMaster.dbo.MobileUsers
                where UserName = @UserName";
                cmd.Parameters.AddWithValue("@UserName", userName);
                // Only the first matching row is read; an unknown user or a blank phone number
                // stops the request before any PIN is generated or stored.
                using(var reader = await cmd.ExecuteReaderAsync())
                {
                    bool read = await reader.ReadAsync();
                    if (read)
                    {
                        phoneNumber = reader.GetString(reader.GetOrdinal("PhoneNumber"));
                        if (string.IsNullOrWhiteSpace(phoneNumber))
                        {
                            throw new RESTException("Phone number is not defined.", HttpStatusCode.PreconditionRequired);
                        }
                        var pinIndex = reader.GetOrdinal("PIN");
                        var expirationIndex = reader.GetOrdinal("PINExpiration");
                        // PIN and expiry are null for a user with no pending request; GeneratePIN
                        // treats either as a reason to draw a new PIN.
                        pin = reader.IsDBNull(pinIndex) ? null : reader.GetString(pinIndex);
                        expiration = reader.IsDBNull(expirationIndex) ? null : new DateTime?(reader.GetDateTime(expirationIndex));
                    }
                    else
                    {
                        throw new RESTException("Invalid username", HttpStatusCode.PreconditionFailed);
                    }
                    // The reader is closed before StorePINInDB runs its update on the same
                    // connection, since a SqlConnection without multiple active result sets cannot
                    // run another command while a reader is open.
                    await reader.CloseAsync();
                }
                NormalizePhoneNumber(ref phoneNumber);
                GeneratePIN(ref pin, expiration);
                SendPIN(userName, phoneNumber, pin);
                return MaskPhoneNumber(phoneNumber);
            }
        }

        public async Task CheckPin(string username, string pin)
        {
            username = username.ToUpper();
            using (var cmd = new System.Data.SqlClient.SqlCommand())
            {
                cmd.Connection = wagesDBService.Connection;
                cmd.CommandText = @"
                select PhoneNumber, PINExpiration
                from As4xMaster.dbo.MobileUsers
                where UserName = @UserName
                and PIN = @PIN";
                cmd.Parameters.AddWithValue("@PIN", pin);
                cmd.Parameters.AddWithValue("@UserName", username);
                using(var reader = await cmd.ExecuteReaderAsync())
                {
                    // A missing user/PIN pair gets the same message as an expired PIN.
                    var Read = await reader.ReadAsync();
                    if (!Read)
                    {
                        throw new RESTException("Invalid or outdated pin", HttpStatusCode.PreconditionFailed);
                    }
                    var dbNumber = reader.GetString(reader.GetOrdinal("PhoneNumber"));
                    var expiration = new DateTime?(reader.GetDateTime(reader.GetOrdinal("PINExpiration")));
                    // A blank phone number or an expiry already past rejects the PIN; an expiry
                    // equal to now still passes.
                    if (string.IsNullOrWhiteSpace(dbNumber) || !(expiration >= DateTime.Now))
                    {
                        throw new RESTException("Invalid or outdated pin", HttpStatusCode.PreconditionFailed);
                    }
                }
            }
        }

        public async Task SetPassword(PasswordSetModel passwordSetModel)
        {
            using (var cmd = new System.Data.SqlClient.SqlCommand())
            {
                cmd.Connection = wagesDBService.Connection;
                // Matching on PIN as well as user changes the password only while that PIN is
                // stored, and clearing PIN and expiry makes it single-use.
                cmd.CommandText = @"
                update As4xMaster.dbo.MobileUsers
                    set Password = @Password,
                        PIN = null,
                        PINExpiration = null
                where UserName = @UserName
                and PIN = @PIN";
                // The WHERE clause uses the upper-cased name, while the hash below receives the
                // name exactly as sent.
                cmd.Parameters.AddWithValue("@UserName", passwordSetModel.UserName.ToUpper());
                cmd.Parameters.AddWithValue("@PIN", passwordSetModel.PIN);
                cmd.Parameters.AddWithValue("@Password", wagesDBService.UtilRepository.GetMobilePasswordHash(passwordSetModel.UserName, passwordSetModel.Password));
                await cmd.ExecuteNonQueryAsync();
            }
        }

        private void GeneratePIN(ref string oldPin, DateTime? expiration)
        {
            // A new PIN is drawn only when there is none, no expiry, or the expiry has passed;
            // otherwise the same PIN is resent, and StorePINInDB gives it a fresh two-minute
            // window.
            if (string.IsNullOrWhiteSpace(oldPin) || !expiration.HasValue || !(expiration >= DateTime.Now))
            {
                // GetInt32's upper bound is exclusive, so values run from 0 to 9998; D4 pads to
                // four digits, e.g. 42 becomes "0042".
                oldPin = RandomNumberGenerator.GetInt32(0, 9999).ToString("D4");
            }
        }

        private string MaskPhoneNumber(string phoneNumber)
        {
            // Only the last two digits are shown behind a fixed prefix, e.g. "+37412345678"
            // becomes "+374 ** ** ** 78"; the number must already be normalized.
            return "+374 ** ** ** " + phoneNumber.Substring(phoneNumber.Length - 2, 2);
        }

        private void NormalizePhoneNumber(ref string phoneNumber)
        {
            var numberSeparator = new Regex(@"[-,_() ]");
            phoneNumber = numberSeparator.Replace(phoneNumber, string.Empty);
            var length = phoneNumber.Length;
            // After separators are stripped, length picks the format: 11 gets a leading plus, 8
            // gets "+374", 9 drops its first character and then gets "+374", and 12 is kept as is.
            // Example: "(012) 34-56-78" strips to "012345678", length 9, giving "+37412345678".
            switch(length)
            {
                case 11:
                    phoneNumber = "+" + phoneNumber;
                    break;
                case 8:
                    phoneNumber = "+374" + phoneNumber;
                    break;
                case 9:
                    phoneNumber = "+374" + phoneNumber.Substring(1, phoneNumber.Length - 1);
                    break;
                case 12:
                    break;
                default:
                    throw new RESTException("Unrecognized phone number format", HttpStatusCode.UnprocessableEntity);
            }
        }

        private void SendPIN(string username, string mobileNumber, string pin)
        {            
            var request = new EnterpriseSMSRequest
            {
                ClientID = "",
                ClientSecret = "",
                MobileNumber = mobileNumber,
                PIN = pin,
                RequestDate = DateTime.Now
            };
            var azure = new AzureClient();
            // The send task is not awaited, so the PIN is stored without waiting for the send to
            // complete.
            var task = System.Threading.Tasks.Task.Run(() => azure.SendToAzure(request));
            StorePINInDB(username, pin, request.RequestDate);
        }

        private void StorePINInDB(string username, string pin, DateTime requestDate)
        {
            using (var cmd = new System.Data.SqlClient.SqlCommand())
            {
                cmd.Connection = wagesDBService.Connection;
                cmd.CommandText = @"
                update As4xMaster.dbo.MobileUsers
                    set PIN = @pin,
                        PINExpiration = @expiration
                where UserName = @UserName";
                cmd.Parameters.AddWithValue("@UserName", username);
                cmd.Parameters.AddWithValue("@pin", pin);
                // The expiry is two minutes after the request timestamp, and CheckPin compares
                // against it.
                cmd.Parameters.AddWithValue("@expiration", requestDate.AddMinutes(2));
                cmd.ExecuteNonQuery();
            }
        }
    }
}
