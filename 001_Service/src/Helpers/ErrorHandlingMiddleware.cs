/*
 * Wraps every later component of the ASP.NET Core pipeline: Invoke awaits the next delegate and,
 * if it throws, logs the failure with the request path and hands status, message and code to
 * WriteErrorAsync.
 */
using System;
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Serilog;

namespace QuataVik.Enterpise.Service.Helpers
{
    /// <summary>
    /// Превращает исключения запроса в ответ JSON: RESTException со своим кодом статуса, остальные с 500.
    /// </summary>
    public class ErrorHandlingMiddleware
    {
        private readonly RequestDelegate next;

        public ErrorHandlingMiddleware(RequestDelegate next)
        {
            this.next = next;
        }

        public async Task Invoke(HttpContext context)
        {
            try
            {
                await next(context);
            }
            catch (RESTException ex)
            {
                // The specific catch has to stay before the general one, and a RESTException is
                // logged only as a warning.
                Log.Warning(ex, "Request {Path} failed", context.Request.Path);
                // A status of 0 is never sent; it is replaced by 500.
                var statusCode = ex.StatusCode == 0 ? HttpStatusCode.InternalServerError : ex.StatusCode;
                await WriteErrorAsync(context, statusCode, ex.Message, ex.Code);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Request {Path} failed", context.Request.Path);
                await WriteErrorAsync(context, HttpStatusCode.InternalServerError, ex.Message, string.Empty);
            }
        }

        private static async Task WriteErrorAsync(HttpContext context, HttpStatusCode statusCode, string message, string code)
        {
            // Clear drops buffered headers and body; if the response has already started, it
            // throws and that exception leaves the middleware.
            context.Response.Clear();
            context.Response.StatusCode = (int)statusCode;
            context.Response.ContentType = "application/json";
            // The body is {"message":...,"code":...}, and errors other than RESTException carry an
            // empty code.
            await context.Response.WriteAsync(JsonSerializer.Serialize(new { message, code }));
        }
    }
}
