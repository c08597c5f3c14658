using QuataVik.Enterpise.Service.Model;
using Dapper;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace QuataVik.Enterpise.Service.DAL
{
    public class UtilRepository
    {
        private readonly SQLServerDBService DBService;
        public UtilRepository(SQLServerDBService dBService)
        {
            DBService = dBService;
        }

        public string CreateToken(User user, IConfiguration Configuration)
        {
            var claims = new List<Claim>();
            claims.Add(new Claim("UserID", user.ID.ToString()));
            claims.Add(new Claim("UserName", user.UserName));
            claims.Add(new Claim("FullName", user.FullName));
            claims.Add(new Claim("EnterpriseSUID", user.EnterpriseSUID.ToString()));
            claims.Add(new Claim("WagesSUID", user.WagesSUID.ToString()));
            claims.Add(new Claim("EmployeeNumber", user.EmployeeNumber));
            claims.Add(new Claim("Email", user.Email));

            var securityKey = TokenService.SecurityKey(Configuration);
            var creds = new SigningCredentials(securityKey, SecurityAlgorithms.HmacSha256);
            string issuer = TokenService.Issuer(Configuration);

            var token = new JwtSecurityToken(
                    issuer,
                    issuer,
                    claims,
                    expires: DateTime.Now.AddHours(1),
                    signingCredentials: creds);

            return new JwtSecurityTokenHandler().WriteToken(token);
        }

        public string GetMobilePasswordHash(string user, string pass)
        {
            user = user.ToUpper();

            var salt = GenerateSalt(user);
            var iterations = 1000;
            var desiredKeyLength = 32; // 256 bits 

            var hasher = new Rfc2898DeriveBytes(pass, salt, iterations);
            return Convert.ToBase64String(hasher.GetBytes(desiredKeyLength));
        }

        private byte[] GenerateSalt(string user)
        {
            var saltLen = 8;
            if (user.Length > saltLen)
                saltLen = user.Length;

            var saltRaw = new byte[saltLen];
            for (byte i = 0; i < saltLen; i++)
            {
                if (i < user.Length)
                    saltRaw[i] = Convert.ToByte(user[i]);
                else
                    saltRaw[i] = i;
            }

            return saltRaw;
        }

        public async Task SendDBMailAsync(string profileName,
            string recipients,
            string copyRecipients,
            string blindCopyRecipients,
            string subject,
            string body,
            string bodyFormat,
            string importance,
            string sensitivity,
            string fileAttachments)
        {
            string cmdText = "msdb.dbo.sp_send_dbmail";

            DynamicParameters parameters = new DynamicParameters();

            if (!string.IsNullOrWhiteSpace(profileName))
                parameters.Add("@profile_name", profileName);  /*The name of the database mail profile to use to send the message. @profile_name is sysname, with a default of NULL. If @profile_name is not specified, sp_send_dbmail uses the default private profile for the current user. If no default private profile exists for the current user and a public default profile exists, the public profile is used. If a public default profile or a private default profile does not exist, the global default profile is used. If the msdb database was upgraded from SQL Server 2005, the names of fully public database mail profiles are appended with (Public Profile) to indicate the type of profile.*/

            if (!string.IsNullOrWhiteSpace(recipients))
                parameters.Add("@recipients", recipients); /*The recipients of the e-mail message. recipients is varchar(max), with a default of NULL. Specify the e-mail addresses separated by semicolons. At least one of @recipients, @copy_recipients, or @blind_copy_recipients must be specified.*/

            if (!string.IsNullOrWhiteSpace(copyRecipients))
                parameters.Add("@copy_recipients", copyRecipients); /*The carbon copy (Cc) recipients of the e-mail message. @copy_recipients is varchar(max), with a default of NULL. Specify the e-mail addresses separated by semicolons. At least one of the @recipients, @copy_recipients, or @blind_copy_recipients parameters must be specified.*/

            if (!string.IsNullOrWhiteSpace(blindCopyRecipients))
                parameters.Add("@blind_copy_recipients", blindCopyRecipients); /*The blind carbon copy (Bcc) recipients of the e-mail message. @blind_copy_recipients is varchar(max), with a default of NULL. Specify the e-mail addresses separated by semicolons. At least one of the @recipients, @copy_recipients, or @blind_copy_recipients parameters must be specified.*/

            if (!string.IsNullOrWhiteSpace(subject))
                parameters.Add("@subject", subject); /*The subject of the e-mail message. @subject is nvarchar(255), with a default of NULL. The parameter must be specified if @query is specified. @query can return a value for the subject through a SELECT statement.*/

            if (!string.IsNullOrWhiteSpace(body))
                parameters.Add("@body", body); /*The body of the e-mail message. @body is nvarchar(max), with a default of NULL. If @body_format is 'HTML', specify HTML tags in the @body parameter.*/

            if (!string.IsNullOrWhiteSpace(bodyFormat))
                parameters.Add("@body_format", bodyFormat); /*Specifies the format of the e-mail. @body_format is varchar(20), with a default of NULL.*/

            if (!string.IsNullOrWhiteSpace(importance))
                parameters.Add("@importance", importance); /*Sets the IMPORTANCE property of the e-mail. @importance is varchar(6), with a default of NORMAL. @importance can have a value of either HIGH, LOW, or NORMAL.*/

            if (!string.IsNullOrWhiteSpace(sensitivity))
                parameters.Add("@sensitivity", sensitivity); /*Sets the SENSITIVITY property of the e-mail. @sensitivity is varchar(12), with a default of NORMAL. @sensitivity can have a value of NORMAL, PERSONAL, PRIVATE, or CONFIDENTIAL.*/

            if (!string.IsNullOrWhiteSpace(fileAttachments))
                parameters.Add("@file_attachments", fileAttachments); /*A semicolon-delimited list of file names to attach to the e-mail message. @file_attachments is nvarchar(max), with a default of NULL. These files must exist, or an e-mail error occurs. You can specify an absolute or relative path for each attachment, but be careful, relative paths might not work correctly.If relative paths are used to specify the attachments to be sent, by default the location is relative to the following log file directory for SQL Server: <drive>:\Program Files\Microsoft SQL Server\MSSQL*.<instance name>\MSSQL\LOG.In SQL Server, the path is similar to the following: C:\Program Files\MSSQL*.MSSQLSERVER\MSSQL\LOG.The number of files that can be attached to an e-mail message is limited to 1,024 files. The combined size of the attachments is limited to MAX_FILE_SIZE, which is configured by using sp_configure.The combined size of attachments that are sent by mail are cumulative over the month. The current size is stored in sysmail_principalprofile.The total size of attachments that can be sent under a profile and principal is unlimited if the principal is a member of the sysadmin fixed server role.If the principal is not a member of sysadmin, after the size is exceeded the system stored procedure no longer sends requests to the Database Mail component Service Broker.*/

            await DBService.Connection.ExecuteAsync(cmdText, parameters, commandType: System.Data.CommandType.StoredProcedure);

        }
    }
}
