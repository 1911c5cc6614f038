/*
 * Checks that creating EntryPoint adds one button and logs its start even when the processor
 * registration is refused by licence, and that Dispose removes the button and logs the stop last.
 */
using Plugin;
using Xunit;

namespace Tests
{
    public class StartStopTests : Setup
    {
        [Fact]
        public void StartRegistersHandlersBehindTheLicenceAndStopLogs()
        {
            var plugin = new EntryPoint();

            Assert.Contains("Добавлена кнопка \"Выбор кассы\"", HostLog);
            Assert.Contains("\"NewPayPaymentProcessor\" wasn't registered. (LicenseRestrictionException", HostLog);
            Assert.Contains("Тип оплаты NewPay найден", HostLog);
            Assert.Contains("Started. MachineToken:\"local-machine-token\"", HostLog);
            Assert.Single(Host.Buttons);

            plugin.Dispose();

            Assert.Empty(Host.Buttons);
            // Only the final log entry is checked, so stop must be the last thing logged.
            Assert.EndsWith("Plugin stopped.", Host.Log[Host.Log.Count - 1]);
        }
    }
}
