/*
 * Connects to the NewPay payment client to create, check and cancel payments, turning each
 * response into a NewPayPaymentData or PayStatus. GetPayData converts order items into NewPay
 * lines and creates the payment. On Windows 6.2 or later it also subscribes to a socket callback,
 * and OnPay stores that callback's outcome in the app cache under "PayCallback {saleToken}".
 * IsPaid reads the same key. Where the callback exists, polling only sees a result once it has
 * arrived. On older systems the cache entry itself runs a server check at most every five seconds.
 * Forced checks always query the server.
 */
using Clients.NewPay.Enums;
using Clients.NewPay.Models;
using LazyCache;
using Plugin.App.Enums;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Clients.NewPay.Payment;

namespace Plugin.App.Services
{
    public class PurchaseService : IPurchaseService
    {
        private readonly IPaymentClient _paymentClient;
        private readonly IAppCache _appCache;
        /// <summary>
        /// One event, created unsignalled, handed to every callback subscription this service
        /// makes.
        /// </summary>
        private readonly ManualResetEvent _exitEvent;

        public PurchaseService(IPaymentClient paymentClient, IAppCache appCache)
        {
            _paymentClient = paymentClient;
            _appCache = appCache;
            _exitEvent = new ManualResetEvent(initialState: false);
        }

        /// <summary>
        /// Checks run in order, and the first failing one sets the message: no response, an
        /// unsuccessful HTTP status, a non-success Code, then an empty QrKey. The socket
        /// subscription is made only after all pass.
        /// </summary>
        public NewPayPaymentData GetPayData(decimal cost, IReadOnlyCollection<IOrderRootItem> items)
        {
            var response = _paymentClient.Create(cost, GetItemsFromOrder(items));

            // A status code of 0 is reported as lost network access rather than as a service
            // error.
            if (response.StatusCode == 0)
                return new NewPayPaymentData
                {
                    Success = false,
                    ErrorMessage = "Неудалось получить доступ к сервису.\nПроверьте доступ к сети интернет."
                };

            if (!response.IsSuccessStatusCode)
                return new NewPayPaymentData
                {
                    Success = false,
                    ErrorMessage = "Система NewPay ответила ошибкой попробуйте еще раз."
                };

            if (response.Data?.Code != ResponseCode.Success)
                return new NewPayPaymentData
                {
                    Success = false,
                    ErrorMessage = "Система NewPay ответила ошибкой попробуйте еще раз."
                };

            if (string.IsNullOrEmpty(response.Data?.QrKey))
                return new NewPayPaymentData
                {
                    Success = false,
                    ErrorMessage = "Система NewPay ответила ошибкой попробуйте еще раз."
                };

            // Version gate. For example, 6.1 skips the subscription, while 6.2 and any major
            // version above 6 subscribe. IsPaid repeats the same test to choose direct server
            // checks instead.
            var os = Environment.OSVersion.Version;
            Log.Information("[OS version] minor: {minor}, major: {major}", os.Minor, os.Major);
            if (os.Major >= 6) //Vista and upper
                if (os.Major > 6 || os.Minor >= 2)
                    _paymentClient.SubscribeOnPayCallback(
                        webSocketAddress: response.Data.DataSocket!.WebWocketServer,
                        saleToken: response.Data.SaleToken,
                        onPayCallback: OnPay,
                        exitEvent: _exitEvent
                    );

            // QrKey becomes the PayLink shown as the guest QR code; SaleToken is the key for later
            // status checks and returns.
            return new NewPayPaymentData
            {
                SaleToken = response.Data.SaleToken,
                PayLink = response.Data.QrKey,
                Success = true
            };
        }

        /// <summary>
        /// Only tells the client to cancel and returns nothing; the wait dialog's cancel callback
        /// uses this overload.
        /// </summary>
        public void CancelPay()
        {
            _paymentClient.Cancel();
        }

        /// <summary>
        /// Requests a return for the given sale token and maps the response to a NewPayPaymentData.
        /// </summary>
        public NewPayPaymentData CancelPay(string saleToken)
        {
            var response = _paymentClient.Return(saleToken);

            if (response.StatusCode == 0)
                return new NewPayPaymentData
                {
                    Success = false,
                    ErrorMessage = "Неудалось получить доступ к сервису.\nПроверьте доступ к сети интернет."
                };

            if (!response.IsSuccessStatusCode)
                return new NewPayPaymentData
                {
                    Success = false,
                    ErrorMessage = "Система NewPay ответила ошибкой попробуйте еще раз."
                };

            // An operation already being refunded, or not found, is logged and treated as a
            // successful cancel, so repeated cancels of the same token do not fail. Any other
            // outcome needs both CodeError and Code to be Success.
            if (response.Data?.CodeError == ResponseCodeError.OperationInFundsProcess)
                Log.Information("Операция уже в статусе возврата.");
            else if (response.Data?.CodeError == ResponseCodeError.OperationNotFound)
            {
                Log.Information("Операция не найдена.");
            }
            else
            {
                if (response.Data?.CodeError != ResponseCodeError.Success)
                    return new NewPayPaymentData
                    {
                        Success = false,
                        ErrorMessage = "Система NewPay ответила ошибкой попробуйте еще раз."
                    };

                if (response.Data?.Code != ResponseCode.Success)
                    return new NewPayPaymentData
                    {
                        Success = false,
                        ErrorMessage = "Система NewPay ответила ошибкой попробуйте еще раз."
                    };
            }

            Log.Information("{SaleToken} {Tag}", saleToken, "Cancel");
            return new NewPayPaymentData
            {
                Success = true
            };
        }

