/*
 * Stores and delivers mobile push notifications for users kept in the As4xMaster MobileUsers and
 * MobileNotifications tables. SendPushNotification checks its input, picks a system code from the
 * concrete type of the injected database service, reads the user's Firebase token, sends the
 * message through Firebase Cloud Messaging and then records it. GetNotifications reads the records
 * back through the nested converter, which turns the stored text back into Unicode. GetUnreadCount
 * and MakeNotificationsSeen both work on the Seen flag. Every command runs on the one connection
 * held by the injected service.
 */
using QuataVik.Enterpise.Service.Model;
using QuataVik.Enterpise.Service.Utils;
using FirebaseAdmin.Messaging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Net;
using System.Threading.Tasks;

namespace QuataVik.Enterpise.Service.DAL
{
    public class PushNotificationRepository
    {
        /// <summary>
        /// Its concrete type selects the system code in SendPushNotification, and its Connection is
        /// assigned to every command in this class.
        /// </summary>
        private readonly SQLServerDBService dbService;
        public PushNotificationRepository(SQLServerDBService dBService)
        {
            dbService = dBService;
        }
        /// <summary>
        /// Because the token defaults to empty, calling this without a token overwrites the stored
        /// token with an empty string, which SendPushNotification then reports as "User or Token
        /// not found!".
        /// </summary>
        public async Task UpdateFirebaseToken(string username, string token = "")
        {
            // The name is upper-cased before the match, so the stored UserName values are compared
            // against the upper-case form.
            username = username.ToUpper();
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.Connection = dbService.Connection;
                cmd.CommandText = @"
                                  update As4xMaster.dbo.MobileUsers
                                  set FirebaseToken = @Token
                                  where UserName = @UserName";
                cmd.Parameters.AddWithValue("@UserName", username);
                cmd.Parameters.AddWithValue("@Token", token);
                await cmd.ExecuteNonQueryAsync();
            }
        }
        public async Task SendPushNotification(string username, string title, string body)
        {
            if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(title) || string.IsNullOrWhiteSpace(body))
            {
                throw new RESTException("All parameters are required", HttpStatusCode.PreconditionRequired);
            }
            AsNotification notification;
            // The system code is "2" for a DBService and "3" for a WagesDBService. Any other
            // service type is refused with 403 before any query runs.
            if (dbService is DBService)
            {
                notification = new AsNotification(username.ToUpper(), title, body, "2");
            }
            else if(dbService is WagesDBService)
            {
                notification = new AsNotification(username.ToUpper(), title, body, "3");
            }
            else
            {
                throw new RESTException("", System.Net.HttpStatusCode.Forbidden);
            }

