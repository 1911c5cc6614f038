/*
 * Runs the plug-in's payment and POS clients against the shared service, mostly on a freshly
 * chosen POS per test. The tests cover the full payment cycle, cancelling, the answers for unknown
 * tokens, bad keys and an unreachable server, POS creation, and the window state around the POS
 * dialog.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Clients.NewPay.Enums;
using Clients.NewPay.Models;
using Plugin.ZendeNix.App;
using Plugin.ZendeNix.App.Helpers;
using Plugin.ZendeNix.App.Wpf.Models;
using Serilog;
using Xunit;

namespace Tests
{
    public class ZendeNixClientTests : Setup
    {
        [Fact]
        public void PaymentIsCreatedWaitsIsPaidThroughItsQrLinkAndIsReturnedOnce()
        {
            UseNewPos();
            var client = PluginContext.PaymentClient;
            // The amount equals the items' sum: 2 × 350 + 50 = 750.
            var created = client.Create(750, new List<OrderItem> { new OrderItem { Title = "Борщ", Amount = 2, Price = 350 }, new OrderItem { Title = "Хлеб", Amount = 1, Price = 50 } });
            Assert.Equal(ResponseCode.Success, created.Code);

            var waiting = client.CheckPayment(created.SaleToken);
            // Before the QR link is paid, Status is 0 and Result is false.
            Assert.Equal(0, waiting.Status);
            Assert.False(waiting.Result);

            PayByQr(created.QrKey);
            Assert.True(client.CheckPayment(created.SaleToken).Result);
            Assert.Equal(ResponseCode.Ok, client.Return(created.SaleToken).Code);

            // A return is one-shot; the second attempt finds the operation already cancelled.
            var again = client.Return(created.SaleToken);
            Assert.Equal(ResponseCode.Error, again.Code);
            Assert.Equal(ResponseCodeError.OperationAlreadyStatusCancel, again.CodeError);
        }

        [Fact]
        public void CancelStopsTheWaitingPaymentOfThisPos()
        {
            UseNewPos();
            var client = PluginContext.PaymentClient;
            var created = client.Create(300, new List<OrderItem>());

            // Cancel takes no token; it acts on this POS's waiting payment.
            Assert.Equal(ResponseCode.Ok, client.Cancel().Code);
            var check = client.CheckPayment(created.SaleToken);
            Assert.NotEqual(0, check.Status);
            Assert.False(check.Result);
            // The bank's attempt on the cancelled payment is refused with Code 1 in the JSON
            // answer.
            Assert.Contains("\"Code\":1", PayByQr(created.QrKey));
        }

        [Fact]
        public void UnknownSaleTokenWrongApiKeyAndUnreachableServiceAreTold()
        {
            UseNewPos();
            Assert.Equal(ResponseCodeError.OperationNotFounded, PluginContext.PaymentClient.CheckPayment("unknown").CodeError);
            Assert.Equal(ResponseCodeError.OperationNotFounded, PluginContext.PaymentClient.Return("unknown").CodeError);

            // The config is changed in place without ResetModule, and the next call is expected to
            // fail with an error code.
            ZendeNixConfig.ApiKey = "wrong";
            var denied = PluginContext.PaymentClient.Create(100, new List<OrderItem>());
            Assert.Equal(ResponseCode.Error, denied.Code);
            Assert.NotEqual(ResponseCodeError.None, denied.CodeError);

            // Port 1 is not listened on, so the clients are expected to return null rather than
            // throw.
            ZendeNixConfig.Server = "http://127.0.0.1:1/";
            Assert.Null(PluginContext.PaymentClient.Create(100, new List<OrderItem>()));
            Assert.Null(PluginContext.PosClient.GetPosList());
        }

        [Fact]
        public void PosAreCreatedWithUniqueNamesListedAndTheChosenKeyIsKept()
        {
            // No UseNewPos is needed because this test creates and saves its own POS.
            var pos = PluginContext.PosClient.CreatePos("Бар " + Guid.NewGuid().ToString("N"));
            Assert.Equal(ResponseCodeError.NoError, pos.CodeError);
            Assert.Contains(PluginContext.PosClient.GetPosList(), item => item.PosKey == pos.PosKey && item.PosName == pos.PosName && item.IsEnabled);
            // The same name in upper case must be rejected.
            Assert.NotEqual(ResponseCodeError.NoError, PluginContext.PosClient.CreatePos(pos.PosName.ToUpper()).CodeError);

            Assert.True(ConfigManager.PosKeySave(pos.PosKey));
            // The saved key has to survive a module reset.
            PluginContext.ResetModule();
            Assert.Equal(pos.PosKey, PluginContext.ZendeNixConfig.PosKey);
        }

        [Fact]
        public void CreatingAPosWithTheDialogCancelledRestoresTheMinimizedWindow()
        {
            var states = new List<bool>();
            // Disposing the subscription stops recording once the dialog has finished.
            using (RxWindowStatus.ChangeStateSubject.Subscribe(states.Add))
            {
                new SettingPosModel(Host.ViewManager, Log.Logger, PluginContext.PosClient).CreatePos();
                // SpinUntil returns false after 5000 ms without the log line, which fails the test
                // instead of hanging.
                Assert.True(SpinWait.SpinUntil(() => HostLog.Contains("Касса не добавлена"), 5000));
            }

            // Exactly two state changes are expected, both true.
            Assert.Equal(new[] { true, true }, states);
        }
    }
}
