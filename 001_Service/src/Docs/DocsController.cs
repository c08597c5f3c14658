/*
 * Exposes a JSON web API that loads six kinds of workflow documents by an integer isn and records
 * approval or rejection decisions on them. Every action calls ValidateToken on the current request
 * first and reads identity values from the shared TokenService only after that. DBService handles
 * loads and decisions for all types except vacation applications, which go to WagesDBService.
 * RecTaxAc, VacAppl and SOOrder decide through their own ApproveAsync and RejectAsync with a
 * (SUID, UserName) pair. PurchReq, IODemReq and CnCont go through ApprovalManager with a ts byte
 * array taken from the query string.
 */
using QuataVik.Enterpise.Service.Core.Docs;
using Microsoft.AspNetCore.Mvc;
using Serilog;
using System;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

namespace QuataVik.Enterpise.Service.Controllers
{
    [Produces("application/json")]
    [ApiController]
    [TokenAuthorization]
    [Route("api/[controller]")]
    public class DocsController : ControllerBase
    {
        /// <summary>
        /// The services are supplied by dependency injection; TokenService also provides the SUIDs
        /// and user name used to attribute decisions.
        /// </summary>
        private readonly DBService dbService;
        private readonly WagesDBService wagesDbService;
        private readonly TokenService tokenService;

        public DocsController(DBService dbService, WagesDBService wagesDbService, TokenService tokenService)
        {
            this.dbService = dbService;
            this.wagesDbService = wagesDbService;
            this.tokenService = tokenService;
        }
        #region RecTaxAc
        [HttpGet("RecTaxAc")]
        public RecTaxAc GetRecTaxAc([FromQuery] int isn)
        {
            // The token is checked before the load, so no document is fetched for a request that
            // has not passed validation.
            tokenService.ValidateToken(Request);
            // The result of LoadDoc is cast to the concrete type: a null result passes through the
            // cast, but an object of another type throws InvalidCastException.
            return (RecTaxAc)dbService.RecTaxAc.LoadDoc(isn);
        }

        [HttpPost("RecTaxAc/Approve")]
        public async Task RecTaxAcApprove([FromQuery] int isn, [FromBody]string comment)
        {
            tokenService.ValidateToken(Request);
            // The decider is identified by the enterprise SUID paired with the user name, both
            // read from the token service after validation.
            Tuple<short, string> c = new Tuple<short, string>(tokenService.EnterpriseSUID, tokenService.UserName);
            // isn comes from the query string and comment from the request body, so the body
            // carries the comment as a JSON string.
            await dbService.RecTaxAc.ApproveAsync(isn, c, comment);
        }

        [HttpPost("RecTaxAc/Reject")]
        public async Task RecTaxAcReject([FromQuery]int isn, [FromBody]string comment)
        {
            tokenService.ValidateToken(Request);
            Tuple<short, string> c = new Tuple<short, string>(tokenService.EnterpriseSUID, tokenService.UserName);
            await dbService.RecTaxAc.RejectAsync(isn, c, comment);
        }
        #endregion
        #region PurchReq
        [HttpGet("PurchReq")]
        public PurchReq GetPurcReq([FromQuery] int isn)
        {
            tokenService.ValidateToken(Request);
            return (PurchReq)dbService.PurchReq.LoadDoc(isn);
        }

        /// <summary>
        /// ts is bound from the query string as a byte array, which ASP.NET Core's byte array
        /// binder reads from a Base64 value.
        /// </summary>
        [HttpPost("PurchReq/Approve")]
        public async Task PurchReqApprove([FromQuery]int isn, [FromQuery]byte[] ts, [FromBody] string comment)
        {
            tokenService.ValidateToken(Request);
            // This path passes ts and the enterprise SUID to ApprovalManager, but no user name and
            // no document type.
            await dbService.ApprovalManager.UserApproved(isn, tokenService.EnterpriseSUID, comment, ts);
        }

        [HttpPost("PurchReq/Reject")]
        public async Task PurchReqReject([FromQuery]int isn, [FromQuery]byte[] ts, [FromBody]string comment)
        {
            tokenService.ValidateToken(Request);
            // Rejection takes the same arguments as approval but calls UserRejected.
            await dbService.ApprovalManager.UserRejected(isn, tokenService.EnterpriseSUID, comment, ts);
        }
        #endregion
        #region IodemReq
        [HttpGet("IODemReq")]
        public IODemReq GetIODemReq([FromQuery] int isn)
        {
            tokenService.ValidateToken(Request);
            return (IODemReq)dbService.IODemReq.LoadDoc(isn);
        }

