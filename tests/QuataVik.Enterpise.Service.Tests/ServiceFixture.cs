/*
 * Starts, once for all test classes in the "Service" collection, a wages service stub, a SQL
 * Server stub and then the service itself through Program.CreateHostBuilder, each on an OS-chosen
 * loopback port, and points the service at both stubs with command-line settings. Tests then use
 * its HttpClient, the host's merged configuration, and helpers that add tokens made by the
 * product's own code or read rows straight from the databases. Configuration and Client are set
 * only in InitializeAsync, so it must finish before any helper runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using QuataVik.Enterpise.Service.DAL;
using QuataVik.Enterpise.Service.Model;
using Xunit;

namespace QuataVik.Enterpise.Service.Tests
{
    /// <summary>
    /// The service started in-process on a free loopback port, as Program starts it.
    /// </summary>
    public class ServiceFixture : IAsyncLifetime
    {
        private IHost host;
        private WebApplication wagesService;
        private SqlServerStub.Server sqlServer;

        /// <summary>
        /// The seeded employee who is a user of both databases.
        /// </summary>
        public static readonly User Employee = new User { ID = 3, UserName = "anna", FullName = "Anna Petrosyan", EnterpriseSUID = 5, WagesSUID = 7, EmployeeNumber = "00012", Email = "" };

        public HttpClient Client { get; private set; }
        public IConfiguration Configuration { get; private set; }

        public async Task InitializeAsync()
        {
            // The stubs start first because the service's arguments need their real addresses.
            wagesService = WagesServiceStub.Program.Build(new[] { "--urls=http://127.0.0.1:0" });
            await wagesService.StartAsync();

            sqlServer = SqlServerStub.Server.Start(0);

            var args = new List<string>
            {
                "--db:server=127.0.0.1," + sqlServer.Port,
                "--wagesService:address=" + wagesService.Urls.First() + "/",
                "--urls=http://127.0.0.1:0",
                "--environment=Development",
                "--contentRoot=" + AppContext.BaseDirectory
            };
            host = Program.CreateHostBuilder(args.ToArray()).Build();
            await host.StartAsync();
            Configuration = host.Services.GetRequiredService<IConfiguration>();
            // The host was given port 0, so the bound address with its real port is read back from
            // the server's address feature.
            var address = host.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            Client = new HttpClient { BaseAddress = new Uri(address) };
        }

        /// <summary>
        /// Rows that a query reads from one of the databases, as the service connects to it.
        /// </summary>
        public async Task<List<object[]>> QueryAsync(string database, string sql)
        {
            // database is a configuration key such as "db:database" or "db:wages", not a database
            // name; the connection string is built with SQLServerDBService.CreateConnectionString
            // from the same settings.
            string connectionString = SQLServerDBService.CreateConnectionString(Configuration["db:server"], Configuration[database],
                                                                                Configuration["db:user"], Configuration["db:password"]);
            using var connection = new SqlConnection(connectionString);
            await connection.OpenAsync();
            using var command = new SqlCommand(sql, connection);
            using var reader = await command.ExecuteReaderAsync();
            var rows = new List<object[]>();
            while (await reader.ReadAsync())
            {
                // Each row is copied into a fresh array of raw column values, so NULL columns come
                // back as DBNull.Value.
                var row = new object[reader.FieldCount];
                reader.GetValues(row);
                rows.Add(row);
            }
            return rows;
        }

        /// <summary>
        /// A JSON answer of the service to the token's user.
        /// </summary>
        public async Task<JsonElement> GetJsonAsync(string uri, User user = null, string language = null)
        {
            var request = Request(HttpMethod.Get, uri, user);
            if (language != null)
            {
                request.Headers.Add("Accept-Language", language);
            }
            var response = await Client.SendAsync(request);
            // Asserts 200 before parsing, so callers fail here on any other status.
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
        }

        /// <summary>
        /// POSTs a comment as the JSON string body, with the token of the user.
        /// </summary>
        public async Task<HttpResponseMessage> PostCommentAsync(string uri, string comment, User user = null)
        {
            var request = Request(HttpMethod.Post, uri, user);
            // The comment goes as a JSON string literal: Checked is sent as "Checked" with its
            // quotes.
            request.Content = new StringContent(JsonSerializer.Serialize(comment), System.Text.Encoding.UTF8, "application/json");
            return await Client.SendAsync(request);
        }

        /// <summary>
        /// A request with the bearer token that the product's sign-in hands this user.
        /// </summary>
        public HttpRequestMessage Request(HttpMethod method, string uri, User user = null)
        {
            user ??= Employee;
            var request = new HttpRequestMessage(method, uri);
            // The token is made from the running host's configuration by
            // UtilRepository.CreateToken; no sign-in request is made.
            request.Headers.Add("Authorization", "Bearer " + new UtilRepository(null).CreateToken(user, Configuration));
            return request;
        }

        /// <summary>
        /// Tears down in reverse order of start: client, service host, wages stub, then the SQL
        /// Server stub.
        /// </summary>
        public async Task DisposeAsync()
        {
            Client?.Dispose();
            await host.StopAsync();
            host.Dispose();
            await wagesService.DisposeAsync();
            sqlServer.Stop();
        }
    }

    /// <summary>
    /// Makes "Service" an xUnit collection, so every class tagged with it shares one ServiceFixture
    /// and their tests do not run in parallel with each other.
    /// </summary>
    [CollectionDefinition("Service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }
}
