// iikoFront's part, played with the stand-ins of stubs/: starts the service stand-in and the host stand-in,
// loads the plug-in and takes one order through what a cashier does. Each step prints what the host logged.
using System;
using System.IO;
using System.Linq;
using Clients.NewPay.Models;
using Clients.NewPay.Pos;
using Newtonsoft.Json.Linq;
using Plugin;
using Plugin.ZendeNix.App.Processors;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.StandIn;
using ZendeNix.StandIn;

internal static class Program
{
    /// <summary>
    /// Step reads host.Log, so host has to be set before the first Step call.
    /// </summary>
    private static FrontHost host;
    /// <summary>
    /// Counts the log lines already printed, so each step prints only the lines added since the
    /// previous one.
    /// </summary>
    private static int shown;

    private static void Main(string[] args)
    {
        // config.json is read from the program's base directory and must hold fps_server,
        // fps_api_key and fps_user_token.
        var config = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.json")));
        var server = new Uri((string)config["fps_server"]);
        using (var service = new ZendeNixService(server.Port))
        {
            // The service registers the same key and token that PosClient sends below.
            service.AddMerchant((string)config["fps_api_key"], (string)config["fps_user_token"]);
            // A fresh temporary directory for each run, so no key file is left over from an
            // earlier run.
            var configs = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "iiko-configs-" + Guid.NewGuid().ToString("N"))).FullName;

            // The POS that the cashier chose earlier through "Выбор кассы".
            var pos = new PosClient(Serilog.Log.Logger, new Settings { ApiKey = (string)config["fps_api_key"], UserToken = (string)config["fps_user_token"], Server = server }).CreatePos("Касса 1");
            // If the service cannot be reached, CreatePos returns null and reading PosKey throws
            // here, outside any Step.
            File.WriteAllText(Path.Combine(configs, "pos_fps.key"), pos.PosKey);
            Console.WriteLine($"Service stand-in at {service.Address}, POS \"{pos.PosName}\" {pos.PosKey}");

            host = new FrontHost(configs);
            host.AddUser("Плагин", "<PLUGIN_USER_PIN>");
            var cashier = host.AddUser("Кассир", "1111");
            host.AddPaymentType("Наличные", PaymentTypeKind.Cash);
            var zendeNix = host.AddPaymentType("ZendeNix QR", PaymentTypeKind.PreExternal);
            host.Install();

            EntryPoint plugin = null;
            // The plug-in is created inside Step so that a constructor exception is printed rather
            // than thrown. In that case plugin stays null, and the final Dispose step prints a
            // NullReferenceException.
            Step("iikoFront loads the plug-in", () => plugin = new EntryPoint());

            // The arguments come in groups of three: name, amount and price. For example, "Чай 2
            // 30 Суп 1 120" gives two items, and a fourth or fifth extra argument is ignored.
            // decimal.Parse uses the current culture and throws outside Step on bad input. With
            // fewer than three arguments, the default order is Борщ 2 × 350 plus Хлеб 1 × 50.
            var items = args.Length >= 3
                ? Enumerable.Range(0, args.Length / 3).Select(i => new OrderProductItem(args[3 * i], decimal.Parse(args[3 * i + 1]), decimal.Parse(args[3 * i + 2]))).ToArray()
                : new[] { new OrderProductItem("Борщ", 2, 350), new OrderProductItem("Хлеб", 1, 50) };
            var order = host.AddOrder(false, items);
            // The empty action means this step prints only its title and whatever the host logged
            // while the order was added.
            Step($"Order №{order.Number}: {string.Join(", ", items.Select(i => $"{i.Product.Name} {i.Amount} x {i.Price}"))} = {order.ResultSum}", () => { });
            Step("The cashier goes to the payment screen", () => Console.WriteLine($"  navigation went on: {host.NavigateToPaymentScreen(order)}"));
            // ChangeScreen runs outside Step, so anything it logs is printed under the next step.
            host.ChangeScreen(new OrderPayScreen());

            // Behind the licence refusal: the host calls the processor as iikoFront would for a registered one.
            var processor = new NewPayPaymentProcessor();
            // The same context and item are shared by the add, pay and refund steps.
            var context = new PaymentDataContext();
            var item = new PaymentItem { Type = zendeNix };
            Step("The cashier adds a ZendeNix payment in the payment editor", () =>
            {
                processor.CollectData(order.Id, zendeNix.Id, cashier, null, host.ViewManager, context);
                order.PaymentItems.Add(item);
                processor.OnPaymentAdded(order, item, cashier, host, null, host.ViewManager, context);
                Console.WriteLine($"  payments: {string.Join(", ", order.PaymentItems.Select(p => $"{p.Type.Name} {p.Sum}"))}; custom data {context.CustomData}");
            });
            // item.Sum is read when the lambda runs, after OnPaymentAdded, not when the lambda is
            // built. Each call gets a fresh transaction id, so the refund below does not reuse the
            // payment's id.
            Step("The cashier pays", () => processor.Pay(item.Sum, order, zendeNix.Id, Guid.NewGuid(), host.PointOfSale, cashier, host, null, host.ViewManager, context));
            Step("The cashier refunds the payment", () => processor.ReturnPayment(item.Sum, order.Id, zendeNix.Id, Guid.NewGuid(), host.PointOfSale, cashier, null, host.ViewManager, context));
            Step("The cashier leaves the payment screen", () => host.ChangeScreen(new Screen()));
            Step("The cashier presses \"Выбор кассы\"", () => host.PressButton("Выбор кассы"));
            Step("iikoFront unloads the plug-in", () => plugin.Dispose());
        }
    }

    private static void Step(string title, Action action)
    {
        Console.WriteLine($"== {title}");
        try
        {
            action();
        }
        catch (Exception exception)
        {
            // Only the exception's type name and message are printed, and the program goes on to
            // the next step.
            Console.WriteLine($"  {exception.GetType().Name}: {exception.Message}");
        }

        // Waits 300 ms before reading the log. Lines logged within that time after the action
        // returns are shown under this step; later ones appear under the next step.
        System.Threading.Thread.Sleep(300);
        foreach (var line in host.Log.Skip(shown))
        {
            Console.WriteLine("  " + line);
        }

        shown = host.Log.Count;
    }
}
