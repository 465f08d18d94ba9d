/*
 * Plain result of a NewPay payment request: sale token, pay link, success flag and error text.
 */
namespace Plugin.App.Models
{
    public class NewPayPaymentData
    {
        public string SaleToken { get; set; }
        public string PayLink { get; set; }
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
    }
}
