/*
 * Returns the employee record for the caller of this token-authorized endpoint. The lookup uses
 * the employee number held in TokenService, which is read only after ValidateToken has checked the
 * request.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using QuataVik.Enterpise.Service.Model;

using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Primitives;
using Serilog;

namespace QuataVik.Enterpise.Service.Controllers
{
    [Produces("application/json")]
    [ApiController]
    [TokenAuthorization]
    [Route("api/[controller]")]
    public class EmployeeController : ControllerBase
    {
        private readonly WagesDBService wagesDBService;
        private readonly TokenService tokenService;

        public EmployeeController(WagesDBService wagesDBService, TokenService tokenService)
        {
            this.wagesDBService = wagesDBService;
            this.tokenService = tokenService;
        }

        [HttpGet]
        public async Task<Employee> GetAsync()
        {
            tokenService.ValidateToken(Request);
            // A null, empty or whitespace employee number skips the lookup, and the caller gets an
            // empty Employee instead of an error.
            if (!string.IsNullOrWhiteSpace(tokenService.EmployeeNumber))
            {
                return await wagesDBService.EmployeeManager.GetAsync(tokenService.EmployeeNumber);
            }
            return new Employee();
        }
    }
}
