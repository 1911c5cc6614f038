/*
 * Loads the plugin's settings from config.json beside the executing assembly and keeps the POS key
 * in a separate file in the Front integration's configs directory. Both config loaders parse the
 * same JSON file into different models. ZendeNixConfigLoad then overwrites the model's PosKey with
 * whatever PosKeyLoad reads, and PosKeySave writes the value that later loads will pick up.
 */
using Newtonsoft.Json;
using Plugin.ZendeNix.App.Models;
using Serilog;
using System;
using System.IO;
using System.Reflection;

namespace Plugin.ZendeNix.App.Helpers
{
    static class ConfigManager
    {
        public const string ConfigFileName = "config.json";
        private const string PosKeyFileName = "pos_fps.key";


        /// <summary>
        /// Throws FileNotFoundException when config.json is absent; parse errors from JsonConvert
        /// reach the caller unhandled.
        /// </summary>
        public static IPluginConfig PluginConfigLoad()
        {
            var pathConfigFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), ConfigFileName);

            if (File.Exists(pathConfigFile))
            {
                return JsonConvert.DeserializeObject<PluginConfig>(File.ReadAllText(pathConfigFile));
            }
            throw new FileNotFoundException($"File {pathConfigFile} not exists");
        }

        /// <summary>
        /// Returns the whole file text as the key, or null when the file is missing or reading it
        /// throws, so callers cannot tell the two cases apart.
        /// </summary>
        private static string PosKeyLoad()
        {
            try
            {
                var pathConfigFile = Path.Combine(PluginContext.Integration.GetConfigsDirectoryPath(), PosKeyFileName);

                if (File.Exists(pathConfigFile))
                {
                    return File.ReadAllText(pathConfigFile);
                }

                return null;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "При попытке прочитать файл с ключем кассы произошел сбой: {ExMessage}", ex.Message);
                return null;
            }
        }

        public static bool PosKeySave(string key)
        {
            try
            {
                // The false argument truncates any existing key file instead of appending, so each
                // save replaces the previous key.
                using (var sw = new StreamWriter(Path.Combine(PluginContext.Integration.GetConfigsDirectoryPath(), PosKeyFileName), false))
                {
                    sw.Write(key);
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "При сохранении ключа кассы произошел сбой {ExMessage}", ex.Message);
                return false;
            }
        }


        public static IZendeNixConfig ZendeNixConfigLoad()
        {
            var pathConfigFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), ConfigFileName);
            if (File.Exists(pathConfigFile))
            {
                var config = JsonConvert.DeserializeObject<NewPayConfig>(File.ReadAllText(pathConfigFile));
                // Replaces any fps_pos_key value parsed from the JSON; a missing key file leaves
                // PosKey null.
                config.PosKey = PosKeyLoad();
                return config;
            }
            throw new FileNotFoundException($"File {pathConfigFile} not exists");
        }
    }
}
