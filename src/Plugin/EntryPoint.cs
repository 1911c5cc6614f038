/*
 * Acts as the plugin's entry point. Construction sets up Serilog with a Sentry sink and a host
 * sink, starts the view session, and runs the main module, which fills a shared stack with
 * subscriptions. Any startup exception is logged to the host log rather than thrown. Dispose
 * undoes this in reverse: it stops the main module, disposes the subscriptions, shuts down the
 * view session and flushes the logger, each step guarded so that a failure does not skip the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Awesome.Iiko.ViewSession;
using Plugin.Extension;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Sentry.Serilog;
using Serilog;

namespace Plugin
{
    [PluginLicenseModuleId(21016318)]
    public sealed class EntryPoint : IFrontPlugin
    {
        /// <summary>
        /// Popping a stack disposes the subscriptions that ZendeNix.Main.Run pushed in reverse
        /// order, last registered first.
        /// </summary>
        private readonly Stack<IDisposable> subscriptions;
        public EntryPoint()
        {
            subscriptions = new Stack<IDisposable>();
            try
            {
                // The logger is configured first so that later steps, including the start message,
                // reach its sinks.
                InitializeComponents();
                ViewSession.Initialize();
                ZendeNix.Main.Run(subscriptions);
                Log.Warning("Start project:{ProjectName}, version:{ReleaseVersion}, env:{ReleaseType}",
                    "iiko-fps", "0.4.25", "dev");
            }
            catch (Exception e)
            {
                // The host log is used here because Serilog may not be configured if the failure
                // happened early.
                PluginContext.Log.Error(e.Message, e);
            }
        }

        private void InitializeComponents()
        {
            InitializeLogger();
            ZendeNix.App.PluginContext.Initialize();
        }

        private static void InitializeLogger()
        {
            // Events at Information and above become Sentry breadcrumbs, and only Warning and
            // above become Sentry events, so the Warning start message is reported to Sentry.
            Log.Logger = new LoggerConfiguration()
                .Enrich.WithProperty("ProjectName", "iiko-fps")
                .Enrich.WithProperty("SourceName", "plugin")
                .Enrich.WithProperty("ReleaseVersion", "0.4.25")
                .Enrich.WithProperty("ReleaseType", "dev")
                .WriteTo.Sentry(item =>
                {
                    item.Dsn = "https://PUBLIC_KEY@sentry.example/0";
                    item.SendDefaultPii = true;
                    item.StackTraceMode = Sentry.StackTraceMode.Enhanced;
                    item.MaxBreadcrumbs = 300;
                    item.Environment = "dev";
                    item.Release = "0.4.25";
                    item.MinimumBreadcrumbLevel = Serilog.Events.LogEventLevel.Information;
                    item.MinimumEventLevel = Serilog.Events.LogEventLevel.Warning;
                    item.DefaultTags.Add("ProjectName", "iiko-fps");
                    item.DefaultTags.Add("SourceName", "plugin");
                    item.DefaultTags.Add("ReleaseVersion", "0.4.25");
                    item.DefaultTags.Add("ReleaseType", "dev");
                    // This reads the host terminal and restaurant while the sink options are
                    // built, so PluginContext.Operations must already be usable.
                    AddIikoTags(item);
                })
                .WriteTo.IikoSink()
                .CreateLogger();
        }

        private static void AddIikoTags(SentrySerilogOptions item)
        {
            var terminal = PluginContext.Operations.GetHostTerminal();
            item.DefaultTags.Add("TerminalId", terminal.Id.ToString());
            item.DefaultTags.Add("TerminalName", terminal.Name);
            var restaurant = PluginContext.Operations.GetHostRestaurant();
            item.DefaultTags.Add("CompanyName", restaurant.CompanyName);
            item.DefaultTags.Add("DepartmentId", restaurant.DepartmentId.ToString());
        }

        public void Dispose()
        {
            try
            {
                // InvalidComObjectException is ignored without logging; other exceptions are
                // logged and teardown continues.
                ZendeNix.Main.Stop();
            }
            catch (System.Runtime.InteropServices.InvalidComObjectException)
            {
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e.Message, e);
            }

            while (subscriptions.Any())
            {
                try
                {
                    // Pop removes the item before Dispose runs, so a throwing subscription cannot
                    // stall the loop.
                    subscriptions.Pop().Dispose();
                }
                catch (System.Runtime.InteropServices.InvalidComObjectException)
                {
                }
                catch (Exception e)
                {
                    PluginContext.Log.Error(e.Message, e);
                }
            }

            try
            {
                ViewSession.Shutdown();
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e.Message, e);
            }

            // Serilog is flushed before the final message, which goes only to the host log.
            Log.CloseAndFlush();
            PluginContext.Log.Info("Plugin stopped.");
        }
    }
}
