/*
 * Maps the NewPay settings in config.json onto IZendeNixConfig through snake_case JSON keys; the
 * initializers supply defaults when a key is absent.
 */
using Newtonsoft.Json;

namespace Plugin.ZendeNix.App.Models
{
    public class NewPayConfig : IZendeNixConfig
    {
        [JsonProperty("fps_server")]
        public string Server { get; set; }

        [JsonProperty("fps_api_key")]
        public string ApiKey { get; set; }

        [JsonProperty("fps_user_token")]
        public string UserToken { get; set; }

        /// <summary>
        /// ConfigManager.ZendeNixConfigLoad overwrites this with the contents of the separate key
        /// file, or with null.
        /// </summary>
        [JsonProperty("fps_pos_key")]
        public string PosKey { get; set; }

        [JsonProperty("machine_token")]
        public string MachineToken { get; set; }

        [JsonProperty("manual_payment")]
        public bool ManualPayment { get; set; }

        /// <summary>
        /// Время жизни QR кода
        /// </summary>
        [JsonProperty("pay_lifetime_in_second")]
        public int PayLifetimeInSecond { get; set; } = 600;

        /// <summary>
        /// Nullable: an absent key keeps true, while an explicit null in the JSON leaves it null.
        /// </summary>
        [JsonProperty("enable_voice_template")]
        public bool? UseVoiceTemplate { get; set; } = true;

        [JsonProperty("enabled_logo")]
        public bool? EnabledLogo { get; set; }
    }
}
