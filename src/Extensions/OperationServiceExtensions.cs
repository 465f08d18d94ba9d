/*
 * Extensions on the iikoFront operation service that find the NewPay payment type and put it on an
 * order. GetNewPayPaymentType picks the payment type whose payment-system key matches a fixed
 * string. AddNewPayPaymentType calls it, clears earlier NewPay or zero-sum items, adds one NewPay
 * item for the unpaid remainder, and commits everything in a single edit session.
 */
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using Serilog;
using System;
using System.Linq;

namespace Plugin.App.Extensions
{
    public static class OperationServiceExtensions
    {
        public static IPaymentType GetNewPayPaymentType(this IOperationService operationService)
        {
            // A null service falls back to the plugin context's operations.
            operationService ??= PluginContext.Operations;
            
            try
            {
                // First throws when no type matches, and the catch turns that into a logged error
                // and a null result.
                return operationService.GetPaymentTypes()
                    .First(i => operationService.GetPaymentSystemKey(i) == "new_pay_key");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Не удалось получить тип оплаты {TypeName}: {ErrorMessage}", "new_pay_key", ex.Message);
                return null;
            }
        }

        public static void AddNewPayPaymentType(this IOperationService operationService, IOrder order, ICredentials credentials)
        {
            // A null result here becomes an exception, so callers never get a silent no-op when
            // the type is missing.
            var paymentType = GetNewPayPaymentType(operationService)
                ?? throw new InvalidOperationException("Тип оплаты NewPay не найден среди типов оплаты терминала.");

            var newExternalPaymentItemAdditionalData = new ExternalPaymentItemAdditionalData {CustomData = null};
            var editSession = operationService.CreateEditSession();
            // Reloads the order by id so the payment list and sums reflect the current state, not
            // the passed-in snapshot.
            order = operationService.GetOrderById(order.Id);

            // Removes non-prepay items that are already NewPay or have a zero sum, so repeated
            // calls do not stack NewPay items.
            order.Payments.Where(payment => !payment.IsPrepay)
                .Where(payment => payment.Type.Id == paymentType.Id || payment.Sum == 0)
                .ToList()
                .ForEach(payment => editSession.DeletePaymentItem(payment, order));
            
            // Remainder to charge. For example, a ResultSum of 1500 with 500 already processed
            // adds a NewPay item of 1000.
            var paymentSum = order.ResultSum - order.ProcessedPaymentsSum;
            
            editSession.AddPaymentItem(paymentSum, newExternalPaymentItemAdditionalData, paymentType, order);
            operationService.SubmitChanges(credentials, editSession);
        }
    }
}
