/*
 * Produces a PDF calculation sheet for the token's employee by running a job on the wages service.
 * The action authenticates, enqueues the job, polls its progress, then downloads and deletes the
 * result. A new WagesService is built for each request from the injected configuration. Its calls
 * must run in this order, because each step uses the response of the one before it.
 */
using QuataVik.Enterpise.Service.Model.WagesService;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using System;
using System.Threading.Tasks;

namespace QuataVik.Enterpise.Service.Controllers
{
    [Produces("application/json")]
    [ApiController]
    [Route("api/[controller]")]
    [TokenAuthorization]
    public class AS8XWagesController : ControllerBase
    {
        private readonly IConfiguration configuration;
        private readonly TokenService tokenService;
        
        public AS8XWagesController(IConfiguration configuration, TokenService tokenService)
        {
            this.configuration = configuration;
            this.tokenService = tokenService;
        }

        [HttpGet("PDF/CalcSheet")]
        public async Task<FileResult> GetCalcSheetPDF([FromQuery] int year, [FromQuery] int month)
        {
            // This call runs outside the try block, so a failure here is not wrapped in
            // RESTException.
            tokenService.ValidateToken(Request);
            try
            {
                DPRCalcSheetRequest calcSheetRequest = new DPRCalcSheetRequest
                {
                    EmployeeNumber = tokenService.EmployeeNumber,
                    Year = year,
                    Month = month
                };
                WagesService wages = new WagesService(configuration);

                AuthenticateRequest authenticateRequest = new AuthenticateRequest
                {
                    Username = configuration["wagesService:user"],
                    Password = configuration["wagesService:password"]
                };
                // Authentication happens on this WagesService instance before any job call is made
                // on it.
                await wages.Authenticate(authenticateRequest);

                // Start Job
                JobEnqueueResponse response = await wages.EnqueueDPRAsync(29, "DPRGetCalcSheet" , calcSheetRequest);

                // The state starts as New so that the loop below always polls at least once.
                JobState jobState = JobState.New;
                // Polls every 200 ms until the job reports Finished or Failed. Both states end the
                // loop, and the steps below run in either case.
                while (jobState != JobState.Finished && jobState != JobState.Failed)
                {
                    System.Threading.Thread.Sleep(200);
                    jobState = (await wages.GetProgressAsync(response)).State;
                }
                JobResultRequest resultRequest = new JobResultRequest
                {
                    Id = response.Id,
                    Delete = true
                };
                JobResultResponse result = await wages.GetResultAsync(resultRequest);
                // The content is downloaded before DeleteAsync removes the job result.
                var resultFile = File(await wages.DownloadAsync(result), "application/pdf");
                await wages.DeleteAsync(result);
                return resultFile;
            }
            catch (Exception ex)
            {
                // Any failure inside the try is rethrown as a RESTException with the same message
                // and the original exception as its inner exception.
                throw new RESTException(ex.Message, ex);
            }
        }
    }
}
