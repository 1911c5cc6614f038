namespace Plugin.ZendeNix.App.Models
{
    /// <summary>
    /// Класс описывающий конфигурацию ZendeNix.
    /// </summary>
    public interface IZendeNixConfig
    {
        /// <summary>
        /// Получает или задает машинный токен.
        /// </summary>
        string MachineToken { get; set; }

        /// <summary>
        /// Получает или задает Url адрес к серверу ZendeNix.
        /// </summary>
        string Server { get; set; }

        /// <summary>
        /// Получает или задает ApiKey для доступа к серверу ZendeNix.
        /// </summary>
        string ApiKey { get; set; }

        /// <summary>
        /// Получает или задает UserToken для идентификации пользователя ZendeNix.
        /// </summary>
        string UserToken { get; set; }

        /// <summary>
        /// Получает или задает время жизни счета в секундах.
        /// </summary>
        int PayLifetimeInSecond { get; set; }

        /// <summary>
        /// Получает или задает использовать оплату с ручным вводом данных карты.
        /// </summary>
        bool ManualPayment { get; set; }

        /// <summary>
        /// Получает или задает, отображать баннер ZendeNix в окне процедуры.
        /// </summary>
        bool? EnabledLogo { get; set; }

        /// <summary>
        /// Получает или задает, использовать озвучку.
        /// </summary>
        bool? UseVoiceTemplate { get; }

        /// <summary>
        /// Получает или задает, Pos ключ кассы.
        /// </summary>
        string PosKey { get; set; }
    }
}
