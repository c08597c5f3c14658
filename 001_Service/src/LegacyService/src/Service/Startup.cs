/*
 * Configures the ASP.NET Core host. The constructor rewrites the database user and password in
 * production. ConfigureServices registers Firebase, JSON options, localization, Swagger and the
 * per-request database and token services, and Configure builds the middleware pipeline. The host
 * runs the constructor before ConfigureServices and Configure, so services that read db:user and
 * db:password from this configuration see the rewritten values. Two cultures are offered, hy-AM
 * and en-US. Both use day-first dates and 24-hour times, and en-US is the default.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using QuataVik.Enterpise.Service.Managers;
using FirebaseAdmin;
using Google.Apis.Auth.OAuth2;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Localization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Hosting;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerUI;
using System.Text.Json;
using QuataVik.Enterpise.Service.Helpers;
using QuataVik.Enterpise.Service.Utils;

namespace QuataVik.Enterpise.Service
{
    public class Startup
    {
        public Startup(IConfiguration configuration, IWebHostEnvironment env)
        {
            // In any other environment the stored credentials are passed on unchanged.
            if (env.IsProduction())
            {
                DecryptDbUserPass(configuration);
            }
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }

        // This method gets called by the runtime. Use this method to add services to the container.
        public void ConfigureServices(IServiceCollection services)
        {


            // The relative path is resolved against the process's current directory, so the
            // credential file must sit there at startup.
            var app = FirebaseApp.Create(new AppOptions()
            {
                Credential = GoogleCredential.FromFile("servicekey.json"),
            });
            services.AddControllers()
    .AddJsonOptions(options =>
    {
        // Enums travel as their member names rather than numbers, and properties holding null are
        // left out when serializing.
        options.JsonSerializerOptions.Converters.Add(new System.Text.Json.Serialization.JsonStringEnumConverter());
        options.JsonSerializerOptions.Converters.Add(new JsonDocumentConverter());
        options.JsonSerializerOptions.IgnoreNullValues = true;
    });
            services.AddLocalization(options => { options.ResourcesPath = "Resources"; });
            services.AddSwaggerGen(options =>
            {
                options.IgnoreObsoleteActions();
                options.DescribeAllParametersInCamelCase();
                options.DescribeAllEnumsAsStrings();
                options.SwaggerDoc("v1", new OpenApiInfo
                {
                    Title = "QuataVik Enterpise API",
                    Version = "v1",
                    Contact = new OpenApiContact
                    {
                        Name = "Quatavik",
                    }
                });
                // Defines the header scheme named Authorization. ApiTokenResponsesOperationFilter
                // refers to it by that Id, so the two names must stay equal.
                options.AddSecurityDefinition("Authorization",
                   new OpenApiSecurityScheme
                   {
                       In = ParameterLocation.Header,
                       Description = "Please insert JWT with Bearer into field",
                       Name = "Authorization",
                       Type = SecuritySchemeType.ApiKey,
                       Scheme = "Bearer",
                       BearerFormat = "JWT"
                   });
                options.OperationFilter<TokenService.ApiTokenResponsesOperationFilter>();
            });
            // Scoped registrations give one DBService, WagesDBService and TokenService per
            // request, so the claims a TokenService reads stay with that request.
            services.AddScoped<DBService>();
            services.AddScoped<WagesDBService>();
            services.AddScoped<TokenService>();

            services.AddSingleton<IHttpContextAccessor, HttpContextAccessor>();
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            // Any environment other than Production or Development stops startup with an
            // exception, so SettingsHelper.Environment is set whenever the pipeline runs.
            if (env.IsProduction())
            {
                SettingsHelper.Environment = Model.Environment.Production;
            }
            else if (env.IsDevelopment())
            {
                SettingsHelper.Environment = Model.Environment.Development;
            }
            else
            {
                throw new InvalidOperationException("Invalid ASPNETCORE_ENVIRONMENT");
            }


            // Routing must come before authentication and authorization, and UseEndpoints comes
            // last, so the selected endpoint is known when the auth middleware runs.
            app.UseRouting();

            app.UseAuthentication();
            app.UseAuthorization();
            app.UseDefaultFiles();
            app.UseSwagger();
            app.UseSwaggerUI(c =>
            {
                // The URL is relative to the Swagger UI page. It is "." when the UI is served at
                // the root and ".." under a one-segment prefix such as the default swagger, so
                // both resolve to /swagger/v1/swagger.json.
                var path = string.IsNullOrWhiteSpace(c.RoutePrefix) ? "." : "..";
                c.SwaggerEndpoint($"{path}/swagger/v1/swagger.json", "My API");
            });

            var supportedCultures = GetSupportedCultures();
            // Requests that name neither supported culture fall back to en-US, and only the
            // dictionary's two cultures are accepted for formatting and UI text.
            var localizationOptions = new RequestLocalizationOptions
            {
                DefaultRequestCulture = new RequestCulture(supportedCultures["en-US"]),
                SupportedCultures = supportedCultures.Values.ToArray(),
                SupportedUICultures = supportedCultures.Values.ToArray()
            };
            app.UseRequestLocalization(localizationOptions);

            // Registered after localization, so the error handler runs with the request culture
            // already set and wraps only the endpoints that follow it.
            app.UseMiddleware<ErrorHandlingMiddleware>();

            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllers();
            });
        }

        /// <summary>
        /// Replaces each character of db:user and db:password with the character whose code is the
        /// absolute difference between its code and 119, then writes both results back into the
        /// configuration. For example, a character code of 200 becomes 81. A missing key makes
        /// Length throw and stops startup.
        /// </summary>
        private void DecryptDbUserPass(IConfiguration configuration)
		{
            int length = configuration["db:user"].Length;
            int length2 = configuration["db:password"].Length;
            byte b = 119;
            string text = "";
            string text2 = "";
            for (int i = 0; i < length; i++)
            {
                text += Convert.ToChar(Math.Abs(configuration["db:user"][i] - b)).ToString();
            }

            for (int j = 0; j < length2; j++)
            {
                text2 += Convert.ToChar(Math.Abs(configuration["db:password"][j] - b)).ToString();
            }

            configuration["db:user"] = text;
            configuration["db:password"] = text2;
		}

		/// <summary>
		/// CreateSpecificCulture returns writable instances, so these edits change only the objects
		/// handed to the localization middleware and not the process-wide cultures.
		/// </summary>
		private static Dictionary<string, CultureInfo> GetSupportedCultures()
        {
            var result = new Dictionary<string, CultureInfo>();

            var armenianCulture = CultureInfo.CreateSpecificCulture("hy-AM");

            var format1 = armenianCulture.DateTimeFormat;
            // With these patterns, hy-AM shows a time as "9:05:07" in long form and "14:30" in
            // short form, and dates put the day before the month.
            format1.DateSeparator = "/";
            format1.ShortDatePattern = "dd/MM/yyyy";
            format1.LongTimePattern = "H:mm:ss";
            format1.ShortTimePattern = "H:mm";

            var numberFormat = armenianCulture.NumberFormat;
            // Point as decimal separator and comma as group separator, so 1234.5 formats as
            // "1,234.5" under hy-AM.
            numberFormat.CurrencyDecimalSeparator = ".";
            numberFormat.PercentDecimalSeparator = ".";
            numberFormat.NumberDecimalSeparator = ".";
            numberFormat.CurrencyGroupSeparator = ",";
            numberFormat.PercentGroupSeparator = ",";
            numberFormat.NumberGroupSeparator = ",";

            result.Add("hy-AM", armenianCulture);

            var englishCulture = CultureInfo.CreateSpecificCulture("en-US");

            var format2 = englishCulture.DateTimeFormat;
            // Only the three date and time patterns are copied, so en-US also shows day-first
            // dates and 24-hour times while keeping its own number format.
            format2.ShortDatePattern = format1.ShortDatePattern;
            format2.LongTimePattern = format1.LongTimePattern;
            format2.ShortTimePattern = format1.ShortTimePattern;

            result.Add("en-US", englishCulture);

            return result;
        }
    }
}
