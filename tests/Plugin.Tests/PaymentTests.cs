/*
 * Exercises the NewPay payment flow end to end against the shared NewPayServer, with each test
 * building its own PluginHarness and disposing it at the end. Services come from the harness
 * container, and orders and payments go through its in-memory host. Guest actions are simulated by
 * requesting the sale's pay link on the server, optionally with "?cancel" to decline, and sale
 * state is checked by reading the server's sale JSON. Tests cover payment replacement, pay-link
 * polling, paying and refunding through the processor, and failures that stop a payment before any
 * dialog appears.
 */
using System;
using System.Linq;
using System.Threading;
using Autofac;
using Plugin.App.Enums;
using Plugin.App.Extensions;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.Sdk.Services;
using Clients.NewPay.Models;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.InMemory;
using Xunit;

namespace Plugin.Tests
{
    /// <summary>
    /// Classes in the "NewPay" collection run one after another, and xUnit passes the server in
    /// through the constructor.
    /// </summary>
    [Collection("NewPay")]
    public class PaymentTests
    {
        private readonly NewPayServer _server;

        public PaymentTests(NewPayServer server) => _server = server;

        /// <summary>A product, a service and a combo with modifiers: 2 x 30 + 20 + 2 x 171.</summary>
        private static Order NewOrder()
        {
            // ResultSum is 422 = 2 x 30 + 20 + 2 x 171. The combo's unit price of 171 is 100 + 50
            // + 10 + 5 + 3 + 2 + 1, the primary, secondary, common modifier and each available
            // modifier price.
            var order = new Order { ResultSum = 422 };
            order.Items.Add(new ProductItem { Amount = 2, Price = 30, Product = new Product { Name = "Coffee", Price = 30 } });
            // The service item sets no Amount, yet the sale expects amount 1 for "Delivery".
            order.Items.Add(new ServiceItem { Price = 20, Service = new Product { Name = "Delivery" } });
            var combo = new CompoundItem
            {
                Amount = 2,
                PrimaryComponent = new Component { Price = 100, Product = new Product { Name = "Burger" } },
                SecondaryComponent = new Component { Price = 50, Product = new Product { Name = "Fries" } }
            };
            combo.CommonModifiers.Add(new Component { Price = 10 });
            combo.AvailableCommonGroupModifiers.Add(new GroupModifier { Items = { new Product { Price = 5 } } });
            combo.AvailableCommonSimpleModifiers.Add(new Product { Price = 3 });
            combo.AvailableComponentGroupModifiers.Add(new GroupModifier { Items = { new Product { Price = 2 } } });
            combo.AvailableComponentSimpleModifiers.Add(new Product { Price = 1 });
            order.Items.Add(combo);
            return order;
        }

        [Fact]
        public void AddingTheNewPayPaymentReplacesEarlierNewPayAndZeroPaymentsAndKeepsPrepayments()
        {
            using var plugin = new PluginHarness(_server.Url);
            var cash = new PaymentType { Name = "Cash" };
            var order = new Order { ResultSum = 500 };
            // From these four payments the expected result keeps both cash payments in order. The
            // earlier NewPay payment and the zero-sum cash payment are dropped, and the new NewPay
            // payment of 400 matches the 500 total less the 100 prepayment.
            order.Payments.AddRange(new[]
            {
                new PaymentItem { IsPrepay = true, Type = cash, Sum = 100 },
                new PaymentItem { Type = cash, Sum = 50 },
                new PaymentItem { Type = plugin.NewPayType, Sum = 450 },
                new PaymentItem { Type = cash, Sum = 0 }
            });
            plugin.Host.Orders.Add(order);
            var operations = plugin.Container.Resolve<IOperationService>();

            operations.AddNewPayPaymentType(order, operations.AuthenticateByPin(PluginHarness.UserPin));

            Assert.Equal(new[] { "Cash 100", "Cash 50", "NewPay 400" }, order.Payments.Select(p => $"{((PaymentType)p.Type).Name} {p.Sum}"));
            // Once the host has no payment types, the NewPay type cannot be found, so adding the
            // payment must throw.
            plugin.Host.PaymentTypes.Clear();
            Assert.Null(operations.GetNewPayPaymentType());
            Assert.Throws<InvalidOperationException>(() => operations.AddNewPayPaymentType(order, operations.AuthenticateByPin(PluginHarness.UserPin)));
        }

