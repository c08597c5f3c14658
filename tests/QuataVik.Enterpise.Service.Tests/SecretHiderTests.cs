/*
 * Runs the SecretHider tool on a private copy of the service's settings and checks that it
 * rewrites the db login in encrypted form, then starts the built service as a separate Production
 * process over that copy to show it logs in with it. Each test instance gets its own temporary
 * folder holding appsettings.json and servicekey.json, made in the constructor and deleted with
 * its contents in Dispose, so the copies in the build output are left alone.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace QuataVik.Enterpise.Service.Tests
{
    [Collection("Service")]
    public class SecretHiderTests : IDisposable
    {
        private readonly ServiceFixture fixture;
        private readonly string folder = Path.Combine(Path.GetTempPath(), "quatavik-secrets-" + Guid.NewGuid().ToString("N"));
        private readonly string settings;

        public SecretHiderTests(ServiceFixture fixture)
        {
            this.fixture = fixture;
            Directory.CreateDirectory(folder);
            settings = Path.Combine(folder, "appsettings.json");
            File.Copy(Path.Combine(AppContext.BaseDirectory, "appsettings.json"), settings);
            File.Copy(Path.Combine(AppContext.BaseDirectory, "servicekey.json"), Path.Combine(folder, "servicekey.json"));
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Invokes the tool's non-public static Main by reflection and returns what it printed;
        /// Console.Out is process-wide, so it is swapped for a StringWriter and restored in finally
        /// even if Main throws.
        /// </summary>
        private static string RunSecretHider(params string[] args)
        {
            var main = Assembly.Load("SecretHider").GetType("SecretHider.SecretHider")
                               .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                main.Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        /// <summary>
        /// The encoding the tests expect: each character moved up by 119, so 'a' (97) becomes char
        /// 216.
        /// </summary>
        private static string Shifted(string plain) => new string(plain.Select(c => (char)(c + 119)).ToArray());

        /// <summary>
        /// Re-reads the file on each call, so every assertion sees what the tool last wrote.
        /// </summary>
        private JToken Db() => JObject.Parse(File.ReadAllText(settings))["db"];

        [Fact]
        public void BothFormsEncryptTheLoginAndOtherArgumentsPrintTheUsage()
        {
            string user = (string)Db()["user"], password = (string)Db()["password"];
            // With only the path, the tool encrypts the user and password already in the file and
            // leaves other db keys such as wages as they were.
            Assert.Contains("Successfully encrypted", RunSecretHider(settings));
            Assert.Equal(Shifted(user), (string)Db()["user"]);
            Assert.Equal(Shifted(password), (string)Db()["password"]);
            Assert.Equal("AS8X_WAGES", (string)Db()["wages"]);

            Assert.Contains("Successfully encrypted", RunSecretHider("newuser", "newpass", settings));
            Assert.Equal(Shifted("newuser"), (string)Db()["user"]);
            Assert.Equal(Shifted("newpass"), (string)Db()["password"]);

            string before = File.ReadAllText(settings);
            // Two arguments or none print the usage and must leave the file byte for byte
            // unchanged.
            Assert.Contains("Correct usage", RunSecretHider("only", "two"));
            Assert.Contains("Correct usage", RunSecretHider());
            Assert.Equal(before, File.ReadAllText(settings));
        }

        [Fact]
        public async Task ServiceInProductionLogsInWithTheDecryptedSettings()
        {
            RunSecretHider(settings);
            // Port 0 lets the OS pick a free port; the listener stops at once so the child service
            // can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var start = new ProcessStartInfo("dotnet")
            {
                WorkingDirectory = folder,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "QuataVik.Enterpise.Service.dll"));
            // contentRoot makes the child read the encrypted copy in the temp folder, and
            // db:server points it at the fixture's SQL Server stub.
            start.ArgumentList.Add("--contentRoot=" + folder);
            start.ArgumentList.Add($"--urls=http://127.0.0.1:{port}");
            start.ArgumentList.Add("--db:server=" + fixture.Configuration["db:server"]);
            start.Environment["ASPNETCORE_ENVIRONMENT"] = "Production";
            using var service = Process.Start(start);
            try
            {
                using var client = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/") };
                HttpResponseMessage response = null;
                // Polls up to 300 times, waiting 200 ms after each refused connection, about a
                // minute in all; any HTTP response ends the loop.
                for (int i = 0; i < 300 && response == null; i++)
                {
                    try
                    {
                        response = await client.GetAsync("api/Information/DBInfo");
                    }
                    catch (HttpRequestException)
                    {
                        await Task.Delay(200);
                    }
                }
                Assert.NotNull(response);
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                var json = JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
                Assert.Equal("QuataVik Trading CJSC", json.GetProperty("name").GetString());
            }
            finally
            {
                // Kill(true) ends the child's whole process tree, even after a failed assertion.
                service.Kill(true);
            }
        }
    }
}
