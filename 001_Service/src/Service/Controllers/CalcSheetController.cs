/*
 * Returns the wages calculation sheet for a given year and month from the wages database, after
 * validating the request token.
 */
using System.Threading.Tasks;
using QuataVik.Enterpise.Service.Model;
using Microsoft.AspNetCore.Mvc;

namespace QuataVik.Enterpise.Service.Controllers
{
    [Produces("application/json")]
    [ApiController]
    [Route("api/[controller]")]
    [TokenAuthorization]
    public class CalcSheetController : ControllerBase
    {
        private readonly WagesDBService wagesDBService;
        private readonly TokenService tokenService;
        
        public CalcSheetController(WagesDBService wagesDBService, TokenService tokenService)
        {
            this.wagesDBService = wagesDBService;
            this.tokenService = tokenService;
        }

        [HttpGet]
        public async Task<CalculationSheet> GetAsync(int calcYear, int calcMonth)
        {
            tokenService.ValidateToken(Request);
            // The employee number comes from TokenService, not from the query, so a caller chooses
            // only the period.
            CalculationSheet result = await wagesDBService.CalcSheetManager.GetAsync(tokenService.EmployeeNumber, calcYear, calcMonth);
            return result;
        }
    }
}
