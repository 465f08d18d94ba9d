using System.Collections.Generic;
using Plugin.App.Enums;
using Plugin.App.Models;
using Resto.Front.Api.Data.Orders;

namespace Plugin.App.Interfaces
{
    /// <summary>
    ///     One NewPay payment: the sale, its status, its cancel and its refund.
    /// </summary>
    public interface IPurchaseService
    {
        NewPayPaymentData GetPayData(decimal cost, IReadOnlyCollection<IOrderRootItem> items);
        void CancelPay();
        NewPayPaymentData CancelPay(string saleToken);
        PayStatus IsPaid(string saleToken, bool force);
    }
}
