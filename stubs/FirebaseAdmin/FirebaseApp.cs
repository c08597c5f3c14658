// Stand-in for the Firebase Admin SDK (FirebaseAdmin), which NuGet does not serve here:
// only the members that QuataVik.Enterpise.Service calls. No message leaves the machine.
using System;

namespace FirebaseAdmin
{
    public sealed class AppOptions
    {
        public Google.Apis.Auth.OAuth2.GoogleCredential Credential { get; set; }
    }

    public sealed class FirebaseApp
    {
        private static FirebaseApp defaultInstance;

        public AppOptions Options { get; private set; }

        public static FirebaseApp DefaultInstance
        {
            get { return defaultInstance; }
        }

        public static FirebaseApp Create(AppOptions options)
        {
            if (options == null || options.Credential == null)
            {
                throw new ArgumentException("The options must hold a credential.");
            }
            defaultInstance = new FirebaseApp { Options = options };
            return defaultInstance;
        }
    }
}
