/*
 * Registers Ninject bindings for the plugin context services, two separately named view sessions,
 * the loaded configuration and the payment and POS clients. Bindings without a scope use Ninject's
 * default transient scope, so each resolution re-reads whatever the static PluginContext holds at
 * that moment. The configuration objects are loaded once per kernel and then reused. The two
 * clients are built on each request from the configuration read through App.PluginContext, so that
 * configuration must load successfully before any client is resolved.
 */
namespace Plugin.ZendeNix.App.DependencyInjection.Modules
{
    using System;

    using Awesome.Iiko.ViewSession;

    using Clients.NewPay.Models;
    using Clients.NewPay.Payment;
    using Clients.NewPay.Pos;

    using Helpers;

    using Models;

    using Ninject.Modules;

    using Resto.Front.Api;
    using Resto.Front.Api.Data.Security;

    using Serilog;

    /// <summary>
    /// Модуль содержащий привязки интерфейсов из плагинного контекста IIKO.
    /// </summary>
    public class PluginContextModule : NinjectModule
    {
        #region Constants

        /// <summary>
        /// Binding names that tell the two singleton view sessions apart; each name resolves to its
        /// own instance.
        /// </summary>
        public const string ViewControllerFirst = nameof(ViewControllerFirst);
        public const string ViewControllerSecond = nameof(ViewControllerSecond);

        #endregion

        public override void Load()
        {
            this.Bind<ILog>()
                .ToMethod(context => PluginContext.Log);
            // Authentication runs on every resolution, so an authentication failure surfaces as an
            // exception from the resolve call itself.
            this.Bind<ICredentials>()
                .ToMethod(context => PluginContext.Operations.AuthenticateByPin("<PLUGIN_USER_PIN>"));
            this.Bind<IServiceProvider>()
                .ToMethod(context => PluginContext.Services);
            this.Bind<IOperationService>()
                .ToMethod(context => PluginContext.Operations);
            this.Bind<INotificationService>()
                .ToMethod(context => PluginContext.Notifications);
            this.Bind<IPluginIntegrationService>()
                .ToMethod(context => PluginContext.Integration);
            // Singleton scope is per kernel, so rebuilding the kernel through the controller's
            // ResetModule or SetModule gives a new view session.
            this.Bind<IViewSession>()
                .ToMethod(context => new ViewSession())
                .InSingletonScope()
                .Named(ViewControllerFirst);
            this.Bind<IViewSession>()
                .ToMethod(context => new ViewSession())
                .InSingletonScope()
                .Named(ViewControllerSecond);

            #region ZendeNix

            // Loaded on first resolution and kept for the kernel's lifetime, so later changes to
            // the stored configuration are not seen until the kernel is rebuilt.
            this.Kernel.Bind<IZendeNixConfig>()
                .ToMethod(context => ConfigManager.ZendeNixConfigLoad())
                .InSingletonScope();

            this.Kernel.Bind<IPluginConfig>()
                .ToMethod(context => ConfigManager.PluginConfigLoad())
                .InSingletonScope();

            // Each resolution copies the current configuration into new Settings; new Uri throws
            // at resolve time if Server is null or malformed.
            this.Kernel.Bind<IPaymentClient>()
                .ToMethod(context => new PaymentClient(Log.Logger, new Settings
                {
                    ApiKey = App.PluginContext.ZendeNixConfig.ApiKey,
                    PayLifetimeInSecond = App.PluginContext.ZendeNixConfig.PayLifetimeInSecond,
                    Server = new Uri(App.PluginContext.ZendeNixConfig.Server),
                    UserToken = App.PluginContext.ZendeNixConfig.UserToken,
                    PosKey = App.PluginContext.ZendeNixConfig.PosKey
                }))
                .InTransientScope();

            // Bound to the concrete PosClient type, so consumers must request PosClient itself
            // rather than an interface.
            this.Kernel.Bind<PosClient>()
                .ToMethod(context => new PosClient(Log.Logger, new Settings
                {
                    ApiKey = App.PluginContext.ZendeNixConfig.ApiKey,
                    PayLifetimeInSecond = App.PluginContext.ZendeNixConfig.PayLifetimeInSecond,
                    Server = new Uri(App.PluginContext.ZendeNixConfig.Server),
                    UserToken = App.PluginContext.ZendeNixConfig.UserToken,
                    PosKey = App.PluginContext.ZendeNixConfig.PosKey
                }))
                .InTransientScope();

            #endregion
        }
    }
}
