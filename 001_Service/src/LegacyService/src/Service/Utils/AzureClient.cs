/*
 * Serializes an EnterpriseSMSRequest to JSON with Newtonsoft and POSTs it to a fixed queue
 * endpoint.
 */
using QuataVik.Enterpise.Service.Entities;
using Newtonsoft.Json;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace QuataVik.Enterpise.Service.Utils
{
    public class AzureClient
    {
        public const string AzureQueueAddress = "https://cloud.queuehost.example/api/4X/EnterpriseSMSRequest";

        public async Task SendToAzure(EnterpriseSMSRequest request)
        {   
            var jsonString = JsonConvert.SerializeObject(request);            
            var content = new StringContent(jsonString, Encoding.UTF8, "application/json");
            var client = new HttpClient();
            // The response is not read, so a non-success status code does not reach the caller;
            // only transport failures throw.
            await client.PostAsync(AzureQueueAddress, content);
        }

    }
}
