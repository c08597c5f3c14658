/*
 * Carries client credentials, a mobile number, a PIN and the request time for one SMS request.
 */
using System;

namespace QuataVik.Enterpise.Service.Entities
{
    public class EnterpriseSMSRequest
    {
        public string ClientID { get; set; }
        public string ClientSecret { get; set; }
        public string MobileNumber { get; set; }
        public string PIN { get; set; }
        public DateTime RequestDate { get; set; }
    }
}
