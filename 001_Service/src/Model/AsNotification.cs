/*
 * Holds a notification for a user named by UserName, with title, body, system name, date and a
 * Seen flag.
 */
using System;

namespace QuataVik.Enterpise.Service.Model
{
    public class AsNotification
    {
        public int Id { get; set; }
        public string UserName { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
        public DateTime Date { get; set; }
        public bool Seen { get; set; }
        public string System { get; set; }

        public AsNotification()
        {
        }

        /// <summary>
        /// Date is stamped with local time, while Id and Seen keep their defaults of 0 and false.
        /// </summary>
        public AsNotification(string userName, string title, string body, string system)
        {
            UserName = userName;
            Title = title;
            Body = body;
            System = system;
            Date = DateTime.Now;
        }
    }
}
