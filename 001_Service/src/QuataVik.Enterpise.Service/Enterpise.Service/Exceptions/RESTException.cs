/*
 * Exception that carries an HTTP status code and an application error code alongside its message.
 * The constructor picks the defaults: a bare or message-only exception is Forbidden with an empty
 * code, and a message plus code is InternalServerError.
 */
using System;
using System.Net;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace QuataVik.Enterpise.Service
{
    public class RESTException : Exception
    {
        public string Code { get; set; }
        public HttpStatusCode StatusCode { get; set; }

        public RESTException() : base()
        {
            Code = string.Empty;
            StatusCode = HttpStatusCode.Forbidden;
        }

        public RESTException(string message) : base(message)
        {
            Code = string.Empty;
            StatusCode = HttpStatusCode.Forbidden;
        }

        public RESTException(string message, string code) : base(message)
        {
            Code = code;
            StatusCode = HttpStatusCode.InternalServerError;
        }

        /// <summary>
        /// Code is left null here, while the other message-based constructors set it to an empty
        /// string.
        /// </summary>
        public RESTException(string message, HttpStatusCode statusCode) : base(message)
        {
            StatusCode = statusCode;
        }

        public RESTException(string message, HttpStatusCode statusCode, string code) : base(message)
        {
            Code = code;
            StatusCode = statusCode;
        }

        /// <summary>
        /// StatusCode keeps the enum default of 0, which is not a named HttpStatusCode value.
        /// </summary>
        public RESTException(string message, Exception inner) : base(message, inner)
        {
            Code = string.Empty;
        }

        /// <summary>
        /// Only Code is written and read back during serialization, so StatusCode is not carried in
        /// the serialized data.
        /// </summary>
        public RESTException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            Code = info.GetString("Code");
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            info.AddValue("Code", Code);
            base.GetObjectData(info, context);
        }

    }
}
