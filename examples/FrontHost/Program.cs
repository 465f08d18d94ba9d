// The example that does iikoFront's part with the in-memory host: it loads the plug-in, presses its menu buttons,
// raises the pre-bill prompt, pays an order with NewPay and refunds it. Its windows need WPF: Windows only.
// Usage: FrontHost.exe [NewPay server, default http://127.0.0.1:5080]
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Clients.NewPay.Models;
using Plugin;
using Resto.Front.Api.InMemory;

var host = new FrontHost(Path.Combine(Path.GetTempPath(), "FrontHost")).Install();
var newPay = new PaymentType { Name = "NewPay", PaymentSystemKey = "new_pay_key" };
host.PaymentTypes.Add(newPay);
host.Users["YOUR_IIKO_USER_PIN"] = false; // the plug-in's user (GeneralConstantsService.IikoUserPin)
host.Users["1111"] = true; // an administrator
host.KeyboardAnswers.Enqueue("1111"); // the PIN that the NewPay settings ask for

var order = new Order { ResultSum = 150 };
order.Items.Add(new ProductItem { Amount = 1, Price = 150, Product = new Product { Name = "Кофе", Price = 150 } });
host.Orders.Add(order);

using (var file = File.Create(Path.Combine(host.ConfigsDirectory, "newpay_config.xml")))
    new XmlSerializer(typeof(NewPayConfig)).Serialize(file, new NewPayConfig
    {
        Server = args.FirstOrDefault() ?? "http://127.0.0.1:5080",
        ApiKey = "test-api-key",
        UserToken = "test-user-token",
        PosKey = "pos-1",
        PayLifetimeInSecond = 600
    });

using (new EntryPoint())
{
    foreach (var caption in host.PluginsMenu.Keys.ToList())
        host.PressButton(caption);

    host.RaiseBeforeOrderBill(order);

    var payment = new PaymentItem { Type = newPay, Sum = order.ResultSum };
    host.Pay(order, payment);
    Console.WriteLine($"Оплачено через NewPay: {payment.Sum}, продажа {host.PaymentContexts[payment].Data}");
    host.ReturnPayment(order, payment);
    Console.WriteLine("Оплата возвращена.");
}
