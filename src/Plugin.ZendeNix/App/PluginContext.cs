/*
 * Static service locator for the plugin: one NinjectController built from PluginContextModule owns
 * the kernel. Each property resolves its service from that kernel on every access instead of
 * caching it, so whether callers get the same instance each time depends on the bindings' scopes.
 * SetModule and ResetModule pass module changes to that same controller, whose kernel every
 * property reads.
 */
using Plugin.ZendeNix.App.DependencyInjection.Controllers;
using Plugin.ZendeNix.App.DependencyInjection.Modules;
using Plugin.ZendeNix.App.Models;
using Awesome.Iiko.ViewSession;
using Clients.NewPay.Payment;
using Clients.NewPay.Pos;
using Ninject;
using Ninject.Modules;
using Resto.Front.Api;
using Resto.Front.Api.Data.Security;
using System;

namespace Plugin.ZendeNix.App
{
    public static class PluginContext
    {
        private static readonly NinjectController Controller = new NinjectController(new PluginContextModule());
        public static IKernel Kernel => Controller.Kernel;
        public static ILog IikoLogger => Kernel.Get<ILog>();
        public static ICredentials Credentials => Kernel.Get<ICredentials>();
        public static IServiceProvider Services => Kernel.Get<IServiceProvider>();
        public static ILicensingService Licensing => Kernel.Get<ILicensingService>();
        public static IOperationService Operations => Kernel.Get<IOperationService>();
        public static INotificationService Notifications => Kernel.Get<INotificationService>();
        public static IPluginIntegrationService Integration => Kernel.Get<IPluginIntegrationService>();
        public static IPluginConfig PluginConfig => Kernel.Get<IPluginConfig>();
        public static IZendeNixConfig ZendeNixConfig => Kernel.Get<IZendeNixConfig>();
        /// <summary>
        /// The two IViewSession bindings are told apart by the names defined on
        /// PluginContextModule; CollectData uses ViewControllerSecond for the secondary-screen
        /// popup.
        /// </summary>
        public static IViewSession ViewController => Kernel.Get<IViewSession>(PluginContextModule.ViewControllerFirst);
        public static IViewSession ViewControllerSecond => Kernel.Get<IViewSession>(PluginContextModule.ViewControllerSecond);
        public static IPaymentClient PaymentClient => Kernel.Get<IPaymentClient>();
        public static PosClient PosClient => Kernel.Get<PosClient>();
        public static void Initialize()
        { }
        public static void ResetModule()
        {
            Controller.ResetModule();
        }
        public static void SetModule(NinjectModule module)
        {
            Controller.SetModule(module);
        }
    }
}
