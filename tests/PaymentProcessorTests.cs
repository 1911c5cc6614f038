using System;
using System.Collections.Generic;
using Clients.NewPay.Models;
using Newtonsoft.Json;
using Plugin.ZendeNix.App;
using Plugin.ZendeNix.App.Models;
using Plugin.ZendeNix.App.Processors;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.StandIn;
using Xunit;

namespace Tests
{
    public class PaymentProcessorTests : Setup
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own processor.
        /// </summary>
        private readonly NewPayPaymentProcessor processor = new NewPayPaymentProcessor();

        [Fact]
        public void CollectDataRefusesACoveredOrderAndStoresDefaultDataWhereThereWasNone()
        {
            var covered = Host.AddOrder(false, new OrderProductItem("Чай", 1, 100));
            covered.PaymentItems.Add(new PaymentItem { Type = Cash, Sum = 100, IsProcessed = true });
            // A processed 100 covers the whole ResultSum of 100, so there is nothing to collect.
            Assert.Throws<PaymentActionFailedException>(() => processor.CollectData(covered.Id, ZendeNix.Id, Cashier, null, Host.ViewManager, new PaymentDataContext()));

            var order = Host.AddOrder(false, new OrderProductItem("Суп", 1, 300));
            var context = new PaymentDataContext();
            // A fresh context has no CustomData, so the processor must write default data into it.
            processor.CollectData(order.Id, ZendeNix.Id, Cashier, null, Host.ViewManager, context);
            var data = JsonConvert.DeserializeObject<NewPayPaymentDataContext>(context.CustomData);
            Assert.False(data.IsPaid);
            Assert.Null(data.SaleToken);

            var paid = Data(true, "token");
            processor.CollectData(order.Id, ZendeNix.Id, Cashier, null, Host.ViewManager, paid);
            Assert.Contains("token", paid.CustomData);
        }

        [Fact]
        public void OnPaymentAddedSetsAnUnpaidItemToTheBalanceAndLeavesAPaidOne()
        {
            var order = Host.AddOrder(false, new OrderProductItem("Борщ", 2, 350));
            var unpaid = new PaymentItem { Type = ZendeNix };
            order.PaymentItems.AddRange(new[] { new PaymentItem { Type = Cash, Sum = 200 }, unpaid });
            // 2 × 350 = 700, minus the other item's 200, gives 500. That cash item is unprocessed,
            // so the balance here is not ResultSum minus ProcessedPaymentsSum, which is 0.
            processor.OnPaymentAdded(order, unpaid, Cashier, Host, null, Host.ViewManager, Data(false));
            Assert.Equal(500, unpaid.Sum);

            var paid = new PaymentItem { Type = ZendeNix, Sum = 50 };
            order.PaymentItems.Add(paid);
            processor.OnPaymentAdded(order, paid, Cashier, Host, null, Host.ViewManager, Data(true, "token"));
            Assert.Equal(50, paid.Sum);
        }

        [Fact]
        public void PayReturnsOnZeroSumAndCancelsKeepingRollbackDataWhenTheWindowFails()
        {
            var order = Host.AddOrder(false, new OrderProductItem("Суп", 1, 300));
            var context = Data(false);
            // A zero sum returns before any progress message is set.
            processor.Pay(0, order, ZendeNix.Id, Guid.NewGuid(), Host.PointOfSale, Cashier, Host, null, Host.ViewManager, context);
            Assert.Null(Host.ViewManager.ProgressBarMessage);

            Assert.Throws<PaymentActionCancelledException>(() => processor.Pay(300, order, ZendeNix.Id, Guid.NewGuid(), Host.PointOfSale, Cashier, Host, null, Host.ViewManager, context));
            Assert.Equal("Пожалуйста, подождите", Host.ViewManager.ProgressBarMessage);
            // Even after the cancel, the still-unpaid data is kept as rollback data.
            Assert.False(JsonConvert.DeserializeObject<NewPayPaymentDataContext>(context.RollbackData).IsPaid);
        }

        [Fact]
        public void OnlyPaidDataPaysSilentlyAndKeepsItsDataForRollback()
        {
            var paid = Data(true, "token");
            Assert.True(processor.CanPaySilently(100, null, ZendeNix.Id, paid));
            Assert.False(processor.CanPaySilently(100, null, ZendeNix.Id, Data(false)));

            processor.PaySilently(100, Guid.NewGuid(), ZendeNix.Id, Guid.NewGuid(), Host.PointOfSale, Cashier, null, paid);
            Assert.Equal(paid.CustomData, paid.RollbackData);
        }

        [Fact]
        public void ReturnPaymentRefundsAPaidPaymentOnceAndNothingForAZeroSum()
        {
            UseNewPos();
            var created = PluginContext.PaymentClient.Create(300, new List<OrderItem>());
            PayByQr(created.QrKey);
            var context = Data(true, created.SaleToken);

            Return(0, context);
            Assert.True(PluginContext.PaymentClient.CheckPayment(created.SaleToken).Result);

            Return(300, context);
            Assert.False(PluginContext.PaymentClient.CheckPayment(created.SaleToken).Result);
            Assert.Contains("Возврат средств", HostLog);

            // A second refund meets a payment that is already Refunded. The service answers with
            // error code 1 and the processor only logs it, since a throw would fail this test.
            Return(300, context);
            Assert.Contains("Операция уже в статусе возврата.", HostLog);
        }

        [Fact]
        public void ReturnPaymentLogsAnUnknownSaleTokenAndFailsWithoutTheServiceOrThePaymentData()
        {
            UseNewPos();
            // An unknown token gets error code 2 from the service, and the processor logs it
            // rather than throwing.
            Return(300, Data(true, "unknown"));
            Assert.Contains("Операция не найдена.", HostLog);

            // With Server pointed at port 1, where no service is expected, the call fails and
            // ReturnPayment must throw.
            ZendeNixConfig.Server = "http://127.0.0.1:1/";
            Assert.Throws<PaymentActionFailedException>(() => Return(300, Data(true, "unknown")));
            // A context with no custom data fails as well.
            Assert.Throws<PaymentActionFailedException>(() => Return(300, new PaymentDataContext()));
        }

        /// <summary>
        /// Every argument but the sum and the payment data is fixed, so each call differs only in
        /// these two.
        /// </summary>
        private void Return(decimal sum, PaymentDataContext context)
            => processor.ReturnPayment(sum, null, ZendeNix.Id, Guid.NewGuid(), Host.PointOfSale, Cashier, null, Host.ViewManager, context);
    }
}