        [HttpPost("IODemReq/Approve")]
        public async Task IODemReqApprove([FromQuery]int isn, [FromQuery]byte[] ts, [FromBody] string comment)
        {
            tokenService.ValidateToken(Request);
            // This is the same ApprovalManager call as for PurchReq, so only isn, the SUID, the
            // comment and ts reach it.
            await dbService.ApprovalManager.UserApproved(isn, tokenService.EnterpriseSUID, comment, ts);
        }

        [HttpPost("IODemReq/Reject")]
        public async Task IODemReqReject([FromQuery]int isn, [FromQuery]byte[] ts, [FromBody]string comment)
        {
            tokenService.ValidateToken(Request);
            await dbService.ApprovalManager.UserRejected(isn, tokenService.EnterpriseSUID, comment, ts);
        }
        #endregion
        #region WageDocs

        [HttpGet("VacAppl")]
        public VacAppl GetVacAppl([FromQuery] int isn)
        {
            tokenService.ValidateToken(Request);
            // Vacation applications are loaded from the wages service rather than DBService.
            return (VacAppl)wagesDbService.VacAppl.LoadDoc(isn);
        }

        [HttpPost("VacAppl/Approve")]
        public async Task VacApplApprove([FromQuery] int isn, [FromBody]string comment)
        {
            tokenService.ValidateToken(Request);
            // Wage documents are attributed with WagesSUID instead of EnterpriseSUID, which
            // matches the wages service that receives the call.
            Tuple<short, string> c = new Tuple<short, string>(tokenService.WagesSUID, tokenService.UserName);
            await wagesDbService.VacAppl.ApproveAsync(isn, c, comment);
        }

        [HttpPost("VacAppl/Reject")]
        public async Task VacApplReject([FromQuery]int isn, [FromBody]string comment)
        {
            tokenService.ValidateToken(Request);
            Tuple<short, string> c = new Tuple<short, string>(tokenService.WagesSUID, tokenService.UserName);
            await wagesDbService.VacAppl.RejectAsync(isn, c, comment);
        }

        #endregion
        #region SoOrder
        [HttpGet("SOOrder")]
        public SOOrder GetSOOrder([FromQuery] int isn)
        {
            tokenService.ValidateToken(Request);
            return (SOOrder)dbService.SOOrder.LoadDoc(isn);
        }

        [HttpPost("SOOrder/Approve")]
        public async Task SOOrderApprove([FromQuery] int isn, [FromBody]string comment)
        {
            tokenService.ValidateToken(Request);
            Tuple<short, string> c = new Tuple<short, string>(tokenService.EnterpriseSUID, tokenService.UserName);
            // Sales orders follow the RecTaxAc pattern, with the enterprise SUID and user name
            // pair passed to their own ApproveAsync.
            await dbService.SOOrder.ApproveAsync(isn, c, comment);
        }

        [HttpPost("SOOrder/Reject")]
        public async Task SOOrderReject([FromQuery]int isn, [FromBody]string comment)
        {
            tokenService.ValidateToken(Request);
            Tuple<short, string> c = new Tuple<short, string>(tokenService.EnterpriseSUID, tokenService.UserName);
            await dbService.SOOrder.RejectAsync(isn, c, comment);
        }
        #endregion
        #region CnCont
        [HttpGet("CnCont")]
        public CnCont GetCnCont([FromQuery] int isn)
        {
            tokenService.ValidateToken(Request);
            return (CnCont)dbService.CnCont.LoadDoc(isn);
        }
        [HttpPost("CnCont/Approve")]
        public async Task CnContApprove([FromQuery]int isn, [FromQuery]byte[] ts, [FromBody] string comment)
        {
            tokenService.ValidateToken(Request);
            // CnCont decisions use the ApprovalManager path, with the same arguments as PurchReq
            // and IODemReq.
            await dbService.ApprovalManager.UserApproved(isn, tokenService.EnterpriseSUID, comment, ts);
        }

        [HttpPost("CnCont/Reject")]
        public async Task CnContReject([FromQuery]int isn, [FromQuery]byte[] ts, [FromBody]string comment)
        {
            tokenService.ValidateToken(Request);
            await dbService.ApprovalManager.UserRejected(isn, tokenService.EnterpriseSUID, comment, ts);
        }
        #endregion
    }
}
