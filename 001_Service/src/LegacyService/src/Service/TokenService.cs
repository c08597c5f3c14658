/*
 * Validates a request's bearer JWT and exposes its claims as properties for the rest of the
 * request. ValidateToken(HttpRequest) reads the Authorization header and strips an optional
 * "bearer " prefix. It then checks signature, issuer, audience and lifetime, and copies known
 * claims into the properties, which keep their defaults until that call succeeds. The signing key
 * and issuer are read from configuration once per process and cached in static fields. The nested
 * operation filter adds a 401 response and the Authorization security requirement to Swagger
 * operations marked with TokenAuthorizationAttribute.
 */
using QuataVik.Enterpise.Service.Helpers;
using QuataVik.Enterpise.Service.Model;
using QuataVik.Enterpise.Service.Utils;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.IdentityModel.Tokens;
using Microsoft.OpenApi.Any;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net;
using System.Security.Claims;
using System.Text;

namespace QuataVik.Enterpise.Service
{
    public class TokenService
    {
        private string username;
        public IStringLocalizer<Resources> Resources { get; private set; }
        public IConfiguration Configuration { get; private set; }
        public int UserID { get; private set; }
        /// <summary>
        /// An unset name reads as an empty string, and a set name comes back upper-cased, so "abc"
        /// from the token reads as "ABC".
        /// </summary>
        public string UserName { get { if (username == null) return ""; return username.ToUpper(); } private set { username = value; } }
        public string FullName { get; private set; }
        public short EnterpriseSUID { get; private set; }
		public short WagesSUID { get; private set; }
		public string EmployeeNumber { get; private set; }
		public string Email { get; private set; }

        /// <summary>
        /// Filled on first use and shared by all instances for the life of the process, so a later
        /// change to Token:Key or Token:Issuer is not picked up.
        /// </summary>
        static SymmetricSecurityKey _SecurityKey;
        static string _Issuer;

        public static SymmetricSecurityKey SecurityKey(IConfiguration Configuration)
        {
            if (_SecurityKey == null)
            {
                // The key bytes are the UTF-8 encoding of Token:Key. A missing key fails here, on
                // the first validation, rather than at startup.
                _SecurityKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(Configuration["Token:Key"]));
            }
            return _SecurityKey;
        }

        public static string Issuer(IConfiguration Configuration)
        {
            if (_Issuer == null)
            {
                _Issuer = Configuration["Token:Issuer"];
            }
            return _Issuer;
        }


        public TokenService(IStringLocalizer<Resources> Resources, IConfiguration configuration)
        {
            this.Resources = Resources;
            this.Configuration = configuration;
        }

        public void ValidateToken(string token)
        {
            // A missing header arrives here as null and is rejected with 401 before any parsing.
            if (String.IsNullOrWhiteSpace(token))
                throw new RESTException("Unauthorized", HttpStatusCode.Unauthorized);
            // The prefix is matched in any letter case, so "Bearer x" and "BEARER x" both leave
            // "x". A token without the prefix is used as is.
            if (token.StartsWith("bearer ", StringComparison.InvariantCultureIgnoreCase))
            {
                token = token.Substring("bearer ".Length);
            }

            string issuer = TokenService.Issuer(Configuration);
            // The issuer value is also the only valid audience. Zero clock skew rejects a token
            // the moment it expires.
            TokenValidationParameters validationParameters = new TokenValidationParameters
            {
                ValidIssuer = issuer,
                ValidAudience = issuer,
                ValidateLifetime = true,
                ClockSkew = TimeSpan.Zero,
                IssuerSigningKey = SecurityKey(this.Configuration)
            };

            JwtSecurityTokenHandler handler = new JwtSecurityTokenHandler();

            JwtSecurityToken securityToken = null;
            try
            {
                var claimsPrincipal = handler.ValidateToken(token, validationParameters, out var SecurityToken);
                securityToken = (JwtSecurityToken)SecurityToken;
            }
            catch (SecurityTokenExpiredException)
            {
                // Expiry is rethrown unchanged, so it reaches the caller as
                // SecurityTokenExpiredException rather than as the generic 401 RESTException used
                // for every other failure.
                throw;
            }
            catch (Exception)
            {
                throw new RESTException("Unauthorized", HttpStatusCode.Unauthorized);
            }

            // Unknown claim types are ignored, and absent ones leave their property unchanged. A
            // non-numeric UserID, EnterpriseSUID or WagesSUID makes Parse throw, and an SUID above
            // 32767 overflows short.Parse.
            foreach (Claim claim in securityToken.Claims)
            {
                switch (claim.Type)
                {
                    case "UserID":
                        UserID = int.Parse(claim.Value);
                        break;
                    case "UserName":
                        UserName = claim.Value;
                        break;
                    case "FullName":
                        FullName = claim.Value;
                        break;
                    case "EnterpriseSUID":
                        EnterpriseSUID = short.Parse(claim.Value);
                        break;
                    case "WagesSUID":
                        WagesSUID = short.Parse(claim.Value);
                        break;
                    case "EmployeeNumber":
                        EmployeeNumber = claim.Value;
                        break;
                    case "Email":
                        Email = claim.Value;
                        break;
                }
            }
        }

        public void ValidateToken(HttpRequest Request)
        {
            string Header = "Authorization";
            var token = GetToken(Request, Header);
            ValidateToken(token);
        }

        /// <summary>
        /// Returns the header's values joined by commas when the header is sent more than once, or
        /// null when it is absent.
        /// </summary>
        public static string GetToken(HttpRequest Request, string Header)
        {
            if (Request.Headers.ContainsKey(Header))
            {
                var val = Request.Headers[Header].ToString();
                return val;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Looks for the attribute on the declaring controller class as well as the action,
        /// inherited ones included, so marking either one is enough.
        /// </summary>
        public class ApiTokenResponsesOperationFilter : IOperationFilter
        {
            public void Apply(OpenApiOperation operation, OperationFilterContext context)
            {
                var attributes = context.MethodInfo.DeclaringType.GetCustomAttributes(true)
                    .Union(context.MethodInfo.GetCustomAttributes(true))
                    .OfType<TokenAuthorizationAttribute>();

                if (attributes.Any())
                {
                    // A 401 response the action already documents is kept rather than added twice.
                    if (!operation.Responses.ContainsKey("401"))
                    {
                        operation.Responses.Add("401", new OpenApiResponse { Description = "Unauthorized" });
                    }
                    if (operation.Security == null)
                        operation.Security = new List<OpenApiSecurityRequirement>();
                    var securityRequirements = operation.Security;

                    // References the scheme defined in Startup by its Id. The empty array is the
                    // scope list, which API-key schemes do not use.
                    var securityRequirement = new OpenApiSecurityRequirement()
                    {
                        [
                            new OpenApiSecurityScheme
                            {
                                Reference = new OpenApiReference
                                {
                                    Type = ReferenceType.SecurityScheme,
                                        Id = "Authorization"
                                }
                            }
                        ] = new string[] { }
                    };

                    securityRequirements.Add(securityRequirement);
                }
            }
        }
    }
}
