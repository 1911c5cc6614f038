/*
 * Base for every test class here. The static part reads config.json once and starts a single
 * ZendeNixService that all tests share, on the port taken from fps_server and with one merchant.
 * Each test instance builds a fresh FrontHost in its own temp configs directory, with two users
 * and a cash and a pre-external payment type. It then installs the host, sends Serilog to the
 * host's sink and resets PluginContext. Parallel runs are off because Log.Logger and PluginContext
 * are static and are reset for every test.
 */
using System;
using System.IO;
using System.Net;
using Clients.NewPay.Models;
using Clients.NewPay.Pos;
using Newtonsoft.Json.Linq;
using Plugin.Extension;
using Plugin.ZendeNix.App;
using Plugin.ZendeNix.App.Models;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.StandIn;
using Serilog;
using Xunit;
using ZendeNix.StandIn;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The host and service stand-ins set up as iikoFront and ZendeNix would be, for the plug-in as it joins itself.
    /// </summary>
    public abstract class Setup
    {
        /// <summary>
        /// Static fields initialise in text order, so Config must stay above Service, which reads
        /// it; config.json is looked up next to the test binaries.
        /// </summary>
        private static readonly JObject Config = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.json")));
        protected static readonly ZendeNixService Service = StartService();

        protected readonly FrontHost Host;
        protected readonly User Cashier;
        protected readonly PaymentType Cash;
        protected readonly PaymentType ZendeNix;

        protected Setup()
        {
            // A new 32-hex-digit Guid per test keeps files such as pos_fps.key from leaking
            // between tests.
            Host = new FrontHost(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "iiko-configs-" + Guid.NewGuid().ToString("N"))).FullName);
            // The returned user is not kept; only the cashier is used by tests.
            Host.AddUser("Плагин", "<PLUGIN_USER_PIN>");
            Cashier = Host.AddUser("Кассир", "1111");
            Cash = Host.AddPaymentType("Наличные", PaymentTypeKind.Cash);
            ZendeNix = Host.AddPaymentType("ZendeNix QR", PaymentTypeKind.PreExternal);
            Host.Install();
            Log.Logger = new LoggerConfiguration().WriteTo.IikoSink().CreateLogger();
            // The reset comes last, after the host and logger are set.
            PluginContext.ResetModule();
        }

        /// <summary>
        /// Throws InvalidCastException if the module holds another config type; tests change this
        /// object in place.
        /// </summary>
        protected NewPayConfig ZendeNixConfig => (NewPayConfig)PluginContext.ZendeNixConfig;

        private static ZendeNixService StartService()
        {
            var service = new ZendeNixService(new Uri((string)Config["fps_server"]).Port);
            service.AddMerchant((string)Config["fps_api_key"], (string)Config["fps_user_token"]);
            return service;
        }

        /// <summary>A new POS at the service, chosen for this cash register as "Выбор кассы" saves it.</summary>
        protected PosResponse UseNewPos()
        {
            // The Guid suffix matters because the service rejects a repeated name, even in other
            // letter case.
            var pos = PluginContext.PosClient.CreatePos("Касса " + Guid.NewGuid().ToString("N"));
            // Writing the key and then resetting the module makes PluginContext load this POS key.
            File.WriteAllText(Path.Combine(Host.GetConfigsDirectoryPath(), "pos_fps.key"), pos.PosKey);
            PluginContext.ResetModule();
            return pos;
        }

        /// <summary>
        /// Braces are doubled to escape them, and True is lowered to JSON true; a null token is
        /// interpolated as empty, so Data(false) gives
        /// {"IsPaid":false,"IsOffline":false,"SaleToken":""}.
        /// </summary>
        protected static PaymentDataContext Data(bool isPaid, string saleToken = null)
            => new PaymentDataContext { CustomData = $"{{\"IsPaid\":{isPaid.ToString().ToLower()},\"IsOffline\":false,\"SaleToken\":\"{saleToken}\"}}" };

        /// <summary>The guest's bank pays through the payment's QR link; the service's answer.</summary>
        protected static string PayByQr(string qrLink) => new WebClient().UploadString(qrLink, string.Empty);

        /// <summary>
        /// Rebuilt on each access, so Contains sees every entry logged so far.
        /// </summary>
        protected string HostLog => string.Join("\n", Host.Log);
    }
}
