using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Xunit;

namespace QuataVik.Enterpise.Service.Tests
{
    /// <summary>
    /// The service started in-process on a free loopback port, as Program starts it.
    /// </summary>
    public class ServiceFixture : IAsyncLifetime
    {
        private IHost host;

        public HttpClient Client { get; private set; }
        public IConfiguration Configuration { get; private set; }

        public async Task InitializeAsync()
        {
            var args = new List<string>
            {
                "--urls=http://127.0.0.1:0",
                "--environment=Development",
                "--contentRoot=" + AppContext.BaseDirectory
            };
            host = Program.CreateHostBuilder(args.ToArray()).Build();
            await host.StartAsync();
            Configuration = host.Services.GetRequiredService<IConfiguration>();
            var address = host.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            Client = new HttpClient { BaseAddress = new Uri(address) };
        }

        public async Task DisposeAsync()
        {
            Client?.Dispose();
            await host.StopAsync();
            host.Dispose();
        }
    }

    [CollectionDefinition("Service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }
}