        [Fact]
        public void TheGuestPaysThroughThePayLinkOrDeclines()
        {
            using var plugin = new PluginHarness(_server.Url);
            var purchase = plugin.Container.Resolve<IPurchaseService>();
            // GetPayData registers a sale on the server and returns the SaleToken for status
            // checks and the PayLink the guest would open.
            var data = purchase.GetPayData(422, NewOrder().Items);

            var sale = _server.Get($"/api/sale/{data.SaleToken}");
            Assert.Contains("\"sum\":422", sale);
            // Each item becomes one sale line with title, amount and unit price, and the combo is
            // listed under its primary component's name.
            Assert.Contains("[{\"title\":\"Coffee\",\"amount\":2,\"price\":30},{\"title\":\"Delivery\",\"amount\":1,\"price\":20},"
                            + "{\"title\":\"Burger\",\"amount\":2,\"price\":171}]", sale);
            Assert.Equal(PayStatus.NotPaid, purchase.IsPaid(data.SaleToken, true));

            // Requesting the pay link plays the guest paying, and the status change is then polled
            // for up to 15 seconds.
            _server.Get(data.PayLink);

            Assert.True(SpinWait.SpinUntil(() => purchase.IsPaid(data.SaleToken, false) == PayStatus.Paid, TimeSpan.FromSeconds(15)));
            Assert.Equal(PayStatus.Paid, purchase.IsPaid(data.SaleToken, true));

            // A second service instance runs the decline, and "?cancel" on the link marks that
            // sale Cancelled.
            var declined = plugin.Container.Resolve<IPurchaseService>();
            var declinedData = declined.GetPayData(422, NewOrder().Items);
            _server.Get(declinedData.PayLink + "?cancel");
            Assert.True(SpinWait.SpinUntil(() => declined.IsPaid(declinedData.SaleToken, false) == PayStatus.Cancelled, TimeSpan.FromSeconds(15)));
            Assert.Equal(PayStatus.Cancelled, declined.IsPaid(declinedData.SaleToken, true));
        }

        [Fact]
        public void TheProcessorTakesAPaymentAndRefundsIt()
        {
            using var plugin = new PluginHarness(_server.Url, fakeViewService: true);
            var order = NewOrder();
            plugin.Host.Orders.Add(order);
            var payment = new PaymentItem { Type = plugin.NewPayType, Sum = 422 };

            // The fake view service calls GuestAction with the pay data instead of showing a
            // dialog, so the guest's choice is scripted here.
            plugin.Views.GuestAction = (_, data) => _server.Get(data.PayLink + "?cancel");
            var declined = Assert.Throws<PaymentActionFailedException>(() => plugin.Host.Pay(order, payment));
            Assert.Equal("Оплата через NewPay не прошла.", declined.Message);

            plugin.Views.GuestAction = (_, data) => _server.Get(data.PayLink);
            plugin.Host.Pay(order, payment);
            // After a successful Pay, the payment context's Data holds the sale token, which is
            // used to read the sale back.
            var saleToken = plugin.Host.PaymentContexts[payment].Data;
            // Status 1 is expected after payment and 3 after the refund.
            Assert.Contains("\"status\":1", _server.Get($"/api/sale/{saleToken}"));

            plugin.Host.ReturnPayment(order, payment);
            Assert.Contains("\"status\":3", _server.Get($"/api/sale/{saleToken}"));
            // A second refund of the same sale and a refund under an unknown token are both
            // expected to complete without throwing.
            plugin.Host.ReturnPayment(order, payment);
            plugin.Host.PaymentContexts[payment].Data = "unknown";
            plugin.Host.ReturnPayment(order, payment);

            // Saving a config with an unreachable address makes the next refund fail with the
            // network message.
            plugin.Container.Resolve<BaseConfigurationService<NewPayConfig>>().Save(PluginHarness.Config("http://127.0.0.1:1"));
            var unreachable = Assert.Throws<PaymentActionFailedException>(() => plugin.Host.ReturnPayment(order, payment));
            Assert.Equal("Неудалось получить доступ к сервису.\nПроверьте доступ к сети интернет.", unreachable.Message);
        }

        [Theory]
        [InlineData("http://127.0.0.1:1", "test-api-key", "Неудалось получить доступ к сервису.\nПроверьте доступ к сети интернет.")]
        [InlineData(null, "wrong", "Система NewPay ответила ошибкой попробуйте еще раз.")]
        public void AFailedSaleRefusesThePaymentBeforeAnyDialog(string server, string apiKey, string message)
        {
            // A null server means the fixture server is used, so that case fails only on the wrong
            // API key.
            using var plugin = new PluginHarness(server ?? _server.Url, apiKey, fakeViewService: true);
            // GetPayData reports the failure through ErrorMessage instead of throwing, and Pay
            // surfaces the same text in its exception.
            Assert.Equal(message, plugin.Container.Resolve<IPurchaseService>().GetPayData(10, new IOrderRootItem[0]).ErrorMessage);

            var order = NewOrder();
            plugin.Host.Orders.Add(order);
            var error = Assert.Throws<PaymentActionFailedException>(() =>
                plugin.Host.Pay(order, new PaymentItem { Type = plugin.NewPayType, Sum = 422 }));

            Assert.Equal(message, error.Message);
            // No view was shown, so the failure is raised before any guest dialog.
            Assert.Empty(plugin.Views.Shown);
        }
    }
}
