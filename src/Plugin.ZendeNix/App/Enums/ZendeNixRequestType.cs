namespace Plugin.ZendeNix.App.Enums
{
    /// <summary>
    /// Типы запросов в платежный сервис ZendeNix.
    /// </summary>
    public enum ZendeNixRequestType
    {
        /// <summary>
        /// Возврат.
        /// </summary>
        Return,

        /// <summary>
        /// Отмена.
        /// </summary>
        Cancel
    }
}
