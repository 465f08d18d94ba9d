/*
 * Calls the NewPay sale API for one configured account. Create opens a sale, CheckPayment reads it
 * and Return refunds it, each as a single blocking RestSharp call. SubscribeOnPayCallback follows
 * the sale's result over a websocket on a pool thread. The listener ends when a result arrives or
 * when the exit event is set, either by the caller or by Cancel.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Clients.NewPay.Models;
using RestSharp;
using Websocket.Client;

namespace Clients.NewPay.Payment
{
    public interface IPaymentClient
    {
        RestResponse<CreateSaleResponse> Create(decimal sum, List<OrderItem> items);
        RestResponse<CheckPaymentResponse> CheckPayment(string saleToken);
        RestResponse<ReturnResponse> Return(string saleToken);
        void SubscribeOnPayCallback(string webSocketAddress, string saleToken, Action<OnPayCallbackResponse> onPayCallback, ManualResetEvent exitEvent);
        void Cancel();
    }

    public class PaymentClient : NewPayClient, IPaymentClient
    {
        /// <summary>
        /// Web defaults match JSON names such as "saleToken" to SaleToken regardless of case.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions(JsonSerializerDefaults.Web);
        private ManualResetEvent _exitEvent;

        public PaymentClient(NewPayConfig settings) : base(settings)
        {
        }

        /// <summary>
        /// The request goes to api/sale under Settings.Server. PosKey and the lifetime always come
        /// from the settings, not from the caller.
        /// </summary>
        public RestResponse<CreateSaleResponse> Create(decimal sum, List<OrderItem> items) =>
            Client.Execute<CreateSaleResponse>(new RestRequest("api/sale", Method.Post).AddJsonBody(new CreateSaleRequest
            {
                PosKey = Settings.PosKey,
                Sum = sum,
                Items = items,
                PayLifetimeInSecond = Settings.PayLifetimeInSecond
            }));

        public RestResponse<CheckPaymentResponse> CheckPayment(string saleToken) =>
            Client.Execute<CheckPaymentResponse>(new RestRequest("api/sale/{token}").AddUrlSegment("token", saleToken));

        public RestResponse<ReturnResponse> Return(string saleToken) =>
            Client.Execute<ReturnResponse>(new RestRequest("api/sale/{token}/return", Method.Post).AddUrlSegment("token", saleToken));

        /// <summary>
        ///     Listens on a background thread until the sale's result has come or <paramref name="exitEvent" /> is set.
        /// </summary>
        public void SubscribeOnPayCallback(string webSocketAddress, string saleToken,
            Action<OnPayCallbackResponse> onPayCallback, ManualResetEvent exitEvent)
        {
            // Only the latest subscription's event is kept, so Cancel reaches only the most recent
            // listener. Before any subscription, Cancel does nothing.
            _exitEvent = exitEvent;
            Task.Run(() =>
            {
                using var resultCame = new ManualResetEvent(false);
                using var client = new WebsocketClient(new Uri(webSocketAddress));
                // The ?. lets a message that deserializes to null pass the filter without
                // throwing. Messages for other sale tokens are dropped.
                using var subscription = client.MessageReceived
                    .Select(message => JsonSerializer.Deserialize<OnPayCallbackResponse>(message.Text, JsonOptions))
                    .Where(response => response?.SaleToken == saleToken)
                    .Subscribe(response =>
                    {
                        onPayCallback(response);
                        if (response.Result.HasValue)
                            resultCame.Set();
                    });
                // When WaitAny returns, the using declarations dispose the subscription, then the
                // websocket, then resultCame, which closes the connection.
                client.Start().Wait();
                WaitHandle.WaitAny(new WaitHandle[] { exitEvent, resultCame });
            });
        }

        /// <summary>
        /// Setting the event wakes the background task's WaitAny, so it disposes the websocket. The
        /// caller's callback gets no further message.
        /// </summary>
        public void Cancel() => _exitEvent?.Set();
    }
}
