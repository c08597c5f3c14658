/*
 * Serves anonymous service information: the running assembly's version, a check of a mobile
 * client's version, and info about the two databases. The required mobile version is rebuilt from
 * the RequiredMobileVersion configuration section on every check, and outdated clients are
 * rejected with a Forbidden RESTException.
 */
using QuataVik.Enterpise.Service.Model;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Serilog;
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace QuataVik.Enterpise.Service.Controllers
{
    [Produces("application/json")]
    [ApiController]
    [AllowAnonymous]
    [Route("api/[controller]")]
    public class InformationController : ControllerBase
    {
        public IConfiguration Configuration;
        public InformationController(IConfiguration Configuration)
        {
            this.Configuration = Configuration;
        }

        /// <summary>
        /// The version is known synchronously and is only wrapped in a completed task.
        /// </summary>
        private Task<AsVersion> GetCurrentApiVersion()
        {
            AsVersion version = new AsVersion(Assembly.GetExecutingAssembly().GetName().Version);
            return Task.FromResult(version);
        }

        private AsVersion GetRequiredMobileVersion()
        {
            AsVersion version = new AsVersion();

            // Keys are matched with == and are therefore case-sensitive, unknown keys are ignored,
            // missing keys leave the AsVersion default, and a non-numeric value makes Int32.Parse
            // throw FormatException.
            var settings = Configuration.GetSection("RequiredMobileVersion").GetChildren();

            foreach (var item in settings)
            {
                if (item.Key == "generation")
                {
                    version.Generation = Int32.Parse(item.Value);
                }
                else
                if (item.Key == "version")
                {
                    version.Version = Int32.Parse(item.Value);
                }
                else
                if (item.Key == "patch")
                {
                    version.Patch = Int32.Parse(item.Value);
                }

            }

            return version;
        }

        [HttpGet("GetApiVersion")]
        public async Task<AsVersion> GetApiVersion()
        {
            return await GetCurrentApiVersion();
        }

        [HttpPost("CheckMobileVersion")]
        public Task CheckMobileVersion([FromBody]AsVersion mobVersion)
        {
            AsVersion reqVersion = GetRequiredMobileVersion();

            // The client passes only with the same generation and either a higher version, or an
            // equal version with a patch at least as high. For example, with a required 2.5.3, the
            // values 2.5.3 and 2.6.0 pass, while 2.5.2, 2.4.9 and 3.0.0 are forbidden.
            if (mobVersion.Generation != reqVersion.Generation ||
               ((mobVersion.Version <= reqVersion.Version) &&
               ((mobVersion.Version != reqVersion.Version) || (mobVersion.Patch < reqVersion.Patch))))
            {
                throw new RESTException(string.Empty, System.Net.HttpStatusCode.Forbidden);
            }
            return Task.CompletedTask;
        }

        [HttpGet("DBInfo")]
        public async Task<DbInfo> GetDbInfoAsync([FromServices] DBService dbService)
        {
            return await dbService.DatabaseInfoRepository.GetInfoAsync();
        }

        [HttpGet("WagesDBInfo")]
        public async Task<DbInfo> GetWagesDbInfoAsync([FromServices] WagesDBService dbService)
        {
            return await dbService.DatabaseInfoRepository.GetInfoAsync();
        }

        [HttpGet("Version")]
        public int Version()
        {
            Log.Information("Api/Version deprecated");
            // This action always throws, after logging that the endpoint is deprecated.
            throw new Exception("Update mobile application");
        }
    }
}