        /// <summary>
        /// With force set, the cache is skipped and the server is asked directly.
        /// </summary>
        public PayStatus IsPaid(string saleToken, bool force)
        {
            if (force)
                return ForcePaidCheck(saleToken);

            // Same key OnPay writes to. If the callback has already stored a status, GetOrAdd
            // returns it without running the factory.
            return _appCache.GetOrAdd($"PayCallback {saleToken}", options =>
            {
                var os = Environment.OSVersion.Version;
                if (os.Major < 6 || os.Major == 6 && os.Minor < 2)
                {
                    // Caches the server answer for 5 seconds. A dialog polling several times a
                    // second then causes at most one CheckPayment request per 5 seconds.
                    options.AbsoluteExpiration = DateTimeOffset.Now.AddSeconds(5);
                    return ForcePaidCheck(saleToken);
                }

                // With a callback expected, this NotPaid entry lives only 100 ms. OnPay's Add
                // replaces the entry whenever the callback arrives.
                options.AbsoluteExpiration = DateTimeOffset.Now.AddMilliseconds(100);
                return PayStatus.NotPaid;
            });
        }

        /// <summary>
        /// Any transport or protocol failure, including a non-Success CodeError or Code, maps to
        /// NoConnection rather than NotPaid.
        /// </summary>
        private PayStatus ForcePaidCheck(string saleToken)
        {
            var response = _paymentClient.CheckPayment(saleToken);

            if (response.StatusCode == 0)
                return PayStatus.NoConnection;

            if (!response.IsSuccessStatusCode)
                return PayStatus.NoConnection;

            if (response.Data?.CodeError != ResponseCodeError.Success)
                return PayStatus.NoConnection;

            if (response.Data?.Code != ResponseCode.Success)
                return PayStatus.NoConnection;

            // A false result with status Canceled becomes Cancelled; a false result with any other
            // status counts as NotPaid.
            if (response.Data is { Result: false, Status: (int)TransactionStatus.Canceled })
                return PayStatus.Cancelled;

            return response.Data.Result == true ? PayStatus.Paid : PayStatus.NotPaid;
        }

        /// <summary>
        /// Result is matched as a nullable value: true gives Paid, false gives Cancelled and null
        /// gives NotPaid.
        /// </summary>
        private void OnPay(OnPayCallbackResponse response)
        {
            _appCache.Add($"PayCallback {response.SaleToken}",
                response.Result switch
                {
                    false => PayStatus.Cancelled,
                    true => PayStatus.Paid,
                    _ => PayStatus.NotPaid
                });
        }

        /// <summary>
        /// Maps order root items to NewPay lines. Items whose title ends up empty are dropped, and
        /// any exception yields an empty list, so the payment is still created without item lines.
        /// </summary>
        private List<OrderItem> GetItemsFromOrder(IReadOnlyCollection<IOrderRootItem> items)
        {
            try
            {
                return items.Select(item =>
                    {
                        // A service item is sent as one unit at its price.
                        if (item is IOrderServiceItem service)
                            return new OrderItem
                            {
                                Amount = 1,
                                Price = service.Price,
                                Title = service.Service?.Name ?? string.Empty
                            };

                        if (item is IOrderProductItem product)
                            return new OrderItem
                            {
                                Amount = product.Amount, Price = product.Price,
                                Title = product.Product?.Name ?? string.Empty
                            };

                        // Items of any other kind get an empty title, and the filter below removes
                        // them.
                        if (item is not IOrderCompoundItem combo)
                            return new OrderItem
                            {
                                Title = string.Empty,
                            };

                        // Combo price starts from both component prices, each 0 when missing. For
                        // example, 300 and 200 plus one common modifier with ResultSum 50 give 550
                        // before the available modifier prices are added.
                        var comboCost = (combo.PrimaryComponent?.Price ?? 0) + (combo.SecondaryComponent?.Price ?? 0);
                        var modifiersCost = combo.CommonModifiers?.Sum(modifier => modifier.ResultSum);
                        comboCost += modifiersCost ?? 0;

                        // Summing nullable prices ignores products without a price; a null
                        // collection adds 0.
                        var childModifiersCost = combo.AvailableCommonGroupModifiers?.Sum(modifier =>
                            modifier.Items.Sum(childModifier => childModifier.Product?.Price));
                        comboCost += childModifiersCost ?? 0;

                        var simpleCost =
                            combo.AvailableCommonSimpleModifiers?.Sum(modifier => modifier.Product.Price) ?? 0;
                        comboCost += simpleCost;

                        // Component-level group and simple modifiers are added the same way as the
                        // common ones above.
                        var primaryChildModifiersCost = combo.AvailableComponentGroupModifiers?.Sum(modifier =>
                            modifier.Items.Sum(childModifier => childModifier.Product?.Price));
                        comboCost += primaryChildModifiersCost ?? 0;
                        var primarySimpleCost =
                            combo.AvailableComponentSimpleModifiers?.Sum(modifier => modifier.Product.Price) ?? 0;
                        comboCost += primarySimpleCost;


                        // Amount is the combo count and Price the per-combo total built above; the
                        // title comes from the primary component's product.
                        return new OrderItem
                        {
                            Amount = combo.Amount,
                            Price = comboCost,
                            Title = combo.PrimaryComponent?.Product?.Name ?? string.Empty
                        };
                    })
                    .Where(item => item.Title != string.Empty)
                    .ToList();
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return new List<OrderItem>();
            }
        }
    }
}
