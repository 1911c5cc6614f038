// Stand-in for the ZendeNix payment service (it can't be had here): a small HTTP server on 127.0.0.1 that keeps,
// in memory, each merchant's POS and each POS's payments, and answers the calls of the plug-in's Clients.NewPay.
// A payment's QR link points back at this server: a POST there is the guest's bank paying it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ZendeNix.StandIn
{
    public sealed class ZendeNixService : IDisposable
    {
        // CodeError values: the client knows 1 and 2 by name, the others it shows as numbers.
        public const int AlreadyCancelled = 1;
        public const int NotFound = 2;
        public const int NameTaken = 3;
        public const int AccessDenied = 4;

        private enum State { Waiting, Paid, Cancelled, Refunded }

        private sealed class Merchant
        {
            public string UserToken;
            public readonly List<Pos> Pos = new List<Pos>();
        }

        private sealed class Pos
        {
            public string PosName;
            public string PosKey;
            public bool IsEnabled;
        }

        private sealed class Payment
        {
            public string SaleToken;
            public string PosKey;
            public decimal Price;
            public DateTime Expires;
            public State State;
        }

        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, Merchant> merchants = new Dictionary<string, Merchant>();
        private readonly List<Payment> payments = new List<Payment>();

        public ZendeNixService(int port)
        {
            Address = new Uri($"http://127.0.0.1:{port}/");
            listener.Prefixes.Add(Address.ToString());
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public Uri Address { get; }

        public void AddMerchant(string apiKey, string userToken)
        {
            lock (merchants) merchants[apiKey] = new Merchant { UserToken = userToken };
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            using (var response = context.Response)
            {
                string text;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    text = reader.ReadToEnd();
                }

                object answer;
                lock (merchants)
                {
                    answer = Answer(context.Request, string.IsNullOrEmpty(text) ? new JObject() : JObject.Parse(text));
                }

                var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
                response.ContentType = "application/json; charset=utf-8";
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
        }

        private static object Failure(int codeError, string error) => new { Code = 1, CodeError = codeError, Error = error };

        private static object Success(object fields = null)
        {
            var answer = JObject.FromObject(fields ?? new object());
            answer["Code"] = 0;
            answer["CodeError"] = 0;
            return answer;
        }

        private object Answer(HttpListenerRequest request, JObject body)
        {
            var path = request.Url.AbsolutePath.Trim('/');
            if (path.StartsWith("qr/"))
            {
                return PayByQr(request.HttpMethod, path.Substring(3));
            }

            if (!merchants.TryGetValue(request.Headers["X-Api-Key"] ?? string.Empty, out var merchant)
                || merchant.UserToken != request.Headers["X-User-Token"])
            {
                return Failure(AccessDenied, "Неверный ключ API или токен пользователя");
            }

            if (path == "pos/list")
            {
                return merchant.Pos.Select(pos => new { pos.PosName, pos.PosKey, pos.IsEnabled });
            }

            if (path == "pos/create")
            {
                var name = (string)body["Name"];
                if (string.IsNullOrWhiteSpace(name) || merchant.Pos.Any(pos => string.Equals(pos.PosName, name, StringComparison.OrdinalIgnoreCase)))
                {
                    return Failure(NameTaken, "Касса с таким именем уже существует");
                }

                var created = new Pos { PosName = name, PosKey = Guid.NewGuid().ToString("N"), IsEnabled = true };
                merchant.Pos.Add(created);
                return Success(created);
            }

            var posKey = request.Headers["X-Pos-Key"];
            if (!merchant.Pos.Any(pos => pos.PosKey == posKey && pos.IsEnabled))
            {
                return Failure(NotFound, "Касса не найдена");
            }

            ExpireOld();
            if (path == "payment/create")
            {
                var payment = new Payment
                {
                    SaleToken = Guid.NewGuid().ToString("N"),
                    PosKey = posKey,
                    Price = (decimal)body["Price"],
                    Expires = DateTime.UtcNow.AddSeconds((int)body["Lifetime"]),
                };
                payments.Add(payment);
                return Success(new { payment.SaleToken, QrKey = $"{Address}qr/{payment.SaleToken}" });
            }

            var own = payments.Where(payment => payment.PosKey == posKey).ToList();
            if (path == "payment/return" && (int)body["Type"] == 1)
            {
                var waiting = own.Where(payment => payment.State == State.Waiting).ToList();
                waiting.ForEach(payment => payment.State = State.Cancelled);
                return waiting.Any() ? Success() : Failure(NotFound, "Нет платежа, ожидающего оплаты");
            }

            var found = own.FirstOrDefault(payment => payment.SaleToken == (string)body["SaleToken"]);
            if (found == null)
            {
                return Failure(NotFound, "Платеж не найден");
            }

            if (path == "payment/check")
            {
                return Success(new { Result = found.State == State.Paid, Status = (int)found.State });
            }

            if (path == "payment/return")
            {
                if (found.State == State.Cancelled || found.State == State.Refunded)
                {
                    return Failure(AlreadyCancelled, "Платеж уже отменен");
                }

                found.State = found.State == State.Paid ? State.Refunded : State.Cancelled;
                return Success();
            }

            return Failure(NotFound, $"Неизвестный запрос {path}");
        }

        private object PayByQr(string method, string saleToken)
        {
            ExpireOld();
            var payment = payments.FirstOrDefault(item => item.SaleToken == saleToken);
            if (payment == null)
            {
                return Failure(NotFound, "Платеж не найден");
            }

            if (method == "POST")
            {
                if (payment.State != State.Waiting)
                {
                    return Failure(AlreadyCancelled, "Платеж уже не может быть оплачен");
                }

                payment.State = State.Paid;
            }

            return Success(new { payment.Price, Status = (int)payment.State });
        }

        private void ExpireOld()
        {
            payments.Where(payment => payment.State == State.Waiting && payment.Expires < DateTime.UtcNow)
                .ToList()
                .ForEach(payment => payment.State = State.Cancelled);
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
