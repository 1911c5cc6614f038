/*
 * Checks how the plug-in reacts when the cashier moves to the payment screen or changes screens,
 * driving FrontHost's navigating handlers and ScreenChanged. It also checks how
 * AddZendeNixPaymentType rewrites an order's payment items into one ZendeNix item for the balance.
 */
using System;
using Plugin.ZendeNix.App.Extensions;
using Plugin.ZendeNix.App.Handlers.IikoNotifications;
using Plugin.ZendeNix.App.Models;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.StandIn;
using Xunit;

namespace Tests
{
    public class NavigatingTests : Setup
    {
        [Fact]
        public void NavigationLetsDeliveryCoveredOrdersAndVoiceTemplateOffThroughWithoutTheChooser()
        {
            using (new NavigatingScreenEventsHandler())
            {
                var delivery = Host.AddOrder(true, new OrderProductItem("Пицца", 1, 500));
                var covered = Host.AddOrder(false, new OrderProductItem("Чай", 1, 100));
                // A processed 100 against a ResultSum of 100 leaves nothing to pay.
                covered.PaymentItems.Add(new PaymentItem { Type = Cash, Sum = 100, IsProcessed = true });
                Assert.True(Host.NavigateToPaymentScreen(delivery));
                Assert.True(Host.NavigateToPaymentScreen(covered));

                // ZendeNixConfig is static, so this setting stays changed after the test unless
                // something resets it.
                ZendeNixConfig.UseVoiceTemplate = false;
                var open = Host.AddOrder(false, new OrderProductItem("Суп", 1, 300));
                Assert.True(Host.NavigateToPaymentScreen(open));

                // A true result from NavigateToPaymentScreen means no handler threw
                // OperationCanceledException, and these checks show the handler also added no
                // payment items.
                Assert.Empty(delivery.PaymentItems);
                Assert.Single(covered.PaymentItems);
                Assert.Empty(open.PaymentItems);
                Assert.DoesNotContain("[ERROR]", HostLog);
            }
        }

        [Fact]
        public void AddZendeNixPaymentTypeReplacesZeroSumAndEarlierZendeNixItemsByOneForTheBalance()
        {
            // ResultSum is 2 × 350 + 1 × 50 = 750, and only the processed 200 counts in
            // ProcessedPaymentsSum, so the balance is 550.
            var order = Host.AddOrder(false, new OrderProductItem("Борщ", 2, 350), new OrderProductItem("Хлеб", 1, 50));
            var paid = new PaymentItem { Type = Cash, Sum = 200, IsProcessed = true };
            var prepay = new PaymentItem { Type = ZendeNix, Sum = 0, IsPrepay = true };
            // Going by the assertions below, the processed cash item and the prepay item survive,
            // while the empty cash item and the unprocessed ZendeNix 100 are dropped.
            order.PaymentItems.AddRange(new[] { paid, prepay, new PaymentItem { Type = Cash }, new PaymentItem { Type = ZendeNix, Sum = 100 } });

            Host.AddZendeNixPaymentType(order, new NewPayPaymentDataContext { IsPaid = false });

            Assert.Equal(3, order.PaymentItems.Count);
            Assert.Same(paid, order.PaymentItems[0]);
            Assert.Same(prepay, order.PaymentItems[1]);
            var added = order.PaymentItems[2];
            Assert.Same(ZendeNix, added.Type);
            Assert.Equal(550, added.Sum);
            // The space after the colon matches Json.NET's indented output.
            Assert.Contains("\"IsPaid\": false", ((ExternalPaymentItemAdditionalData)added.AdditionalData).CustomData);

            Host.PaymentTypes.Remove(ZendeNix);
            var unpaid = Host.AddOrder(false, new OrderProductItem("Суп", 1, 300));
            // With no ZendeNix type left, the call throws before it adds anything.
            Assert.Throws<InvalidOperationException>(() => Host.AddZendeNixPaymentType(unpaid, new NewPayPaymentDataContext { IsPaid = false }));
            Assert.Empty(unpaid.PaymentItems);
        }

        [Fact]
        public void LeavingThePaymentScreenClosesTheGuestScreenWithoutError()
        {
            using (new NavigatingScreenEventsHandler())
            {
                // The host enters and then leaves the payment screen, and each change is told
                // through ScreenChanged.
                Host.ChangeScreen(new OrderPayScreen());
                Host.ChangeScreen(new Screen());
            }

            Assert.DoesNotContain("[ERROR]", HostLog);
        }
    }
}
