namespace Plugin.ZendeNix.App.Models
{
    /// <summary>
    /// Класс описывающий конфигурацию плагина.
    /// </summary>
    public interface IPluginConfig
    {
        /// <summary>
        /// Получает или задает адрес для проверки обновления плагина.
        /// </summary>
        string UpdateServer { get; set; }

        /// <summary>
        /// Получает или задает параметр включения расширенного логирования.
        /// </summary>
        bool IsEnabledExtendedLogging { get; set; }
    }
}
