/*
 * Pairs a sale token with the kind of NewPay request to make.
 */
using System;
using Plugin.ZendeNix.App.Enums;

namespace Plugin.ZendeNix.App.Models
{
    public class NewPayRequest
    {
        public string SaleToken { get; set; }

        public ZendeNixRequestType Type { get; set; }
    }
}
