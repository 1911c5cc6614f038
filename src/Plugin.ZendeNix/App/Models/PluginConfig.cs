/*
 * General plugin settings read from config.json; extended logging stays enabled unless the JSON
 * sets it to false.
 */
using Newtonsoft.Json;

namespace Plugin.ZendeNix.App.Models
{
    public class PluginConfig : IPluginConfig
    {
        /// <summary>
        /// Сервер источник обновлений
        /// </summary>
        [JsonProperty("update_server")]
        public string UpdateServer { get; set; }

        [JsonProperty("enabled_extended_logging")]
        public bool IsEnabledExtendedLogging { get; set; } = true;
    }
}
