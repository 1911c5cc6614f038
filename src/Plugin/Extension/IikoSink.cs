/*
 * A Serilog sink that renders each event to text and writes it to PluginContext.Log at the
 * matching level, plus an extension method that adds the sink to a logger configuration.
 * PluginContext.Log must be set before any event is emitted.
 */
using System;
using Resto.Front.Api;
using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Plugin.Extension
{
    /// <summary>
    /// Пишет события Serilog в лог iikoFront.
    /// </summary>
    public sealed class IikoSink : ILogEventSink
    {
        public void Emit(LogEvent logEvent)
        {
            // RenderMessage fills the template's properties into the text. Only the Error call
            // also receives the event's exception; the other levels drop it.
            var message = logEvent.RenderMessage();
            switch (logEvent.Level)
            {
                case LogEventLevel.Verbose:
                case LogEventLevel.Debug:
                    PluginContext.Log.Debug(message);
                    break;
                case LogEventLevel.Information:
                    PluginContext.Log.Info(message);
                    break;
                case LogEventLevel.Warning:
                    PluginContext.Log.Warn(message);
                    break;
                // Error and Fatal both end up here, because Fatal has no case of its own.
                default:
                    PluginContext.Log.Error(message, logEvent.Exception);
                    break;
            }
        }
    }

    public static class IikoSinkExtensions
    {
        public static LoggerConfiguration IikoSink(this LoggerSinkConfiguration writeTo)
        {
            return writeTo.Sink(new IikoSink());
        }
    }
}
