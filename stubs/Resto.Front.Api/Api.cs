// Stand-in for iikoFront's plug-in API (Resto.Front.Api): only the members that the plug-in calls, written from its callers.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    public interface IFrontPlugin : IDisposable { }

    public interface ILog
    {
        void Info(string message);
        void Warn(string message);
        void Error(string message, Exception exception);
    }

    public interface IPluginIntegrationService
    {
        string GetConfigsDirectoryPath();
    }

    public interface INotificationService
    {
        /// <summary>Raised before an order's bill is printed.</summary>
        IObservable<(IOrder Order, IViewManager ViewManager)> BeforeOrderBill { get; }
    }

    public interface IOperationService
    {
        IReadOnlyList<IPaymentType> GetPaymentTypes();
        string GetPaymentSystemKey(IPaymentType paymentType);
        IEditSession CreateEditSession();
        IOrder GetOrderById(Guid id);
        void SubmitChanges(ICredentials credentials, IEditSession editSession);
        ICredentials AuthenticateByPin(string pin);
        bool IsAdministrator(ICredentials credentials);
        IDisposable RegisterPaymentSystem(IExternalPaymentProcessor processor);
        IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor processor);
        IDisposable AddButtonToPluginsMenu(string caption, Action<IViewManager> callback);
    }

    /// <summary>Keeps what a payment processor gives it for one payment, and gives it back on the return.</summary>
    public interface IPaymentDataContext
    {
        string Data { get; set; }
    }

    public interface IExternalPaymentProcessor
    {
        string PaymentSystemKey { get; }
        string PaymentSystemName { get; }
        void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, IPaymentDataContext context);
        void ReturnPayment(decimal sum, IOrder order, IPaymentItem paymentItem, IPaymentDataContext context);
    }

    public interface IChequeTaskProcessor { }

    public class PaymentActionFailedException : Exception
    {
        public PaymentActionFailedException(string message) : base(message) { }
    }

    public static class PluginContext
    {
        public static IOperationService Operations { get; set; }
        public static ILog Log { get; set; }
        public static IPluginIntegrationService Integration { get; set; }
        public static INotificationService Notifications { get; set; }
    }
}

namespace Resto.Front.Api.Attributes
{
    /// <summary>The licence module that iikoFront checks before it loads the plug-in.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId) => ModuleId = moduleId;
        public int ModuleId { get; }
    }
}

namespace Resto.Front.Api.Data.Common
{
    public interface IEntity
    {
        Guid Id { get; }
    }
}

namespace Resto.Front.Api.Data.Payments
{
    public interface IPaymentType : IEntity { }

    public interface IPaymentItem
    {
        bool IsPrepay { get; }
        IPaymentType Type { get; }
        decimal Sum { get; }
    }
}

namespace Resto.Front.Api.Data.Security
{
    public interface ICredentials { }
}

namespace Resto.Front.Api.Data.Orders
{
    public interface IOrder : IOrderStub
    {
        IReadOnlyList<IPaymentItem> Payments { get; }
        IReadOnlyList<IOrderRootItem> Items { get; }
        decimal ResultSum { get; }
        decimal ProcessedPaymentsSum { get; }
    }

    public interface IOrderRootItem { }

    public interface IProduct
    {
        string Name { get; }
        decimal Price { get; }
    }

    public interface IService
    {
        string Name { get; }
    }

    public interface IOrderProductItem : IOrderRootItem
    {
        decimal Amount { get; }
        decimal Price { get; }
        IProduct Product { get; }
    }

    public interface IOrderServiceItem : IOrderRootItem
    {
        decimal Price { get; }
        IService Service { get; }
    }

    public interface IOrderCompoundItemComponent
    {
        decimal Price { get; }
        IProduct Product { get; }
    }

    public interface IOrderModifierItem
    {
        decimal ResultSum { get; }
    }

    public interface ISimpleModifier
    {
        IProduct Product { get; }
    }

    public interface IGroupModifier
    {
        IReadOnlyList<ISimpleModifier> Items { get; }
    }

    public interface IOrderCompoundItem : IOrderRootItem
    {
        decimal Amount { get; }
        IOrderCompoundItemComponent PrimaryComponent { get; }
        IOrderCompoundItemComponent SecondaryComponent { get; }
        IReadOnlyList<IOrderModifierItem> CommonModifiers { get; }
        IReadOnlyList<IGroupModifier> AvailableCommonGroupModifiers { get; }
        IReadOnlyList<ISimpleModifier> AvailableCommonSimpleModifiers { get; }
        IReadOnlyList<IGroupModifier> AvailableComponentGroupModifiers { get; }
        IReadOnlyList<ISimpleModifier> AvailableComponentSimpleModifiers { get; }
    }
}

namespace Resto.Front.Api.Editors.Stubs
{
    /// <summary>An order as an edit session refers to it.</summary>
    public interface IOrderStub : IEntity { }
}

namespace Resto.Front.Api.Editors
{
    public class ExternalPaymentItemAdditionalData
    {
        public string CustomData { get; set; }
    }

    /// <summary>Changes that take effect on <see cref="IOperationService.SubmitChanges"/>.</summary>
    public interface IEditSession
    {
        void DeletePaymentItem(IPaymentItem paymentItem, IOrderStub order);
        void AddPaymentItem(decimal sum, ExternalPaymentItemAdditionalData additionalData, IPaymentType paymentType, IOrderStub order);
    }
}

namespace Resto.Front.Api.UI
{
    public interface IViewManager
    {
        /// <summary>The keyboard dialog: the text typed, or null when cancelled.</summary>
        string ShowKeyboard(string caption, string initialText = null, bool isPassword = false);
    }
}
