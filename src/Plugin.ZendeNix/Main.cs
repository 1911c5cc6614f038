/*
 * Starts the plugin. Run pushes the payment-processor registration, two handler objects and the
 * workers' disposable onto a stack supplied by the caller, then logs startup diagnostics about the
 * restaurant and the NewPay payment type. Any exception is logged and rethrown, leaving whatever
 * was already pushed on the stack.
 */
using Plugin.ZendeNix.App;
using Plugin.ZendeNix.App.Extensions;
using Plugin.ZendeNix.App.Handlers.IikoIntegration;
using Plugin.ZendeNix.App.Handlers.IikoNotifications;
using Plugin.ZendeNix.App.Processors;
using Plugin.ZendeNix.App.Workers;
using Serilog;
using System;
using System.Collections.Generic;

namespace Plugin.ZendeNix
{
    /// <summary>
    /// Точка входа.
    /// </summary>
    public static class Main
    {
        public static void Run(Stack<IDisposable> subscriptions)
        {
            try
            {
                // Register returns null when registration fails, and that null is still pushed
                // onto the stack.
                subscriptions.Push(NewPayPaymentProcessor.Register());
                subscriptions.Push(new NavigatingScreenEventsHandler());
                subscriptions.Push(new ButtonPosSettingHandler());
                Workers.Initialize(subscriptions);
                BeforeStats();

                Log.Warning("Started. MachineToken:{MachineToken}", PluginContext.ZendeNixConfig.MachineToken);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                throw;
            }
        }

        public static void Stop()
        {
        }

        /// <summary>
        /// Logs the host restaurant as JSON and whether the NewPay payment type lookup finds one,
        /// listing all payment types either way; a failed lookup is logged instead of thrown.
        /// </summary>
        private static void BeforeStats()
        {
            var credentials = PluginContext.Credentials;
            Log.Information("HostRestaurant:{HostRestaurant}", PluginContext.Operations.GetHostRestaurant().ToJson());
            try
            {
                if (PluginContext.Operations.GetZendeNixPaymentType() == null)
                {
                    Log.Error("Тип оплаты NewPay не найден: {PaymentTypes}", PluginContext.Operations.GetPaymentTypes().ToJson());
                }
                else
                {
                    Log.Information("Тип оплаты NewPay найден: {@Payment}", PluginContext.Operations.GetPaymentTypes());
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Тип оплаты NewPay не найден: {PaymentTypes}", PluginContext.Operations.GetPaymentTypes().ToJson());
            }
        }
    }
}
