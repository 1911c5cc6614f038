namespace Plugin.ZendeNix.App.Extensions
{
    using Newtonsoft.Json;

    /// <summary>
    /// Методы расширения для <see cref="object"/>.
    /// </summary>
    public static class ObjectExtensions
    {
        /// <summary>
        /// Преобразует объект в JSON строку.
        /// </summary>
        /// <param name="source">Объект преобразования.</param>
        /// <param name="formatting">Формат вывода.</param>
        public static string ToJson(this object? source, Formatting formatting = Formatting.Indented)
        {
            // Reference loops are skipped instead of throwing, so objects with back-references
            // still serialize; null members are written out explicitly.
            var settings = new JsonSerializerSettings
            {
                Formatting = formatting,
                NullValueHandling = NullValueHandling.Include,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                PreserveReferencesHandling = PreserveReferencesHandling.None,
                ObjectCreationHandling = ObjectCreationHandling.Replace,
            };

            // A null source gives an empty string, not the JSON literal null.
            return source == null ? string.Empty : JsonConvert.SerializeObject(source, settings);
        }
    }
}
