using Clients.NewPay.Models;
using RestSharp;

namespace Clients.NewPay
{
    /// <summary>
    ///     The HTTP client of one NewPay account: every request carries its ApiKey and UserToken.
    /// </summary>
    public abstract class NewPayClient
    {
        protected NewPayClient(NewPayConfig settings)
        {
            Settings = settings;
            Client = new RestClient(settings.Server);
            Client.AddDefaultHeader("ApiKey", settings.ApiKey ?? string.Empty);
            Client.AddDefaultHeader("UserToken", settings.UserToken ?? string.Empty);
        }

        protected NewPayConfig Settings { get; }
        protected RestClient Client { get; }
    }
}
