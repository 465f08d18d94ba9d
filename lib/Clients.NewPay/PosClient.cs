/*
 * Fetches the NewPay account's cash registers through the shared RestClient, which already sends
 * the ApiKey and UserToken headers; GetPosList wraps GetPos and returns the list only for a
 * successful response.
 */
using System.Collections.Generic;
using Clients.NewPay.Models;
using RestSharp;

namespace Clients.NewPay.Pos
{
    public interface IPosClient
    {
        RestResponse<List<PosResponse>> GetPos();
        List<PosResponse> GetPosList();
    }

    public class PosClient : NewPayClient, IPosClient
    {
        public PosClient(NewPayConfig settings) : base(settings)
        {
        }

        /// <summary>The account's cash registers.</summary>
        public RestResponse<List<PosResponse>> GetPos() => Client.Execute<List<PosResponse>>(new RestRequest("api/pos"));

        /// <summary>The account's cash registers, or null when the call failed.</summary>
        public List<PosResponse> GetPosList()
        {
            var response = GetPos();
            // Callers must check for null, because an unsuccessful status or a failed transport
            // gives null here rather than an empty list.
            return response.IsSuccessful ? response.Data : null;
        }
    }
}
