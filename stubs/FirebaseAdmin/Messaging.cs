// Stand-in for FirebaseAdmin.Messaging: sent messages are kept in Sent, not delivered.
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace FirebaseAdmin.Messaging
{
    public sealed class Notification
    {
        public string Title { get; set; }
        public string Body { get; set; }
    }

    public sealed class Message
    {
        public Notification Notification { get; set; }
        public string Token { get; set; }
    }

    public sealed class FirebaseMessaging
    {
        private static readonly FirebaseMessaging instance = new FirebaseMessaging();

        public ConcurrentQueue<Message> Sent { get; } = new ConcurrentQueue<Message>();

        public static FirebaseMessaging DefaultInstance
        {
            get
            {
                if (FirebaseApp.DefaultInstance == null)
                {
                    throw new InvalidOperationException("FirebaseApp.Create has not been called.");
                }
                return instance;
            }
        }

        /// <summary>
        /// Unlike the real SendAsync, which delivers through Firebase Cloud Messaging, this stub
        /// queues the message in Sent and returns a made-up message name.
        /// </summary>
        public Task<string> SendAsync(Message message)
        {
            if (message == null || string.IsNullOrEmpty(message.Token))
            {
                throw new ArgumentException("The message must name a registration token.");
            }
            Sent.Enqueue(message);
            return Task.FromResult("projects/local/messages/" + Sent.Count);
        }
    }
}
