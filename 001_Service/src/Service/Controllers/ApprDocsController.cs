/*
 * Exposes document-approval endpoints over two stores: DBService for the enterprise system and
 * WagesDBService for the wages system. Every action validates the request token first, then reads
 * the user identity (EnterpriseSUID, WagesSUID, UserName) from TokenService rather than from the
 * request. The list action merges both stores. Approvals and rejections go either to DBService's
 * ApprovalManager with a document TS, or to WagesDBService's ApprovalManager with a user pair. The
 * remaining GET actions read purchase-request and internal-request details from DBService only.
 */
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using QuataVik.Enterpise.Service.Model;

namespace QuataVik.Enterpise.Service.Controllers
{
    [Produces("application/json")]
    [ApiController]
    [Route("api/[controller]")]
    [TokenAuthorization]
    public class ApprDocsController : ControllerBase
    {
        private readonly DBService DBService;
        private readonly WagesDBService WagesDBService;
        private readonly TokenService TokenService;

        public ApprDocsController(DBService dBService, WagesDBService wagesDBService, TokenService tokenService)
        {
            this.DBService = dBService;
            this.WagesDBService = wagesDBService;
            this.TokenService = tokenService;
        }

        /// <summary>
        /// Returns enterprise documents first, then appends wages documents for the same DocType
        /// and Isn. Isn defaults to 0 when it is absent from the query.
        /// </summary>
        [HttpGet]
        public async Task<List<ApprDocsInfo>> GetListAsync([FromQuery] string DocType, int Isn = 0)
        {
            this.TokenService.ValidateToken(Request);
            List<ApprDocsInfo> apprDocs = await this.DBService.ApprDocsRepository.GetApprDocsListAsync(TokenService.EnterpriseSUID, DocType, Isn);
            // A WagesSUID of -1 skips the wages store, so the result then holds only enterprise
            // documents.
            if (TokenService.WagesSUID != -1)
            {
                apprDocs.AddRange(await this.WagesDBService.ApprDocsRepository.GetApprDocsListAsync(TokenService.WagesSUID, DocType, Isn));
            }

            return apprDocs;
        }

        /// <summary>
        /// Հաստատում է փաստաթուղթը օգտատիրոջ կողմից
        /// </summary>
        /// <param name="isn">Փաստաթղթի isn-ն</param>
        /// <param name="ts">Փաստաթղթի TS-ն - համակարգի կողմից ցանկացած դեպքում ստուգվում է</param>
        /// <param name="comment">Հաստատման/մերժման մեկնաբանությունը</param>
        /// <returns></returns>
        [HttpPost]
        public async Task UserApprovedAsync([FromQuery] int isn, [FromQuery] byte[] ts, [FromBody] string comment)
        {
            this.TokenService.ValidateToken(Request);
            // Approves in the enterprise store, with EnterpriseSUID as the user; ts is passed
            // through together with the comment.
            await DBService.ApprovalManager.UserApproved(isn, this.TokenService.EnterpriseSUID, comment, ts);
        }

        /// <summary>
        /// Հաստատում է փաստաթուղթը օգտատիրոջ կողմից՝ Աշխատավարձի Համակարգի մեջ
        /// </summary>
        /// <param name="isn">Փաստաթղթի isn-ն</param>
        /// <returns></returns>
        [HttpPost("Approve")]
        public async Task Approve([FromQuery] int isn, [FromBody] string comment)
        {
            TokenService.ValidateToken(Request);
            // The wages approval manager identifies the user by this pair of WagesSUID and
            // UserName. Reject and RecallFromApproval build the same pair.
            Tuple<short, string> user = new Tuple<short, string>(TokenService.WagesSUID, TokenService.UserName);
            await this.WagesDBService.ApprovalManager.Approve(isn, user, comment);
        }

        /// <summary>
        /// Մերժում է փաստաթուղթը օգտատիրոջ կողմից՝ Աշխատավարձի Համակարգի մեջ
        /// </summary>
        /// <param name="isn">Փաստաթղթի isn-ն</param>
        /// <returns></returns>
        [HttpPost("Reject")]
        public async Task Reject([FromQuery] int isn, [FromBody] string comment)
        {
            TokenService.ValidateToken(Request);
            Tuple<short, string> user = new Tuple<short, string>(TokenService.WagesSUID, TokenService.UserName);
            await this.WagesDBService.ApprovalManager.Reject(isn, user, comment);
        }

