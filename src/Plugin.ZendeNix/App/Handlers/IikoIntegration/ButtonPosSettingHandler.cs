namespace Plugin.ZendeNix.App.Handlers.IikoIntegration
{
    using System;

    using Resto.Front.Api;
    using Resto.Front.Api.UI;

    using Serilog;

    using Wpf.Views;

    using Button = Resto.Front.Api.UI.Button;
    using PluginContext = Plugin.ZendeNix.App.PluginContext;

    /// <summary>
    /// Обработчик кнопки "Выбор кассы".
    /// </summary>
    public sealed class ButtonPosSettingHandler : IDisposable
    {
        /// <summary>
        /// Registration handle; disposing it removes the button from the host.
        /// </summary>
        private readonly IDisposable _button;

        /// <summary>
        /// Инициализирует экземпляр обработчика кнопки "Выбор кассы".
        /// </summary>
        public ButtonPosSettingHandler()
        {
            // The button is registered on construction, so every instance adds one more button.
            _button = PluginContext.Integration.AddButton(new Button("Выбор кассы", this.ShowPosSetting));
        }

        /// <summary>
        /// Показать
        /// </summary>
        /// <param name="viewManager">Управляющий представлением.</param>
        /// <param name="receiptPrinter">Принтер.</param>
        private void ShowPosSetting(IViewManager viewManager, IReceiptPrinter receiptPrinter)
        {
            // Each press resolves a new PosClient, built from the config and POS key loaded with
            // the current kernel.
            PluginContext.ViewController.ShowView(() => SettingPosView.Generator(viewManager, Log.Logger, PluginContext.PosClient));
        }

        /// <summary>
        /// Освобождает ресурсы.
        /// </summary>
        public void Dispose()
        {
            _button?.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
