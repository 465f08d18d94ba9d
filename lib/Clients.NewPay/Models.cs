/*
 * Data carried between the plug-in and the NewPay service. NewPayConfig holds the account
 * settings, and the example writes it to newpay_config.xml with XmlSerializer. PaymentClient sends
 * CreateSaleRequest as a JSON body and reads the responses from RestSharp. It reads
 * OnPayCallbackResponse from websocket messages.
 */
using System.Collections.Generic;
using Clients.NewPay.Enums;

namespace Clients.NewPay.Models
{
    /// <summary>
    /// NewPayClient makes Server the base address and sends ApiKey and UserToken as default
    /// headers, with null sent as an empty header. PaymentClient copies PosKey and
    /// PayLifetimeInSecond into every sale it creates.
    /// </summary>
    public class NewPayConfig
    {
        public string Server { get; set; }
        public string ApiKey { get; set; }
        public string UserToken { get; set; }
        public string PosKey { get; set; }
        public int PayLifetimeInSecond { get; set; }
    }

    public class PosResponse
    {
        public string PosKey { get; set; }
        public string PosName { get; set; }
    }

    public class OrderItem
    {
        public string Title { get; set; }
        public decimal Amount { get; set; }
        public decimal Price { get; set; }
    }

    public class CreateSaleRequest
    {
        public string PosKey { get; set; }
        public decimal Sum { get; set; }
        public List<OrderItem> Items { get; set; }
        public int PayLifetimeInSecond { get; set; }
    }

    public class DataSocket
    {
        public string WebWocketServer { get; set; }
    }

    public class CreateSaleResponse
    {
        public ResponseCode Code { get; set; }
        public string SaleToken { get; set; }
        public string QrKey { get; set; }
        public DataSocket DataSocket { get; set; }
    }

    public class ReturnResponse
    {
        public ResponseCodeError CodeError { get; set; }
        public ResponseCode Code { get; set; }
    }

    /// <summary>
    /// It inherits CodeError and Code from ReturnResponse, so a status check carries the same codes
    /// as a refund.
    /// </summary>
    public class CheckPaymentResponse : ReturnResponse
    {
        public bool? Result { get; set; }
        public int Status { get; set; }
    }

    public class OnPayCallbackResponse
    {
        public string SaleToken { get; set; }
        /// <summary>
        /// PaymentClient's listener hands every callback for its sale to the caller, but it stops
        /// listening only when Result is set; null keeps it waiting.
        /// </summary>
        public bool? Result { get; set; }
    }
}

namespace Clients.NewPay.Enums
{
    public enum ResponseCode
    {
        Success,
        Error
    }

    public enum ResponseCodeError
    {
        Success,
        OperationInFundsProcess,
        OperationNotFound,
        OperationNotPaid
    }

    public enum TransactionStatus
    {
        Created,
        Paid,
        Canceled,
        Refunded
    }
}