            // When no row matches, ExecuteScalarAsync yields null, the cast keeps null and the
            // check below rejects it. A NULL column comes back as DBNull, the string cast throws,
            // and the catch turns that into the same 412 error.
            string token="";
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.Connection = dbService.Connection;
                cmd.CommandText = @"
                                   select FirebaseToken
                                   from As4xMaster.dbo.MobileUsers
                                   where UserName = @UserName";
                cmd.Parameters.AddWithValue("@UserName", username);
                try
                {
                    token = (string)await cmd.ExecuteScalarAsync();
                }
                catch
                {
                    throw new RESTException("User or Token not found!", System.Net.HttpStatusCode.PreconditionFailed);
                }
            }
            if (string.IsNullOrWhiteSpace(token))
            {
                throw new RESTException("User or Token not found!", HttpStatusCode.PreconditionFailed);
            }
            // Sending comes first, so a Firebase failure leaves nothing stored. If the insert
            // fails after a successful send, the user has received a push that is not recorded.
            await SendToFirebase(token, notification);
            await StoreNotificationInDB(notification);
        }

        private async Task SendToFirebase(string token, AsNotification notification)
        {
            var fbNotification = new Notification()
            {
                Title = notification.Title,
                Body = notification.Body
            };
            var fbMessage = new Message()
            {
                Notification = fbNotification,
                Token = token
            };
            await FirebaseMessaging.DefaultInstance.SendAsync(fbMessage);
        }

        private async Task StoreNotificationInDB(AsNotification notification)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.Connection = dbService.Connection;
                // Only the date part of the server time is stored, and every new row starts with
                // Seen = 0 so that it counts as unread.
                cmd.CommandText = @"
                                   insert into As4xMaster.dbo.MobileNotifications(UserName, Title, Body, [Date], Seen, [System])
                                   values (@UserName, @Title, @Body, convert(date, getdate()), 0, @System)";
                cmd.Parameters.AddWithValue("@UserName", notification.UserName);
                // Title and body are stored through ToArmenianANSI. NotificationConverter.GetRow
                // applies ToArmenianUnicode when reading, so writes and reads must keep using this
                // pair.
                cmd.Parameters.AddWithValue("@Title", notification.Title.ToArmenianANSI());
                cmd.Parameters.AddWithValue("@Body", notification.Body.ToArmenianANSI());
                cmd.Parameters.AddWithValue("@System", notification.System);
                await cmd.ExecuteNonQueryAsync();
            }
        }

        /// <summary>
        /// Returns every notification of the user, read or not, in whatever order the server
        /// returns them. The name is passed as given, without upper-casing.
        /// </summary>
        public async Task<List<AsNotification>> GetNotifications(string username)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.Connection = dbService.Connection;
                cmd.CommandText = @"select Id, UserName, Title, Body, [Date], Seen, [System]
                                    from As4xMaster.dbo.MobileNotifications
                                    where UserName = @Username";
                cmd.Parameters.AddWithValue("@Username", username);
                var res = await cmd.ExecuteListAsync(new NotificationConverter(), CommandBehavior.Default);
                return res;
            }
        }

        public async Task<int> GetUnreadCount(string username)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.Connection = dbService.Connection;
                cmd.CommandText = @"select count(*)
                                    from As4xMaster.dbo.MobileNotifications
                                    where UserName = @Username and Seen = 0";
                cmd.Parameters.AddWithValue("@Username", username);
                // count(*) always returns an int, so the cast holds, and a user with no unread
                // rows gets 0.
                int res = (int)await cmd.ExecuteScalarAsync();
                return res;
            }
        }

        /// <summary>
        /// The ids argument is one delimited string that asf_Split_to_table splits with its default
        /// separator. Rows are matched by Id alone, whatever user they belong to.
        /// </summary>
        public async Task MakeNotificationsSeen(string ids)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.Connection = dbService.Connection;
                cmd.CommandText = @"update As4xMaster.dbo.MobileNotifications
                                    set Seen = 1
                                    where Id in (select item from asf_Split_to_table(@ids, default))";
                cmd.Parameters.AddWithValue("@ids", ids);
                await cmd.ExecuteNonQueryAsync();
            }
        }

        /// <summary>
        /// Used by ExecuteListAsync. Bind resolves column positions once for a reader, and GetRow
        /// then reads each row by position instead of looking columns up by name.
        /// </summary>
        private class NotificationConverter : RowConverter<AsNotification>
        {
            private int IdOrdinal;
            private int UserNameOrdinal;
            private int TitleOrdinal;
            private int BodyOrdinal;
            private int DateOrdinal;
            private int SeenOrdinal;
            private int SystemOrdinal;

            /// <summary>
            /// GetRow relies on these ordinals and on Reader, so Bind must run for the current
            /// reader before any row is read. A missing column name makes GetOrdinal throw here.
            /// </summary>
            public override void Bind(SqlDataReader reader)
            {
                Reader = reader;
                IdOrdinal = reader.GetOrdinal("Id");
                UserNameOrdinal = reader.GetOrdinal("UserName");
                TitleOrdinal = reader.GetOrdinal("Title");
                BodyOrdinal = reader.GetOrdinal("Body");
                DateOrdinal = reader.GetOrdinal("Date");
                SeenOrdinal = reader.GetOrdinal("Seen");
                SystemOrdinal = reader.GetOrdinal("System");
            }

            public override AsNotification GetRow()
            {
                // Title and Body are converted back from the stored encoding. Seen is read as a
                // boolean, matching the 0 and 1 values written by StoreNotificationInDB and
                // MakeNotificationsSeen.
                AsNotification notification = new AsNotification()
                {
                    Id = Reader.GetInt32(IdOrdinal),
                    UserName = Reader.GetString(UserNameOrdinal),
                    Title = Reader.GetString(TitleOrdinal).ToArmenianUnicode(),
                    Body = Reader.GetString(BodyOrdinal).ToArmenianUnicode(),
                    Date = TimeZoneInfo.ConvertTime( Reader.GetDateTime(DateOrdinal), TimeZoneInfo.Local),
                    Seen = Reader.GetBoolean(SeenOrdinal),
                    System = Reader.GetString(SystemOrdinal)
                };
                return notification;
            }
        }
    }
}
