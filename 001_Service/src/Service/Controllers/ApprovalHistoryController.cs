/*
 * Serves approval history from the enterprise database, after validating the request token.
 * Results are filtered by a date range plus an optional document isn, user, document type and
 * action.
 */
using QuataVik.Enterpise.Service.Model;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace QuataVik.Enterpise.Service.Controllers
{
    [Produces("application/json")]
    [ApiController]
    [Route("api/[controller]")]
    [TokenAuthorization]
    public class ApprovalHistoryController : ControllerBase
    {
        private readonly DBService DBService;
        private readonly TokenService TokenService;
        
        public ApprovalHistoryController(DBService dbService,TokenService tokenService)
        {
            DBService = dbService;
            TokenService = tokenService;
        }

        [HttpGet]
        public async Task<List<ApprovalHistory>> GetListAsync(DateTime startDate, DateTime endDate, int? isn, int? userID, string docType, int? actionID)
        {
            this.TokenService.ValidateToken(Request);
            // Null filters are passed to the repository unchanged, so how they are treated is
            // decided there.
            List<ApprovalHistory> result = await this.DBService.ApprovalHistoryRepository.GetListAsync(startDate, endDate, isn, userID, docType, actionID);
            return result;
        }
    }
}
