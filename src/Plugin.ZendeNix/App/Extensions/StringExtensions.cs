namespace Plugin.ZendeNix.App.Extensions
{
    using Newtonsoft.Json;

    /// <summary>
    /// Методы расширения для <see cref="string"/>.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Получает <typeparamref name="T"/> из JSON.
        /// </summary>
        /// <typeparam name="T">Тип возвращаемого объекта.</typeparam>
        /// <param name="source">Строка с JSON объектом.</param>
        public static T? GetObjectFromJson<T>(this string? source)
            where T : class
        {
            // Json.NET throws on a null source and on malformed JSON rather than returning null.
            return JsonConvert.DeserializeObject<T>(source);
        }
    }
}
