/*
 * Checks three plug-in helpers against the in-memory host: printing a slip, spotting orders the
 * plug-in may skip, and picking the ZendeNix payment type from the host's list.
 */
using Plugin.ZendeNix.App.Extensions;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.StandIn;
using Xunit;

namespace Tests
{
    public class HelperTests : Setup
    {
        [Fact]
        public void PrintPutsTheSlipOnTheDocumentPrinterOrShowsWhyItCant()
        {
            // DocumentPrinter is still null, so the host offers no printer, and the helper must
            // report that as an error message rather than print.
            Host.Print("Чек ZendeNix");
            Assert.Contains("[ERROR MESSAGE] FpsPlugin: Печать чека не доступна из-за ошибки", HostLog);
            Assert.DoesNotContain("[PRINT]", HostLog);

            Host.DocumentPrinter = new PrinterRef { Name = "Принтер документов" };
            Host.Print("Чек ZendeNix");
            Assert.Contains("[PRINT] Принтер документов: <left>", HostLog);
            Assert.Contains("<left>Чек ZendeNix</left>", HostLog);
        }

        [Fact]
        public void CanIgnoredFindsABonAppetitItemOrModifier()
        {
            Assert.False(Host.AddOrder(false, new OrderProductItem("Суп", 1, 300)).CanIgnored());
            Assert.True(Host.AddOrder(false, new OrderProductItem("Приятного аппетита", 1, 0)).CanIgnored());

            var item = new OrderProductItem("Суп", 1, 300);
            // This lower-case name differs from the item name above only in case, so the check is
            // expected to ignore case and to look into modifiers too.
            item.Modifiers.Add(new OrderModifierItem { Product = new Product { Name = "приятного аппетита" } });
            Assert.True(Host.AddOrder(false, item).CanIgnored());
        }

        [Fact]
        public void ZendeNixPaymentTypeIsThePreExternalTypeNamedZendeNix()
        {
            Assert.Same(ZendeNix, Host.GetZendeNixPaymentType());

            Host.PaymentTypes.Remove(ZendeNix);
            // A Cash-kind type whose name starts with ZendeNix must not stand in for the removed
            // one.
            Host.AddPaymentType("ZendeNix наличными", PaymentTypeKind.Cash);
            Assert.Null(Host.GetZendeNixPaymentType());
        }
    }
}
