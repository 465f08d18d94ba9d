// Stand-in for iikoFront: a small in-memory host that plays its part for the tests and the example.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.InMemory
{
    public class FrontHost : IOperationService, IPluginIntegrationService, INotificationService, ILog, IViewManager
    {
        private readonly List<Credentials> _credentials = new List<Credentials>();
        private readonly Subject<(IOrder Order, IViewManager ViewManager)> _beforeOrderBill = new Subject<(IOrder, IViewManager)>();

        public FrontHost(string configsDirectory)
        {
            ConfigsDirectory = configsDirectory;
            Directory.CreateDirectory(configsDirectory);
        }

        public string ConfigsDirectory { get; }
        /// <summary>The users' PINs, each with whether that user is an administrator.</summary>
        public Dictionary<string, bool> Users { get; } = new Dictionary<string, bool>();
        public List<PaymentType> PaymentTypes { get; } = new List<PaymentType>();
        public List<Order> Orders { get; } = new List<Order>();
        public Dictionary<string, IExternalPaymentProcessor> PaymentSystems { get; } = new Dictionary<string, IExternalPaymentProcessor>();
        public List<IChequeTaskProcessor> ChequeTaskProcessors { get; } = new List<IChequeTaskProcessor>();
        public Dictionary<string, Action<IViewManager>> PluginsMenu { get; } = new Dictionary<string, Action<IViewManager>>();
        public Dictionary<PaymentItem, IPaymentDataContext> PaymentContexts { get; } = new Dictionary<PaymentItem, IPaymentDataContext>();

        /// <summary>What the keyboard dialog answers, in turn; null is a cancel.</summary>
        public Queue<string> KeyboardAnswers { get; } = new Queue<string>();

        /// <summary>Makes this host the one that <see cref="PluginContext"/> serves.</summary>
        public FrontHost Install()
        {
            PluginContext.Operations = this;
            PluginContext.Integration = this;
            PluginContext.Notifications = this;
            PluginContext.Log = this;
            return this;
        }

        public void PressButton(string caption) => PluginsMenu[caption](this);

        public void RaiseBeforeOrderBill(IOrder order) => _beforeOrderBill.OnNext((order, this));

        public void Pay(Order order, PaymentItem item)
        {
            var context = new PaymentDataContext();
            PaymentSystems[GetPaymentSystemKey(item.Type)].Pay(item.Sum, order, item, context);
            PaymentContexts[item] = context;
        }

        public void ReturnPayment(Order order, PaymentItem item) =>
            PaymentSystems[GetPaymentSystemKey(item.Type)].ReturnPayment(item.Sum, order, item, PaymentContexts[item]);

        #region IOperationService

        public IReadOnlyList<IPaymentType> GetPaymentTypes() => PaymentTypes;
        public string GetPaymentSystemKey(IPaymentType paymentType) => ((PaymentType)paymentType).PaymentSystemKey;
        public IEditSession CreateEditSession() => new EditSession();
        public IOrder GetOrderById(Guid id) => Orders.Single(order => order.Id == id);

        public void SubmitChanges(ICredentials credentials, IEditSession editSession)
        {
            if (!_credentials.Contains(credentials))
                throw new UnauthorizedAccessException("Unknown credentials.");
            ((EditSession)editSession).Changes.ForEach(change => change(this));
        }

        public ICredentials AuthenticateByPin(string pin)
        {
            if (pin == null || !Users.ContainsKey(pin))
                throw new UnauthorizedAccessException("Unknown PIN.");
            var credentials = new Credentials(pin);
            _credentials.Add(credentials);
            return credentials;
        }

        public bool IsAdministrator(ICredentials credentials) =>
            _credentials.Contains(credentials) && Users[((Credentials)credentials).Pin];

        public IDisposable RegisterPaymentSystem(IExternalPaymentProcessor processor)
        {
            PaymentSystems.Add(processor.PaymentSystemKey, processor);
            return Disposable.Create(() => PaymentSystems.Remove(processor.PaymentSystemKey));
        }

        public IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor processor)
        {
            ChequeTaskProcessors.Add(processor);
            return Disposable.Create(() => ChequeTaskProcessors.Remove(processor));
        }

        public IDisposable AddButtonToPluginsMenu(string caption, Action<IViewManager> callback)
        {
            PluginsMenu.Add(caption, callback);
            return Disposable.Create(() => PluginsMenu.Remove(caption));
        }

        #endregion

        public string GetConfigsDirectoryPath() => ConfigsDirectory;
        public IObservable<(IOrder Order, IViewManager ViewManager)> BeforeOrderBill => _beforeOrderBill;
        public void Info(string message) => Console.WriteLine("INFO " + message);
        public void Warn(string message) => Console.WriteLine("WARN " + message);
        public void Error(string message, Exception exception) => Console.WriteLine("ERROR " + message + Environment.NewLine + exception);

        public string ShowKeyboard(string caption, string initialText = null, bool isPassword = false) =>
            KeyboardAnswers.Count > 0 ? KeyboardAnswers.Dequeue() : null;

        private sealed class Credentials : ICredentials
        {
            public Credentials(string pin) => Pin = pin;
            public string Pin { get; }
        }

        private sealed class PaymentDataContext : IPaymentDataContext
        {
            public string Data { get; set; }
        }

        private sealed class EditSession : IEditSession
        {
            public List<Action<FrontHost>> Changes { get; } = new List<Action<FrontHost>>();

            public void DeletePaymentItem(IPaymentItem paymentItem, IOrderStub order) =>
                Changes.Add(host => host.Orders.Single(o => o.Id == order.Id).Payments.Remove((PaymentItem)paymentItem));

            public void AddPaymentItem(decimal sum, ExternalPaymentItemAdditionalData additionalData, IPaymentType paymentType, IOrderStub order) =>
                Changes.Add(host => host.Orders.Single(o => o.Id == order.Id).Payments.Add(new PaymentItem { Sum = sum, Type = paymentType }));
        }
    }

    #region Plain data

    public class PaymentType : IPaymentType
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Name { get; set; }
        public string PaymentSystemKey { get; set; }
    }

    public class PaymentItem : IPaymentItem
    {
        public bool IsPrepay { get; set; }
        public IPaymentType Type { get; set; }
        public decimal Sum { get; set; }
    }

    public class Order : IOrder
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public List<PaymentItem> Payments { get; } = new List<PaymentItem>();
        public List<IOrderRootItem> Items { get; } = new List<IOrderRootItem>();
        public decimal ResultSum { get; set; }
        /// <summary>Prepayments are the payments already processed.</summary>
        public decimal ProcessedPaymentsSum => Payments.Where(payment => payment.IsPrepay).Sum(payment => payment.Sum);
        IReadOnlyList<IPaymentItem> IOrder.Payments => Payments;
        IReadOnlyList<IOrderRootItem> IOrder.Items => Items;
    }

    public class Product : IProduct, IService, ISimpleModifier
    {
        public string Name { get; set; }
        public decimal Price { get; set; }
        IProduct ISimpleModifier.Product => this;
    }

    public class ProductItem : IOrderProductItem
    {
        public decimal Amount { get; set; } = 1;
        public decimal Price { get; set; }
        public IProduct Product { get; set; }
    }

    public class ServiceItem : IOrderServiceItem
    {
        public decimal Price { get; set; }
        public IService Service { get; set; }
    }

    public class Component : IOrderCompoundItemComponent, IOrderModifierItem
    {
        public decimal Price { get; set; }
        public IProduct Product { get; set; }
        public decimal ResultSum => Price;
    }

    public class GroupModifier : IGroupModifier
    {
        public List<ISimpleModifier> Items { get; } = new List<ISimpleModifier>();
        IReadOnlyList<ISimpleModifier> IGroupModifier.Items => Items;
    }

    public class CompoundItem : IOrderCompoundItem
    {
        public decimal Amount { get; set; } = 1;
        public IOrderCompoundItemComponent PrimaryComponent { get; set; }
        public IOrderCompoundItemComponent SecondaryComponent { get; set; }
        public List<IOrderModifierItem> CommonModifiers { get; } = new List<IOrderModifierItem>();
        public List<IGroupModifier> AvailableCommonGroupModifiers { get; } = new List<IGroupModifier>();
        public List<ISimpleModifier> AvailableCommonSimpleModifiers { get; } = new List<ISimpleModifier>();
        public List<IGroupModifier> AvailableComponentGroupModifiers { get; } = new List<IGroupModifier>();
        public List<ISimpleModifier> AvailableComponentSimpleModifiers { get; } = new List<ISimpleModifier>();
        IReadOnlyList<IOrderModifierItem> IOrderCompoundItem.CommonModifiers => CommonModifiers;
        IReadOnlyList<IGroupModifier> IOrderCompoundItem.AvailableCommonGroupModifiers => AvailableCommonGroupModifiers;
        IReadOnlyList<ISimpleModifier> IOrderCompoundItem.AvailableCommonSimpleModifiers => AvailableCommonSimpleModifiers;
        IReadOnlyList<IGroupModifier> IOrderCompoundItem.AvailableComponentGroupModifiers => AvailableComponentGroupModifiers;
        IReadOnlyList<ISimpleModifier> IOrderCompoundItem.AvailableComponentSimpleModifiers => AvailableComponentSimpleModifiers;
    }

    #endregion
}
