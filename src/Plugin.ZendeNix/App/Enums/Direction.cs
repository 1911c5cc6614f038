namespace Plugin.ZendeNix.App.Enums
{
    /// <summary>
    /// Указывает направление отсчета метрик.
    /// </summary>
    public enum Direction
    {
        /// <summary>
        /// Отсчет по высоте.
        /// </summary>
        Y = 0,

        /// <summary>
        /// Отсчет по ширине.
        /// </summary>
        X = 1,
    }
}
