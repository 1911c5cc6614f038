// Stand-in for Resto.Front.Api, the plug-in API of iikoFront (iiko's own assembly, not served by any registry):
// only the types and members that the plug-in calls, in the namespaces its usings name. FrontHost.cs plays iikoFront.
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    public interface IFrontPlugin : IDisposable
    {
    }

    /// <summary>The host's services; iikoFront fills them before it creates the plug-in.</summary>
    public static class PluginContext
    {
        public static ILog Log { get; set; }
        public static IOperationService Operations { get; set; }
        public static INotificationService Notifications { get; set; }
        public static IPluginIntegrationService Integration { get; set; }
        public static IServiceProvider Services { get; set; }
    }

    public interface ILog
    {
        void Debug(string message);
        void Info(string message);
        void Warn(string message);
        void Error(string message, Exception exception = null);
    }

    public interface ILicensingService
    {
    }

    public interface IOperationService
    {
        ICredentials AuthenticateByPin(string pin);
        ITerminal GetHostTerminal();
        IRestaurant GetHostRestaurant();
        IOrder GetOrderById(Guid orderId);
        IReadOnlyList<IPaymentType> GetPaymentTypes();
        IEditSession CreateEditSession();
        void SubmitChanges(ICredentials credentials, IEditSession editSession);
        IDisposable RegisterPaymentSystem(IExternalPaymentProcessor paymentProcessor, bool canProcessPaymentsWithoutOrder);
        IPrinterRef TryGetDocumentPrinter();
        void Print(IPrinterRef printer, Document document);
        void AddErrorMessage(string message, string source, TimeSpan displayTime = default);
        void AddWarningMessage(string message, string source, TimeSpan displayTime = default);
        void AddNotificationMessage(string message, string source, TimeSpan displayTime = default);
    }

    public interface INotificationService
    {
        IObservable<IScreen> ScreenChanged { get; }
        IDisposable AddNavigatingToPaymentScreenHandler(Action<IOrder, IPointOfSale, IOperationService, IViewManager> handler);
    }

    public interface IPluginIntegrationService
    {
        IDisposable AddButton(Button button);
        string GetConfigsDirectoryPath();
    }

    public interface IExternalPaymentProcessor
    {
        string PaymentSystemKey { get; }
        string PaymentSystemName { get; }
        void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
        void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
        bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
        void Pay(decimal sum, IOrder order, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
        bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context);
        void PaySilently(decimal sum, Guid orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context);
        void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
        void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context);
        void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
        void ReturnPaymentWithoutOrder(decimal sum, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager);
    }
}

namespace Resto.Front.Api.Attributes
{
    /// <summary>The licence module that iikoFront must hold for the plug-in.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId)
        {
        }
    }
}

namespace Resto.Front.Api.Extensions
{
    public static class NotificationServiceExtensions
    {
        public static IDisposable SubscribeOnNavigatingToPaymentScreen(this INotificationService notifications, Action<IOrder, IPointOfSale, IOperationService, IViewManager> handler)
            => notifications.AddNavigatingToPaymentScreenHandler(handler);
    }
}

namespace Resto.Front.Api.Exceptions
{
    public class AuthenticationException : Exception
    {
        public AuthenticationException(string message) : base(message) { }
    }

    public class LicenseRestrictionException : Exception
    {
        public LicenseRestrictionException(string message) : base(message) { }
    }

    public class PaymentActionFailedException : Exception
    {
        public PaymentActionFailedException(string message) : base(message) { }
    }

    public class PaymentActionCancelledException : Exception
    {
    }
}

namespace Resto.Front.Api.Data.Common
{
    public interface IEntity
    {
        Guid Id { get; }
    }
}

namespace Resto.Front.Api.Data.Security
{
    public interface ICredentials
    {
    }

    public interface IUser
    {
    }
}

namespace Resto.Front.Api.Data.Organization
{
    public interface ITerminal : Common.IEntity
    {
        string Name { get; }
    }

    public interface IRestaurant
    {
        string CompanyName { get; }
        Guid DepartmentId { get; }
    }

    public interface IPointOfSale
    {
    }
}

