// Stand-in for the AS-8X Wages web service: login, the DPR job queue and the blob store that the
// QuataVik service's WagesService calls. Its one job, DPRGetCalcSheet, writes a small PDF of the
// requested employee's calculation sheet.
using System;
using System.Collections.Concurrent;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace WagesServiceStub
{
    public enum JobState
    {
        New,
        Running,
        Finished,
        Failed
    }

    public class Job
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public JobState State { get; set; }
        public string BlobName { get; set; }
    }

    public record LoginRequest(string Username, string Password);
    public record JobRequest(string Id, bool Delete);
    public record CalcSheetRequest(string EmployeeNumber, int Year, int Month);

    public class Program
    {
        public const string Container = "dpr";

        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Configuration.AddJsonFile(System.IO.Path.Combine(AppContext.BaseDirectory, "wagesservice.json"), optional: false);
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            {
                builder.WebHost.UseUrls("http://127.0.0.1:14340");
            }
            builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.Converters.Add(new JsonStringEnumConverter()));
            var app = builder.Build();
            var tokens = new ConcurrentDictionary<string, string>();
            var jobs = new ConcurrentDictionary<string, Job>();
            var blobs = new ConcurrentDictionary<string, byte[]>();

            app.Use(async (context, next) =>
            {
                string auth = context.Request.Headers.Authorization;
                if (context.Request.Path != "/api/Login" &&
                    (auth == null || !auth.StartsWith("Bearer ") || !tokens.ContainsKey(auth.Substring(7))))
                {
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    return;
                }
                await next(context);
            });

            app.MapPost("/api/Login", (LoginRequest login, IConfiguration config) =>
            {
                if (login?.Username != config["Login:user"] || login?.Password != config["Login:password"])
                {
                    return Results.Unauthorized();
                }
                string token = Guid.NewGuid().ToString("N");
                tokens[token] = login.Username;
                return Results.Ok(new { token });
            });

            app.MapPost("/api/DPR/enqueue/{type}/{name}", (int type, string name, CalcSheetRequest request) =>
            {
                if (name != "DPRGetCalcSheet")
                {
                    return Results.NotFound($"No DPR named {name}");
                }
                var job = new Job { Id = Guid.NewGuid().ToString("N"), Name = name, State = JobState.New };
                jobs[job.Id] = job;
                Task.Run(() =>
                {
                    job.State = JobState.Running;
                    if (request == null || string.IsNullOrWhiteSpace(request.EmployeeNumber) || request.Month < 1 || request.Month > 12)
                    {
                        job.State = JobState.Failed;
                        return;
                    }
                    job.BlobName = job.Id + ".pdf";
                    blobs[job.BlobName] = CalcSheetPdf.Create(request.EmployeeNumber, request.Year, request.Month);
                    job.State = JobState.Finished;
                });
                return Results.Ok(new { id = job.Id });
            });

            app.MapPost("/api/DPR/progress", (JobRequest request) =>
                jobs.TryGetValue(request.Id ?? "", out var job) ? Results.Ok(new { state = job.State }) : Results.NotFound());

            app.MapPost("/api/DPR/result", (JobRequest request) =>
            {
                if (!jobs.TryGetValue(request.Id ?? "", out var job) || job.State != JobState.Finished)
                {
                    return Results.NotFound();
                }
                if (request.Delete)
                {
                    jobs.TryRemove(job.Id, out _);
                }
                return Results.Ok(new { container = Container, blobName = job.BlobName });
            });

            app.MapGet("/api/BLOB/{container}", (string container, string blobName) =>
                container == Container && blobs.TryGetValue(blobName ?? "", out var data)
                    ? Results.File(data, "application/octet-stream") : Results.NotFound());

            app.MapDelete("/api/BLOB/{container}/{blobName}", (string container, string blobName) =>
                Results.Ok(container == Container && blobs.TryRemove(blobName, out _)));

            return app;
        }
    }
}