        /// <summary>
        /// Հետ վերցաված փաստաթուղթը օգտատիրոջ կողմից՝ Աշխատավարձի Համակարգի մեջ
        /// </summary>
        /// <param name="isn">Փաստաթղթի isn-ն</param>
        /// <returns></returns>
        [HttpPost("RecallFromApproval")]
        public async Task RecallFromApproval([FromQuery] int isn, [FromQuery] string comment)
        {
            TokenService.ValidateToken(Request);
            Tuple<short, string> user = new Tuple<short, string>(TokenService.WagesSUID, TokenService.UserName);
            // Unlike Approve and Reject, the comment here is bound from the query string, not from
            // the request body.
            await this.WagesDBService.ApprovalManager.RecallFromApproval(isn, user, comment);
        }

        /// <summary>
        /// Մերժում է փաստաթուղթը օգտատիրոջ կողմից
        /// </summary>
        /// <param name="isn">Փաստաթղթի isn-ն</param>
        /// <param name="ts">Փաստաթղթի TS-ն - համակարգի կողմից ցանկացած դեպքում ստուգվում է</param>
        /// <returns></returns>
        [HttpPost("UserRejected")]
        public async Task UserRejectedAsync([FromQuery] int isn, [FromQuery] byte[] ts, [FromBody] string comment)
        {
            this.TokenService.ValidateToken(Request);
            // Mirrors UserApprovedAsync: the same enterprise manager, EnterpriseSUID as the user,
            // and ts passed through.
            await this.DBService.ApprovalManager.UserRejected(isn, TokenService.EnterpriseSUID, comment, ts);
        }

        /// <summary>
        /// Returns the header data of one purchase request by isn. Its material and service lines
        /// are served separately by the PurchReq/MtList and PurchReq/SrvList routes.
        /// </summary>
        [HttpGet("PurchReq")]
        public async Task<PurchReqInfo> GetPurchaseRequestAsync([FromQuery] int isn)
        {
            this.TokenService.ValidateToken(Request);
            PurchReqInfo purchReqInfo = await this.DBService.PurchReqRepository.GetPurchReqInfo(isn);
            return purchReqInfo;
        }

        /// <summary>
        /// Internal requests are read only from the enterprise store; their lines come from the
        /// IORequest/OrderList route.
        /// </summary>
        [HttpGet("IORequest")]
        public async Task<IORequestInfo> GetInternalRequestAsync([FromQuery] int isn)
        {
            this.TokenService.ValidateToken(Request);
            IORequestInfo internalRequestInfo = await this.DBService.IORequestRepository.GetIORequestInfo(isn);
            return internalRequestInfo;
        }

        [HttpGet("PurchReq/MtList")]
        public async Task<List<ProductInfo>> GetPurchaseRequestMTListAsync([FromQuery] int isn)
        {
            this.TokenService.ValidateToken(Request);
            // The same repository call serves both product lists and differs only in the
            // ProductType filter: Material here, Service in the SrvList route.
            List<ProductInfo> result = await this.DBService.PurchReqRepository.GetPurReqProductListAsync(isn, ProductType.Material);
            return result;
        }

        [HttpGet("PurchReq/SrvList")]
        public async Task<List<ProductInfo>> GetPurchaseRequestSrvListAsync([FromQuery] int isn)
        {
            this.TokenService.ValidateToken(Request);
            List<ProductInfo> result = await this.DBService.PurchReqRepository.GetPurReqProductListAsync(isn, ProductType.Service);
            return result;
        }

        /// <summary>
        /// Returns the order lines of one internal request as ProductInfo items.
        /// </summary>
        [HttpGet("IORequest/OrderList")]
        public async Task<List<ProductInfo>> GetIORequestOrderListAsync([FromQuery] int isn)
        {
            this.TokenService.ValidateToken(Request);
            List<ProductInfo> result = await this.DBService.IORequestRepository.GetIORequestOrderListAsync(isn);
            return result;
        }
    }
}
