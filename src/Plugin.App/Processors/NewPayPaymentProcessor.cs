/*
 * Registers NewPay as an iikoFront payment system. Pay creates a sale for the order's items, shows
 * the waiting dialog, then asks for the status once more with force and saves the sale token in
 * the payment context. ReturnPayment cancels the sale named by that saved token. Every failure
 * reaches iikoFront as PaymentActionFailedException.
 */
using System;
using Plugin.App.Enums;
using Plugin.App.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Serilog;

namespace Plugin.App.Processors
{
    /// <summary>
    ///     The NewPay payment type of iikoFront: takes a payment through NewPay and refunds it.
    /// </summary>
    public class NewPayPaymentProcessor : IExternalPaymentProcessor
    {
        private readonly Func<IPurchaseService> _purchaseServiceFactory;
        private readonly IViewService _viewService;

        public NewPayPaymentProcessor(Func<IPurchaseService> purchaseServiceFactory, IViewService viewService)
        {
            _purchaseServiceFactory = purchaseServiceFactory;
            _viewService = viewService;
        }

        public string PaymentSystemKey => "new_pay_key";

        public string PaymentSystemName => "NewPay";

        public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, IPaymentDataContext context)
        {
            // A new service is created for each payment, and that same instance goes to the wait
            // dialog and to the final check.
            var purchaseService = _purchaseServiceFactory();
            var paymentData = purchaseService.GetPayData(sum, order.Items);
            if (!paymentData.Success)
                throw new PaymentActionFailedException(paymentData.ErrorMessage);

            _viewService.ShowWaitPaymentDialog(purchaseService, paymentData);

            // Success is checked again because the wait dialog received the same paymentData
            // object. Only Paid is accepted; any other status fails with the sale's message or a
            // generic one.
            if (!paymentData.Success || purchaseService.IsPaid(paymentData.SaleToken, true) != PayStatus.Paid)
                throw new PaymentActionFailedException(paymentData.ErrorMessage ?? "Оплата через NewPay не прошла.");

            context.Data = paymentData.SaleToken;
            Log.Information("{SaleToken} {Tag}", paymentData.SaleToken, "Pay");
        }

        public void ReturnPayment(decimal sum, IOrder order, IPaymentItem paymentItem, IPaymentDataContext context)
        {
            var result = _purchaseServiceFactory().CancelPay(context.Data);
            if (!result.Success)
                throw new PaymentActionFailedException(result.ErrorMessage);
        }
    }
}
