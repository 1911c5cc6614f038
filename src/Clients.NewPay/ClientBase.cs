/*
 * Sends JSON requests to the ZendeNix service for the clients derived from it. Send builds the
 * address from Settings.Server and adds the API key, user token and POS key from Settings as
 * headers. It posts the body as JSON when there is one and reads the reply as T. Settings is kept
 * as a reference and read on each call, so a PosKey set on it after construction goes out with
 * later requests. Any failure is logged and returned as null.
 */
using System;
using System.IO;
using System.Net;
using Clients.NewPay.Models;
using Newtonsoft.Json;
using Serilog;

namespace Clients.NewPay
{
    /// <summary>
    /// Обмен JSON с сервисом ZendeNix: ключи доступа и кассы уходят с каждым запросом.
    /// </summary>
    public abstract class ClientBase
    {
        protected readonly ILogger Logger;
        protected readonly Settings Settings;

        protected ClientBase(ILogger logger, Settings settings)
        {
            Logger = logger;
            Settings = settings;
        }

        /// <summary>
        /// Отправляет запрос (GET без тела, POST с телом); null, если сервис недоступен.
        /// </summary>
        protected T Send<T>(string path, object body = null) where T : class
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(new Uri(Settings.Server, path));
                request.Method = body == null ? "GET" : "POST";
                // The timeout is in milliseconds, so 15 seconds.
                request.Timeout = 15000;
                // A missing key is sent as an empty value rather than leaving the header out, so
                // all three headers go with every request.
                request.Headers["X-Api-Key"] = Settings.ApiKey ?? string.Empty;
                request.Headers["X-User-Token"] = Settings.UserToken ?? string.Empty;
                request.Headers["X-Pos-Key"] = Settings.PosKey ?? string.Empty;
                if (body != null)
                {
                    request.ContentType = "application/json";
                    using (var writer = new StreamWriter(request.GetRequestStream()))
                    {
                        writer.Write(JsonConvert.SerializeObject(body));
                    }
                }

                using (var response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    // An empty reply body deserializes to null, so the caller sees the same null
                    // as for a failure.
                    return JsonConvert.DeserializeObject<T>(reader.ReadToEnd());
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Нет доступа к сервису ZendeNix ({Path}): {ExMessage}", path, ex.Message);
                return null;
            }
        }
    }
}
