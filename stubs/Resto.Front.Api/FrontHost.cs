// Stand-in for iikoFront, the host program that loads the plug-in (it can't be had here): a plain in-memory POS
// with one terminal and restaurant, users by PIN, payment types, orders edited through edit sessions, the two
// screen notifications, plug-in buttons, a configs folder and an optional document printer. What iikoFront would
// show on its screen (messages, printed documents) goes to the host log. It holds no licence for module 21016318.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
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
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.StandIn
{
    public sealed class FrontHost : ILog, IOperationService, INotificationService, IPluginIntegrationService
    {
        private readonly List<string> log = new List<string>();
        private readonly Dictionary<string, User> usersByPin = new Dictionary<string, User>();
        private readonly List<Action<IOrder, IPointOfSale, IOperationService, IViewManager>> navigatingHandlers = new List<Action<IOrder, IPointOfSale, IOperationService, IViewManager>>();
        private readonly Subject<IScreen> screenChanged = new Subject<IScreen>();
        private readonly string configsDirectory;

        public FrontHost(string configsDirectory)
        {
            this.configsDirectory = configsDirectory;
        }

        public Terminal Terminal { get; } = new Terminal { Name = "Касса 1" };
        public Restaurant Restaurant { get; } = new Restaurant { CompanyName = "Ресторан", DepartmentId = Guid.NewGuid() };
        public PointOfSale PointOfSale { get; } = new PointOfSale();
        public ViewManager ViewManager { get; } = new ViewManager();
        public List<PaymentType> PaymentTypes { get; } = new List<PaymentType>();
        public List<Order> Orders { get; } = new List<Order>();
        public List<Button> Buttons { get; } = new List<Button>();
        public IPrinterRef DocumentPrinter { get; set; }

        /// <summary>Everything the host logged or showed, oldest first.</summary>
        public IReadOnlyList<string> Log
        {
            get { lock (log) return log.ToList(); }
        }

        /// <summary>Puts this host into iiko's PluginContext, as iikoFront does before it loads the plug-in.</summary>
        public void Install()
        {
            PluginContext.Log = this;
            PluginContext.Operations = this;
            PluginContext.Notifications = this;
            PluginContext.Integration = this;
        }

        public User AddUser(string name, string pin) => usersByPin[pin] = new User { Name = name };

        public PaymentType AddPaymentType(string name, PaymentTypeKind kind)
        {
            var paymentType = new PaymentType { Name = name, Kind = kind };
            PaymentTypes.Add(paymentType);
            return paymentType;
        }

        public Order AddOrder(bool isDelivery, params OrderProductItem[] items)
        {
            var order = isDelivery ? new DeliveryOrder() : new Order();
            order.Number = Orders.Count + 1;
            order.ProductItems.AddRange(items);
            Orders.Add(order);
            return order;
        }

        /// <summary>The cashier goes to the payment screen; false when a plug-in cancelled it.</summary>
        public bool NavigateToPaymentScreen(Order order)
        {
            foreach (var handler in navigatingHandlers.ToList())
            {
                try
                {
                    handler(order, PointOfSale, this, ViewManager);
                }
                catch (OperationCanceledException)
                {
                    Write("INFO", $"Переход к оплате заказа №{order.Number} отменён плагином");
                    return false;
                }
            }

            return true;
        }

        public void ChangeScreen(IScreen screen) => screenChanged.OnNext(screen);

        /// <summary>The cashier presses a plug-in's button; what it throws is shown as an error, as iikoFront does.</summary>
        public void PressButton(string caption)
        {
            try
            {
                Buttons.First(button => button.Caption == caption).Callback(ViewManager, null);
            }
            catch (Exception exception)
            {
                Error($"Кнопка \"{caption}\" завершилась с ошибкой", exception);
            }
        }

        private void Write(string level, string message)
        {
            lock (log) log.Add($"[{level}] {message}");
        }

        #region ILog

        public void Debug(string message) => Write("DEBUG", message);

        public void Info(string message) => Write("INFO", message);

        public void Warn(string message) => Write("WARN", message);

        public void Error(string message, Exception exception = null)
            => Write("ERROR", exception == null ? message : $"{message} ({exception.GetType().Name}: {exception.Message})");

        #endregion

        #region IOperationService

        public ICredentials AuthenticateByPin(string pin)
        {
            if (pin != null && usersByPin.TryGetValue(pin, out var user))
            {
                return user;
            }

            throw new AuthenticationException("Неверный пин-код");
        }

        public ITerminal GetHostTerminal() => Terminal;

        public IRestaurant GetHostRestaurant() => Restaurant;

        public IOrder GetOrderById(Guid orderId) => Orders.FirstOrDefault(order => order.Id == orderId);

        public IReadOnlyList<IPaymentType> GetPaymentTypes() => PaymentTypes;

        public IEditSession CreateEditSession() => new EditSession();

        public void SubmitChanges(ICredentials credentials, IEditSession editSession)
        {
            if (!usersByPin.ContainsValue(credentials as User))
            {
                throw new AuthenticationException("Изменения без авторизации");
            }

            ((EditSession)editSession).Changes.ForEach(change => change());
        }

        public IDisposable RegisterPaymentSystem(IExternalPaymentProcessor paymentProcessor, bool canProcessPaymentsWithoutOrder)
            => throw new LicenseRestrictionException("Нет лицензии на модуль 21016318");

        public IPrinterRef TryGetDocumentPrinter() => DocumentPrinter;

        public void Print(IPrinterRef printer, Document document)
        {
            if (printer == null)
            {
                throw new InvalidOperationException("Принтер документов не настроен");
            }

            Write("PRINT", $"{printer.Name}: {document.Markup}");
        }

        public void AddErrorMessage(string message, string source, TimeSpan displayTime = default) => Write("ERROR MESSAGE", $"{source}: {message}");

        public void AddWarningMessage(string message, string source, TimeSpan displayTime = default) => Write("WARNING MESSAGE", $"{source}: {message}");

        public void AddNotificationMessage(string message, string source, TimeSpan displayTime = default) => Write("NOTIFICATION", $"{source}: {message}");

        #endregion

        #region INotificationService

        public IObservable<IScreen> ScreenChanged => screenChanged;

        public IDisposable AddNavigatingToPaymentScreenHandler(Action<IOrder, IPointOfSale, IOperationService, IViewManager> handler)
        {
            navigatingHandlers.Add(handler);
            return new Removal(() => navigatingHandlers.Remove(handler));
        }

        #endregion

        #region IPluginIntegrationService

        public IDisposable AddButton(Button button)
        {
            Buttons.Add(button);
            Write("INFO", $"Добавлена кнопка \"{button.Caption}\"");
            return new Removal(() => Buttons.Remove(button));
        }

        public string GetConfigsDirectoryPath() => configsDirectory;

        #endregion

        private sealed class Removal : IDisposable
        {
            private Action remove;

            public Removal(Action remove) => this.remove = remove;

            public void Dispose()
            {
                remove?.Invoke();
                remove = null;
            }
        }
    }

    public sealed class Terminal : ITerminal
    {
        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; set; }
    }

    public sealed class Restaurant : IRestaurant
    {
        public string CompanyName { get; set; }
        public Guid DepartmentId { get; set; }
    }

    public sealed class PointOfSale : IPointOfSale
    {
    }

    public sealed class User : IUser, ICredentials
    {
        public string Name { get; set; }
    }

    public sealed class PrinterRef : IPrinterRef
    {
        public string Name { get; set; }
    }

    public class Screen : IScreen
    {
    }

    public sealed class OrderPayScreen : Screen, IOrderPayScreen
    {
    }

    public sealed class PaymentType : IPaymentType
    {
        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; set; }
        public PaymentTypeKind Kind { get; set; }
    }

    public sealed class PaymentItem : IPaymentItem
    {
        public decimal Sum { get; set; }
        public bool IsPrepay { get; set; }
        public IPaymentType Type { get; set; }

        /// <summary>Paid already: counts in the order's ProcessedPaymentsSum.</summary>
        public bool IsProcessed { get; set; }

        public IPaymentItemAdditionalData AdditionalData { get; set; }
    }

    public sealed class Product : IProduct
    {
        public string Name { get; set; }
        public decimal Price { get; set; }
    }

    public sealed class OrderModifierItem : IOrderModifierItem
    {
        public IProduct Product { get; set; }
        public decimal ResultSum { get; set; }
    }

    public sealed class OrderProductItem : IOrderProductItem
    {
        public OrderProductItem(string name, decimal amount, decimal price)
        {
            Product = new Product { Name = name, Price = price };
            Amount = amount;
            Price = price;
        }

        public IProduct Product { get; }
        public decimal Amount { get; }
        public decimal Price { get; }
        public List<OrderModifierItem> Modifiers { get; } = new List<OrderModifierItem>();
        IReadOnlyList<IOrderModifierItem> IOrderProductItem.AssignedModifiers => Modifiers;
    }

    public class Order : IOrder
    {
        public Guid Id { get; } = Guid.NewGuid();
        public int Number { get; set; }
        public DateTime OpenTime { get; } = DateTime.Now;
        public List<OrderProductItem> ProductItems { get; } = new List<OrderProductItem>();
        public List<PaymentItem> PaymentItems { get; } = new List<PaymentItem>();
        /// <summary>
        /// No discounts or surcharges enter this sum, while iikoFront's ResultSum is the order's
        /// sum after them. For example, items of 2 × 350 and 1 × 50 give 750 here.
        /// </summary>
        public decimal ResultSum => ProductItems.Sum(item => item.Price * item.Amount + item.Modifiers.Sum(modifier => modifier.ResultSum));
        public decimal ProcessedPaymentsSum => PaymentItems.Where(item => item.IsProcessed).Sum(item => item.Sum);
        IReadOnlyList<IOrderRootItem> IOrder.Items => ProductItems;
        IReadOnlyList<IPaymentItem> IOrder.Payments => PaymentItems;
    }

    public sealed class DeliveryOrder : Order, IDeliveryOrder
    {
    }

    public sealed class EditSession : IEditSession
    {
        public List<Action> Changes { get; } = new List<Action>();

        public void AddPaymentItem(decimal sum, IPaymentItemAdditionalData additionalData, IPaymentType paymentType, IOrderStub order)
            => Changes.Add(() => ((Order)order).PaymentItems.Add(new PaymentItem { Sum = sum, Type = paymentType, AdditionalData = additionalData }));

        public void DeletePaymentItem(IPaymentItem paymentItem, IOrderStub order)
            => Changes.Add(() => ((Order)order).PaymentItems.Remove((PaymentItem)paymentItem));

        /// <summary>
        /// tipsSum and sumWithTips are ignored, so only the item's Sum changes, while iikoFront
        /// also records the tips part of the payment.
        /// </summary>
        public void ChangePaymentItemSum(decimal sum, decimal tipsSum, decimal sumWithTips, IPaymentItem paymentItem, IOrderStub order)
            => Changes.Add(() => ((PaymentItem)paymentItem).Sum = sum);
    }

    /// <summary>The data iikoFront keeps with one external payment item.</summary>
    public sealed class PaymentDataContext : IPaymentDataContext
    {
        public string CustomData { get; set; }
        public string RollbackData { get; private set; }
        public string ReportInfo { get; private set; }

        public string GetCustomData() => CustomData;

        public void SetCustomData(string data) => CustomData = data;

        public void SetRollbackData(string data) => RollbackData = data;

        /// <summary>
        /// shortInfo is dropped here, while iikoFront keeps both texts for its reports.
        /// </summary>
        public void SetInfoForReports(string info, string shortInfo) => ReportInfo = info;
    }

    /// <summary>iikoFront's dialogs: each answers what its caller set.</summary>
    public sealed class ViewManager : IViewManager
    {
        public string ProgressBarMessage { get; private set; }
        public bool YesNoAnswer { get; set; }
        public IInputDialogResult InputAnswer { get; set; }

        public void ChangeProgressBarMessage(string message) => ProgressBarMessage = message;

        public bool ShowYesNoPopup(string title, string message) => YesNoAnswer;

        public IInputDialogResult ShowInputDialog(string title, InputDialogTypes type) => InputAnswer;
    }
}
