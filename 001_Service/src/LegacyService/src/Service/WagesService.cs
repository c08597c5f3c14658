/*
 * Calls a remote wages service through a WagesClient whose address comes from
 * wagesService:address. Authenticate stores a login token and a new session GUID on the client for
 * the calls that follow. A DPR job is enqueued, polled for progress and its result fetched. The
 * result's container and blob name then drive DownloadAsync and DeleteAsync.
 */
using QuataVik.Enterpise.Service.Helpers;
using QuataVik.Enterpise.Service.Model;
using QuataVik.Enterpise.Service.Model.WagesService;
using QuataVik.Enterpise.Service.Utils;
using Microsoft.Extensions.Configuration;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;

namespace QuataVik.Enterpise.Service
{
    public class WagesService
    {
        WagesClient _client;
        string _address;

        /// <summary>
        /// Most calls allow 15 seconds. DeleteAsync passes no timeout and uses whatever the client
        /// defaults to.
        /// </summary>
        static readonly TimeSpan timeout = new TimeSpan(hours: 0, minutes: 0, seconds: 15);
        static readonly TimeSpan timeoutLong = new TimeSpan(hours: 0, minutes: 0, seconds: 30);

        public WagesService(IConfiguration configuration)
        {
            _address = configuration["wagesService:address"];
            _client = new WagesClient(_address);
        }

        public async Task Authenticate(AuthenticateRequest request)
        {
            // The token is fetched before the GUID is generated, so a failed login throws before
            // either client property changes.
            _client.Token = await GetTokenAsync(request);

            _client.SessionGuid = GenerateGUID();
        }

        public async Task<string> GetTokenAsync(AuthenticateRequest request)
        {
            // Execute is synchronous, so Task.Run moves the call onto the thread pool and keeps
            // the caller's thread free while waiting.
            var response = await Task.Run(() => _client.Execute<AuthenticateResponse>(Method.POST, "api/Login", request, timeout));
            return response.Token;
        }

		public string GenerateGUID()
		{
			return Guid.NewGuid().ToString();
		}

		public async Task<JobEnqueueResponse> EnqueueDPRAsync(int type, string DPRName, object requestObject)
        {
            var header = new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("WKDATE", DateTime.Now.FormatYYYYMMDD())                    
            };
            var response = await Task.Run(() => _client.Execute<JobEnqueueResponse>(Method.POST, $"api/DPR/enqueue/{type}/{DPRName}", requestObject, timeout, null, header));
            return response;
        }

        public async Task<DPRJobProgress> GetProgressAsync(JobEnqueueResponse enqueued)
        {
            var response = await Task.Run(() => _client.Execute<DPRJobProgress>(Method.POST, $"api/DPR/progress", enqueued, timeout));
            return response;
        }

        public async Task<JobResultResponse> GetResultAsync(JobResultRequest request)
        {   
            var response = await Task.Run(() => _client.Execute<JobResultResponse>(Method.POST, $"api/DPR/result", request, timeout));
            return response;
        }

        public async Task<byte[]> DownloadAsync(JobResultResponse request)
        {
            // The blob name is sent as a named parameter, while the container goes into the path.
            List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("blobName", request.blobName) };

            var response = await Task.Run(() => _client.DownloadData(Method.GET, $"api/BLOB/{request.container}", timeout: timeout, parameters: parameters));
            return response;
        }

        public async Task<bool> DeleteAsync(JobResultResponse request)
        {   
            // Unlike the download, the blob name is part of the path here.
            var response = await Task.Run(() => _client.Execute<bool>(Method.DELETE, $"api/BLOB/{request.container}/{request.blobName}"));
            return response;
        }
    }
}
