/*
 * Lists currencies, or fetches one by code, from the enterprise database. Both actions validate
 * the request token before reading.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using QuataVik.Enterpise.Service.Model;
using Microsoft.AspNetCore.Mvc;

namespace QuataVik.Enterpise.Service.Controllers
{
    [Produces("application/json")]
    [ApiController]
    [Route("api/[controller]")]
    [TokenAuthorization]
    public class CurrencyController : ControllerBase
    {
        private readonly DBService DBService;
        private readonly TokenService TokenService;

        public CurrencyController(DBService DBService, TokenService TokenService)
        {
            this.DBService = DBService;
            this.TokenService = TokenService;
        }

        /// <summary>
        /// Returns the full list with no filtering or paging.
        /// </summary>
        [HttpGet]
        public async Task<List<Currency>> GetListAsync()
        {
            TokenService.ValidateToken(Request);
            List<Currency> СurrencyList = await this.DBService.CurrencyRepository.GetListAsync();
            return СurrencyList;
        }

        /// <summary>
        /// The code is taken from the route path. For example, GET api/Currency/USD passes "USD" to
        /// the repository unchanged.
        /// </summary>
        [HttpGet("{code}")]
        public async Task<Currency> GetAsync(string code)
        {
            TokenService.ValidateToken(Request);
            Currency currency = await this.DBService.CurrencyRepository.GetAsync(code);
            return currency;
        }
    }
}
