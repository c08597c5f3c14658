/*
 * Returns leave-day data for the caller's employee number as of the onDate query value, after
 * ValidateToken has checked the request.
 */
using System;
using System.Threading.Tasks;

using QuataVik.Enterpise.Service.Model;

using Microsoft.AspNetCore.Mvc;

namespace QuataVik.Enterpise.Service.Controllers
{
    [Produces("application/json")]
    [ApiController]
    [TokenAuthorization]
    [Route("api/[controller]")]
    public class LeaveDaysController : Controller
    {

        private readonly WagesDBService wagesDBService;
        private readonly TokenService tokenService;

        public LeaveDaysController(WagesDBService wagesDBService, TokenService tokenService)
        {
            this.wagesDBService = wagesDBService;
            this.tokenService = tokenService;
        }

        [HttpGet("LeaveDaysData")]
        public async Task<LeaveDays> GetLeaveDaysDataAsync([FromQuery]DateTime onDate)
        {
            tokenService.ValidateToken(Request);
            // A blank employee number skips the lookup, and the caller gets an empty LeaveDays.
            if (!string.IsNullOrWhiteSpace(tokenService.EmployeeNumber))
            {
                return await wagesDBService.LeaveManager.LeaveDaysDataAsync(tokenService.EmployeeNumber, onDate);
            }
            return new LeaveDays();
        }

    }
}