namespace Resto.Front.Api.Data.Organization.Sections
{
    public interface IPrinterRef
    {
        string Name { get; }
    }
}

namespace Resto.Front.Api.Data.Print
{
    public sealed class Document
    {
        public XElement Markup { get; set; }
    }
}

namespace Resto.Front.Api.Data.Screens
{
    public interface IScreen
    {
    }

    public interface IOrderPayScreen : IScreen
    {
    }
}

namespace Resto.Front.Api.Data.View
{
    public enum InputDialogTypes
    {
        Number,
    }

    public interface IInputDialogResult
    {
    }

    public sealed class NumberInputDialogResult : IInputDialogResult
    {
        public NumberInputDialogResult(long number) => Number = number;

        public long Number { get; }
    }
}

namespace Resto.Front.Api.Data.Payments
{
    public enum PaymentTypeKind
    {
        Cash,
        PreExternal,
    }

    public interface IPaymentType : Common.IEntity
    {
        string Name { get; }
        PaymentTypeKind Kind { get; }
    }

    public interface IPaymentItem
    {
        decimal Sum { get; }
        bool IsPrepay { get; }
        IPaymentType Type { get; }
    }

    public interface IPaymentItemAdditionalData
    {
    }

    public sealed class ExternalPaymentItemAdditionalData : IPaymentItemAdditionalData
    {
        public string CustomData { get; set; }
    }

    /// <summary>The data that iikoFront keeps with one external payment item.</summary>
    public interface IPaymentDataContext
    {
        string GetCustomData();
        void SetCustomData(string data);
        void SetRollbackData(string data);
        void SetInfoForReports(string info, string shortInfo);
    }
}

namespace Resto.Front.Api.Data.Orders
{
    public interface IProduct
    {
        string Name { get; }
        decimal Price { get; }
    }

    public interface IService
    {
        string Name { get; }
    }

    public interface IOrder : IOrderStub
    {
        int Number { get; }
        DateTime OpenTime { get; }
        decimal ResultSum { get; }
        decimal ProcessedPaymentsSum { get; }
        IReadOnlyList<IOrderRootItem> Items { get; }
        IReadOnlyList<IPaymentItem> Payments { get; }
    }

    public interface IDeliveryOrder : IOrder
    {
    }

    public interface IOrderRootItem
    {
    }

    public interface IOrderModifierItem
    {
        IProduct Product { get; }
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

    public interface IOrderProductItem : IOrderRootItem
    {
        IProduct Product { get; }
        decimal Amount { get; }
        decimal Price { get; }
        IReadOnlyList<IOrderModifierItem> AssignedModifiers { get; }
    }

    public interface IOrderServiceItem : IOrderRootItem
    {
        IService Service { get; }
        decimal Price { get; }
    }

    public interface IOrderCompoundItemComponent
    {
        IProduct Product { get; }
        decimal Price { get; }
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
    /// <summary>An order as an edit session names it.</summary>
    public interface IOrderStub
    {
    }
}

namespace Resto.Front.Api.Editors
{
    /// <summary>Changes that take effect together when submitted.</summary>
    public interface IEditSession
    {
        void AddPaymentItem(decimal sum, IPaymentItemAdditionalData additionalData, IPaymentType paymentType, IOrderStub order);
        void DeletePaymentItem(IPaymentItem paymentItem, IOrderStub order);
        void ChangePaymentItemSum(decimal sum, decimal tipsSum, decimal sumWithTips, IPaymentItem paymentItem, IOrderStub order);
    }
}

namespace Resto.Front.Api.UI
{
    public interface IReceiptPrinter
    {
    }

    public interface IViewManager
    {
        void ChangeProgressBarMessage(string message);
        bool ShowYesNoPopup(string title, string message);
        IInputDialogResult ShowInputDialog(string title, InputDialogTypes type);
    }

    /// <summary>A button of the plug-in in iikoFront's menu.</summary>
    public sealed class Button
    {
        public Button(string caption, Action<IViewManager, IReceiptPrinter> callback)
        {
            Caption = caption;
            Callback = callback;
        }

        public string Caption { get; }
        public Action<IViewManager, IReceiptPrinter> Callback { get; }
    }
}
